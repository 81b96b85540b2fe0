/*
 * Exercises financial statements end to end under a seeded active period. A statement is created,
 * its start page changed, its pages saved and read back, and it is made into an HTML file under
 * Files/Html with the page stylesheet inlined. The test then renders a template's chart page both
 * directly and through the URL the report generator hands to its chart renderer. The chart
 * renderer and the PDF maker are absent in tests, so the PDF route reports
 * PostSaveMagazinePdfError and the chart call is expected to throw. In a closed period, creating a
 * statement is refused and nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Web.Controllers;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J19: financial statements (FinancialStatements in SQL), their pages, and the HTML made of them on disk.</summary>
    [Collection("TestSite")]
    public class StatementsJobTests
    {
        /// <summary>
        /// The seeded period, the sign-in token and the RenderChart arguments all use these two
        /// ids.
        /// </summary>
        private const int PeriodId = 7, CompanyId = 1;

        /// <summary>
        /// closed changes only the token's period info; the seeded Period itself is the same either
        /// way.
        /// </summary>
        private static JobSite Open(bool closed = false)
        {
            var site = new JobSite();
            var period = new Period { Id = PeriodId, ReferencePeriod = PeriodId, StartDate = new System.DateTime(2023, 3, 21), TimeEnd = new System.DateTime(2024, 3, 19) };
            period.InitializePeriod(); // titled as the site titles a new period, with its end date
            site.Db.Seed(period);
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = CompanyId, Name = "Co", CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId, Closed = closed },
                PermissionType.MagazinePost, PermissionType.MagazinePut, PermissionType.MagazineSavePages, PermissionType.MagazineFilterBy, PermissionType.TableTemplateFilterBy);
            return site;
        }

        // The page editor sends whole documents whose head links the page stylesheet.
        private const string Page = "<html><head><link rel=\"stylesheet\" href=\"/App/src/styles/magazine-page-html.css\"></head><body><div class=\"page\"><p>Notes to the statements</p></div></body></html>";

        /// <summary>
        /// FinancialStatement type makes the created magazine a FinancialStatement row, which the
        /// assertion that follows checks.
        /// </summary>
        private static MagazineAddModel NewStatement() => new MagazineAddModel { Title = "Annual", MagazineType = MagazineType.FinancialStatement };

        [Fact]
        public void StatementPagesAreSavedReadAndMadeIntoHtml()
        {
            using (var site = Open())
            {
                var created = site.Post("api/magazine/post", NewStatement());
                var body = JobSite.Json(created);
                Assert.True(created.IsSuccessStatusCode, body.ToString());
                // The new statement's id is the first element of the response's models array.
                var id = (int)body["models"][0]["id"];
                Assert.Equal("Annual", site.Db.Set<FinancialStatement>().Local.Single().Title);
                // Its start page is changed before it has pages.
                var put = site.Post("api/magazine/put", new MagazineViewModel { Id = id, Title = "Annual", StartPageNumber = 3, PeriodId = PeriodId });
                // The start page can be changed before the statement has any pages.
                Assert.True(put.IsSuccessStatusCode, put.Content.ReadAsStringAsync().Result);

                // The whole HTML document is saved as one Pages string.
                var saved = site.Post("api/magazine/postsavepages", new StatementContent { Id = id, Pages = Page });
                Assert.True(saved.IsSuccessStatusCode, saved.Content?.ReadAsStringAsync().Result);
                Assert.Contains("Notes to the statements", (string)JobSite.Json(site.GetFrom("api/magazine/getpages?id=" + id))["pages"]);

                // The HTML version is written under ~/Files/Html (a folder of the deployed site) and handed out by its code.
                Directory.CreateDirectory(Path.Combine(site.Root, "Files", "Html"));
                // The stylesheet is placed at the path the page's link href names under the site
                // root, and its rule is expected inlined as a style element.
                Directory.CreateDirectory(Path.Combine(site.Root, "App", "src", "styles"));
                File.WriteAllText(Path.Combine(site.Root, "App", "src", "styles", "magazine-page-html.css"), ".page { width: 21cm; }");
                // ...under a dated name, so statements with one title keep their own files.
                var html = JobSite.Json(site.GetFrom($"api/filegenerator/gethtml?controllerName={(int)ControllerName.Magazine}&id={id}"));
                Assert.False(string.IsNullOrEmpty((string)html["model"]), html.ToString());
                // Assert.Single requires exactly one Annual_*.html file, so one call writes one
                // file.
                var written = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(site.Root, "Files", "Html"), "Annual_*.html")));
                Assert.Contains("<style>.page { width: 21cm; }</style>", written);
                Assert.Contains("Notes to the statements", written);

                // The chart page (asked by the chart renderer) computes the template's table for the statement's period.
                site.Db.Seed(new ReportTemplate { Id = 3, PeriodId = PeriodId, Title = "Sales", TemplateTableType = TemplateTableType.FreeTable, DefaultRowNumber = 2, DefaultColumnNumber = 2, AccountType = AccountType.Group });
                // Only the side effect matters: opening the template makes its ReportContent, the
                // single content the chart setup below edits.
                site.GetFrom("api/tablestructure/getexceldata?id=3");
                // Calls the action directly with statement id, template 3, chart "c1", company 1,
                // subsidiary, "Co", period 7 and user u1.
                var chart = (System.Web.Mvc.PartialViewResult)site.Get<ReportsController>().RenderChart(id, 3, "c1", CompanyId, CompanyType.Subsidiary, "Co", PeriodId, "u1", true);
                var request = (ChartRequestModel)chart.Model;
                Assert.Equal(new object[] { "/Views/TableTemplate/ChartRender.cshtml", "c1", 3, "Sales" }, new object[] { chart.ViewName, request.ChartId, request.Data.Id, request.Data.Name });

                // The PDF sends the chart renderer (chromium, which the tests lack) to a chart page that reads the table it wrote.
                site.Db.Set<ReportContent>().Local.Single().Charts = "[{\"Id\":\"c1\",\"Width\":400,\"Height\":300}]";
                // The missing renderer makes the call throw, and the exception message carries the
                // chart-page URL in double quotes.
                var sent = Assert.ThrowsAny<Exception>(() => site.Get<IReportGeneratorService>().GetReportTemplateChartsHtml(new List<TableTemplateDataViewModel> { request.Data },
                    new List<ChartHtmlModel> { new ChartHtmlModel { ReportTemplateId = 3, ChartId = "c1" } }, "localhost", "http"));
                // Takes the first double-quoted text that starts with http.
                var url = new Uri(Regex.Match(sent.Message, "\"(http[^\"]+)\"").Groups[1].Value);
                // The path starts with "/", so route[0] is empty, route[1] the controller and
                // route[2] the action.
                var route = url.AbsolutePath.Split('/');
                Assert.Equal("reports", route[1]);
                // Matches the action name case-insensitively; Single requires exactly one public
                // method of that name.
                var action = typeof(ReportsController).GetMethods().Single(m => m.Name.Equals(route[2], StringComparison.OrdinalIgnoreCase));
                var query = HttpUtility.ParseQueryString(url.Query);
                // Each action parameter is filled from the query value of the same name, converted
                // to its type, so every parameter must appear in the URL.
                chart = (System.Web.Mvc.PartialViewResult)action.Invoke(site.Get<ReportsController>(), action.GetParameters().Select(p => Convert.ChangeType(query[p.Name], p.ParameterType)).ToArray());
                // Following the URL yields the same chart, template id and title as the direct
                // call.
                Assert.Equal(new object[] { "c1", 3, "Sales" }, new object[] { ((ChartRequestModel)chart.Model).ChartId, ((ChartRequestModel)chart.Model).Data.Id, ((ChartRequestModel)chart.Model).Data.Name });
            }
        }

        [Fact]
        public void AStatementsPdfIsMadeOfItsPages()
        {
            using (var site = Open())
            {
                var id = (int)JobSite.Json(site.Post("api/magazine/post", NewStatement()))["models"][0]["id"];
                Directory.CreateDirectory(Path.Combine(site.Root, "App", "src", "styles"));
                File.WriteAllText(Path.Combine(site.Root, "App", "src", "styles", "magazine-page-html.css"), ".page { width: 21cm; }");

                // The statement's pages are made into HTML and handed to the PDF maker (~/Files/PdfCreator), which the tests lack.
                var pdf = JobSite.Json(site.Post("api/filegenerator/postpdf", new { controllerName = ControllerName.FinancialStatement, inputData = new { id, content = Page } }));
                // Exactly one error, the PDF save error.
                Assert.Equal(ErrorCodes.PostSaveMagazinePdfError, (string)pdf["errors"].Single()["code"]);
            }
        }

        [Fact]
        public void NoStatementIsMadeInAClosedPeriod()
        {
            using (var site = Open(closed: true))
            {
                var response = site.Post("api/magazine/post", NewStatement());
                // The custom PeriodClosed code is cast to HttpStatusCode to compare with the
                // response status.
                Assert.Equal((HttpStatusCode)CustomHttpStatusCodes.PeriodClosed, response.StatusCode);
                Assert.Empty(site.Db.Set<FinancialStatement>().Local);
            }
        }
    }
}
