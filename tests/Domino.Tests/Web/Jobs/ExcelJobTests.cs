/*
 * Drives the Excel export jobs end to end through JobSite. Each test opens a fresh signed-in site
 * over the in-memory database, seeds rows or stubs a stored procedure, and posts to the file
 * generator API. It then follows the returned code to the saved file. That code links every later
 * step: the path endpoint, the MVC download action and the file store record all look it up. The
 * workbook itself is opened with OfficeOpenXml to check the exported cells.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DomainClasses;
using Domino.FileStorage.Storage;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Web.Controllers;
using OfficeOpenXml;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J20: an Excel export (api/filegenerator/postdownloadexcel -> ~/Files/Excel, a saved-file code) found by api/dominoendpoint/getfilepath and downloaded through MVC /reports/downloadfile?code=.</summary>
    [Collection("TestSite")]
    public class ExcelJobTests
    {
        /// <summary>
        /// Seeded sheets and adjustments carry the same PeriodId as the signed-in period token,
        /// which also uses it as its ReferencePeriod.
        /// </summary>
        private const int PeriodId = 7, SheetId = 3;

        /// <summary>
        /// Every test starts from a new JobSite whose token carries company 1, the active period 7
        /// and only the BalanceSheetFilterBy permission; the caller's using block disposes it.
        /// </summary>
        private static JobSite Open()
        {
            var site = new JobSite();
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, Name = "Holding", CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId, Title = "1402" }, PermissionType.BalanceSheetFilterBy);
            return site;
        }

        [Fact]
        public void TrialBalanceIsExportedAndDownloadedByItsCode()
        {
            using (var site = Open())
            {
                // Two balanced rows match the sheet totals: a debit of 100 on 1001 and a credit of
                // 100 on 3001. Their codes are what the workbook check looks for later.
                site.Db.Seed(new BalanceSheet { Id = SheetId, PeriodId = PeriodId, Name = "TB-1402", TotalDebtor = 100, TotalCreditor = 100 })
                    .Seed(new BalanceData { Id = 11, BalanceSheetId = SheetId, Code = "1001", Title = "Cash", Debtor = 100 },
                          new BalanceData { Id = 12, BalanceSheetId = SheetId, Code = "3001", Title = "Capital", Creditor = 100 });

                // InputData is a filter for sheet 3, sorted by code, first page of 10, so both
                // seeded rows fit on the page and should reach the workbook.
                var response = site.Post("api/filegenerator/postdownloadexcel",
                    new { ControllerName = ControllerName.BalanceSheet, InputData = new { SheetId, SortProperty = "code", PageNumber = 1, PageSize = 10 } });
                var body = JobSite.Json(response);
                Assert.True(response.IsSuccessStatusCode, body.ToString());
                Assert.Empty(body["errors"]);
                // The model is the saved-file code, not a path or the file contents; every later
                // lookup uses it.
                var code = (string)body["model"];
                // The code stands for the file in the store: the worker asks its path, the browser downloads it.
                var path = (string)JobSite.Json(site.GetFrom("api/dominoendpoint/getfilepath/" + code));

                // The MVC action is called directly on a container-built controller, without
                // routing; a FilePathResult shows the code was found in the store.
                var download = Assert.IsType<FilePathResult>(site.Get<ReportsController>().DownloadFile(code));
                Assert.EndsWith(".xlsx", download.FileDownloadName);
                var file = Path.Combine(site.Root, "Files", "Excel", download.FileDownloadName);
                // The endpoint's virtual path and the download's FileName must be the same, and
                // mapping that path must land in Files/Excel under the temporary site root.
                Assert.Equal(path, download.FileName);
                Assert.Equal(file, System.Web.Hosting.HostingEnvironment.MapPath(path));
                using (var package = new ExcelPackage(new FileInfo(file)))
                {
                    // Only the first worksheet is read, and each cell's displayed Text is
                    // collected, so the codes are matched as shown.
                    var cells = package.Workbook.Worksheets.First().Cells.Select(c => c.Text).ToList();
                    Assert.Contains("1001", cells);
                    Assert.Contains("3001", cells);
                }
            }
        }

        [Fact]
        public void UnknownCodeDownloadsNothing()
        {
            using (var site = Open())
            {
                // A code with no saved-file record yields an EmptyResult rather than a file or an
                // exception.
                Assert.IsType<EmptyResult>(site.Get<ReportsController>().DownloadFile("ZZZZZ"));
            }
        }

        [Fact]
        public void AdjustmentReportIsPreviewedExportedAndRemovedWhenOld()
        {
            using (var site = Open())
            {
                // The item filtering procedure is stubbed to return three result sets in this
                // order: one item row with BaseDebtor 100, one page model and no select items.
                site.Db.Seed(new Adjustment { Id = 5, PeriodId = PeriodId, Code = 100001, Title = "Opening" })
                    .OnProcedure(SqlStoreProcedures.SpAdjustmentItemFiltering, _ => new IEnumerable[] { new[] { new AdjustmentItemShowModel { Id = 1, AdjustmentId = 5, NodeId = 901, Code = 1, BaseDebtor = 100 } }, new[] { new AdjustmentItemPageModel() }, new AdjustmentSelectItem[0] });
                var input = new { AdjustmentId = 5, SortProperty = "code" };
                var preview = site.Post("api/filegenerator/postreportpreview", new { ControllerName = ControllerName.AdjustmentDocumentItem, InputData = input });
                Assert.True(preview.IsSuccessStatusCode, preview.Content.ReadAsStringAsync().Result);
                var body = JobSite.Json(preview);
                // The fourth cell (index 3) of the only preview row holds the 100 base debit, read
                // as a string.
                Assert.Equal("100", (string)body["rows"].Single()["cells"][3]["value"]);

                // The preview's own columns are posted back, so the Excel report uses the same
                // column layout; the reply's model is again a saved-file code.
                var code = (string)JobSite.Json(site.Post("api/filegenerator/postreport", new { ControllerName = ControllerName.AdjustmentDocumentItem, ReportType = ReportType.Excel, Columns = body["columns"], InputData = input }))["model"];
                var file = System.Web.Hosting.HostingEnvironment.MapPath((string)JobSite.Json(site.GetFrom("api/dominoendpoint/getfilepath/" + code)));
                Assert.True(File.Exists(file));
                // removefiles deletes the files saved more than an hour before.
                var store = site.Get<ISimpleFileStorage>();
                // The saved record is found by its code and back-dated three hours, past the
                // one-hour limit. Without this, removefiles would keep the fresh file and the last
                // assertion would fail.
                var saved = store.FindAll<SavedFileModel>(Consts.SaveFileFolderName, s => s.Code == code, string.Empty).Single();
                saved.DateTime = saved.DateTime.AddHours(-3);
                store.AddOrUpdate(Consts.SaveFileFolderName, saved);
                Assert.True(site.Post("api/dominoendpoint/removefiles", null).IsSuccessStatusCode);
                Assert.False(File.Exists(file));
            }
        }
    }
}
