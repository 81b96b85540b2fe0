/*
 * Exercises report templates through a signed-in JobSite with a seeded period. A template is
 * created, its empty cell content is opened, it is locked, cells are filled and saved, a preview
 * is computed, it is copied, the header texts are listed, and the lock is lifted by an admin.
 * Exported templates are imported back as a base64 data URI. Typed amounts, column and range
 * functions, and mapping-tree node values are previewed and exported to Excel. Node values come
 * from stubbed stored procedures keyed by period, so the comparative period gives another value.
 * Saving cells needs a lock: without one, the save is refused with TemplateIsNotLocked.
 */
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J18: report templates (ReportTemplates and their ReportContents in SQL): design, cell editor with its lock, preview.</summary>
    [Collection("TestSite")]
    public class TemplatesJobTests
    {
        /// <summary>
        /// ComparativeId names the second seeded period that is set as period 7's comparative.
        /// </summary>
        private const int PeriodId = 7, CompanyId = 1, ComparativeId = 6;

        private static JobSite Open()
        {
            var site = new JobSite();
            var period = new Period { Id = PeriodId, ReferencePeriod = PeriodId, StartDate = new System.DateTime(2023, 3, 21), TimeEnd = new System.DateTime(2024, 3, 19) };
            period.InitializePeriod(); // titled as the site titles a new period, with its end date
            site.Db.Seed(period);
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = CompanyId, Name = "Co", CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId },
                PermissionType.TableTemplatePost, PermissionType.TableTemplateFilterBy, PermissionType.TableStructureSaveExcelData, PermissionType.TableTemplatePreview,
                PermissionType.TableTemplateCopy, PermissionType.TableStructureGetCustomReportInfo, PermissionType.TableStructureAdminUnlock, PermissionType.TableTemplateExport, PermissionType.TableTemplateImportFile);
            return site;
        }

        /// <summary>
        /// Posts a debtor free-table template titled "Balance" with rows x cols default cells,
        /// asserts success and returns its id; the 3 x 2 default gives the 6 cells checked below.
        /// </summary>
        private static int NewTemplate(JobSite site, int rows = 3, int cols = 2)
        {
            var created = site.Post("api/tabletemplate/post", new TableTemplateAddModel { Title = "Balance", TemplateTableType = TemplateTableType.FreeTable, DefaultRowNumber = rows, DefaultColumnNumber = cols, AccountType = AccountType.Debtor, Priority = 1 });
            var body = JobSite.Json(created);
            Assert.True(created.IsSuccessStatusCode, body.ToString());
            return (int)body["models"][0]["id"];
        }

        [Fact]
        public void TemplateIsDesignedLockedSavedAndPreviewed()
        {
            using (var site = Open())
            {
                var id = NewTemplate(site);
                Assert.Equal("Balance", site.Db.Set<ReportTemplate>().Local.Single(t => t.Id == id).Title);

                // Opening the cell editor makes the template's empty content (3 x 2 cells).
                var loaded = site.GetFrom("api/tablestructure/getexceldata?id=" + id);
                var model = JobSite.Json(loaded)["model"];
                Assert.True(loaded.IsSuccessStatusCode, model?.ToString());
                // 3 rows x 2 columns makes 6 cells.
                Assert.Equal(6, model["cells"].Count());

                // The lock must be taken before saving; the last test shows an unlocked save is
                // refused.
                var locked = JobSite.Json(site.Post("api/common/posteditable", new LockCheckModel<int> { Id = id, Lock = true, ControllerName = ControllerName.TableTemplate }));
                Assert.Equal("u1", (string)locked["model"]["lockedByUserId"]);

                // Plain numbers go in text and formulas in value; =sum(A) in A3 adds A1 and A2.
                Cell(model, "A1")["text"] = "5";
                Cell(model, "A2")["text"] = "7";
                Cell(model, "A3")["value"] = "=sum(A)";
                // The model loaded from getexceldata is posted back with only these edits.
                var saved = JobSite.Json(site.Post("api/tablestructure/postsaveexceldata", model));
                Assert.True(!saved["errors"].Any(), saved.ToString());
                Assert.Contains("=sum(A)", site.Db.Set<ReportContent>().Local.Single(c => c.ReportTemplateId == id).CellsContent);

                // The editor's preview of unsaved cells answers the cells whose values are computed.
                var preview = site.Post("api/tabletemplate/postpreview", new JObject { ["tableTemplateId"] = id, ["data"] = model });
                var computed = JobSite.Json(preview);
                Assert.True(!computed["errors"].Any(), computed.ToString());
                // In preview results the value field carries the cell's address and text its
                // computed result; A3 is the only computed cell.
                Assert.Equal("A3", (string)computed["models"].Single()["value"]);

                // A copy is a new template with its own copy of the cells.
                var copy = (int)JobSite.Json(site.Post("api/tabletemplate/postcopy", new IdNameHolderModel<int> { Id = id }))["models"][0]["id"];
                Assert.NotEqual(id, copy);
                // The original and the copy are the only templates.
                Assert.Equal(2, site.Db.Set<ReportTemplate>().Local.Count);
                Assert.Contains("=sum(A)", site.Db.Set<ReportContent>().Local.Single(c => c.ReportTemplateId == copy).CellsContent);

                // The report's header texts (company name, dates...) offered to the cells.
                var infos = JobSite.Json(site.GetFrom("api/tablestructure/getcustomreportinfo"));
                // The company name from the token, in square brackets.
                Assert.Equal("[Co]", (string)infos.Single(i => (int)i["cellInfoType"] == (int)CellInfoType.CompanyName)["defaultValue"]);
                Assert.Equal("[ردیف]", (string)infos.Single(i => (int)i["cellInfoType"] == (int)CellInfoType.RowNumber)["defaultValue"]);
                // The expected date text is fixed and matches the seeded period's end date in the
                // Persian calendar, so it does not depend on the day the test runs.
                Assert.Equal("[1402-12-29]", (string)infos.Single(i => (int)i["cellInfoType"] == (int)CellInfoType.CurrentPersianDate)["defaultValue"]);

                // An admin unlock clears the lock u1 took above.
                site.Post("api/common/postadminunlock", new LockCheckModel<int> { Id = id });
                Assert.False(site.Db.Set<ReportTemplate>().Local.Single(t => t.Id == id).Locked);
            }
        }

        [Fact]
        public void ExportedTemplatesAreImportedBack()
        {
            using (var site = Open())
            {
                var id = NewTemplate(site);
                // Export answers a code, which getfilepath turns into a virtual path that MapPath
                // maps to the file on disk.
                var code = (string)JobSite.Json(site.GetFrom("api/tabletemplate/gettoexport?IdList=" + id));
                var path = (string)JobSite.Json(site.GetFrom("api/dominoendpoint/getfilepath/" + code));
                var file = System.IO.File.ReadAllBytes(System.Web.Hosting.HostingEnvironment.MapPath(path));

                // The file goes back as a data URI with an empty media type and base64 content,
                // under its exported file name.
                var imported = site.Post("api/common/postimportfile", new ImportFileModel { ControllerName = ControllerName.ReportTemplate,
                    InputData = new ImportReportTemplateModel { File = "data:;base64," + System.Convert.ToBase64String(file), FileName = System.IO.Path.GetFileName(path) } });
                Assert.True(imported.IsSuccessStatusCode, imported.Content.ReadAsStringAsync().Result);
                // The imported template's title starts with "Balance", so there are two such
                // templates.
                Assert.Equal(2, site.Db.Set<ReportTemplate>().Local.Count(t => t.Title.StartsWith("Balance")));
            }
        }

        [Fact]
        public void TypedAmountsAndFunctionsArePreviewedAndExportedComputed()
        {
            using (var site = Open())
            {
                // 4 rows x 5 columns gives cells A1 to E4.
                var id = NewTemplate(site, 4, 5);
                var model = JobSite.Json(site.GetFrom("api/tablestructure/getexceldata?id=" + id))["model"];
                // "1,200" is read as 1200 despite its thousands separator; A4 = 1200 + 800 + 450 =
                // 2,450.
                Cell(model, "A1")["text"] = "1,200";
                Cell(model, "A2")["text"] = "800";
                Cell(model, "A3")["text"] = "450";
                Cell(model, "A4")["value"] = "=sum(A)";
                // B1's text "Q1" is not a number; B4 = max(-500, 300) = 300.
                Cell(model, "B1")["text"] = "Q1";
                Cell(model, "B2")["text"] = "-500";
                Cell(model, "B3")["text"] = "300";
                Cell(model, "B4")["value"] = "=max(B)";
                // C1 holds Mapping-tree node 101 (id 901), its code turned to its id: its value in the period is shown and =sum(C) adds it.
                Cell(model, "C1")["value"] = "[node:'101']";
                Cell(model, "C1")["extraParams"]["valueAccountType"] = (int)AccountType.Debtor; // the cell editor's value side, the cell's account type
                // C3 = 1000 from node 101 + 50 = 1,050.
                Cell(model, "C2")["text"] = "50";
                Cell(model, "C3")["value"] = "=sum(C)";
                // Functions over a list of cells and over a range of a column's rows.
                Cell(model, "D1")["value"] = "=sum(A1,A2,A3)";
                Cell(model, "D2")["value"] = "=AVG(A1,A2)";
                Cell(model, "D3")["value"] = "=sum(A:1:3)";
                // A debtor cell adding a debtor and a creditor node.
                Cell(model, "E1")["value"] = "[node:'101']+[node:'102']";
                Cell(model, "E1")["extraParams"]["valueAccountType"] = (int)AccountType.Debtor;
                Cell(model, "E2")["value"] = "=sum(E)";
                // Node 901 is worth 1000 in period 7, creditor node 902 is worth 40, and node 901
                // is worth 500 in the comparative period.
                var node = new NodeViewModel { Id = 901, Code = "101", Value = "1000", AccountType = AccountType.Debtor, TreeType = TreeType.Mapping };
                var creditor = new NodeViewModel { Id = 902, Code = "102", Value = "40", AccountType = AccountType.Creditor, TreeType = TreeType.Mapping };
                var compared = new NodeViewModel { Id = 901, Code = "101", Value = "500", AccountType = AccountType.Debtor, TreeType = TreeType.Mapping };
                // Makes period 6 the first comparative of period 7; it is seeded just below.
                site.Db.Set<Period>().Local.Single(p => p.Id == PeriodId).UpdateComparatives(new System.Collections.Generic.List<ComparativePeriod> { new ComparativePeriod { Order = 1, Id = ComparativeId } });
                var comparative = new Period { Id = ComparativeId, ReferencePeriod = ComparativeId, StartDate = new System.DateTime(2022, 3, 21), TimeEnd = new System.DateTime(2023, 3, 20) };
                comparative.InitializePeriod();
                site.Db.Seed(comparative);
                // Maps a period id to the nodes it holds; any other period has none.
                System.Func<int, NodeViewModel[]> nodesOf = period => period == PeriodId ? new[] { node, creditor } : period == ComparativeId ? new[] { compared } : new NodeViewModel[0];
                // Stubs SpGetNodes to match nodes by code or by id, and
                // SpGetNodeValuesForReportTemplate to match by id only, both within the asked
                // period.
                site.Db.OnProcedure(SqlStoreProcedures.SpGetNodes, i => nodesOf(((SpGetNodesInput)i).PeriodId).Where(n => ((SpGetNodesInput)i).NodeCodeList.Any(c => c.Text == n.Code) || ((SpGetNodesInput)i).NodeIdList.Any(d => d.Id == n.Id)).ToArray())
                    .OnProcedure(SqlStoreProcedures.SpGetNodeValuesForReportTemplate, i => nodesOf(((SpGetNodeValuesForReportTemplateInput)i).PeriodId).Where(n => ((SpGetNodeValuesForReportTemplateInput)i).NodeIdList.Any(d => d.Id == n.Id)).ToArray());

                var preview = JobSite.Json(site.Post("api/tabletemplate/postpreview", new JObject { ["tableTemplateId"] = id, ["data"] = model }))["models"];
                Assert.Equal(new[] { "2,450", "300", "1,050" }, new[] { "A4", "B4", "C3" }.Select(a => (string)preview.Single(c => (string)c["value"] == a)["text"]));
                Assert.Equal(new[] { "2,450", "1,000", "2,450", "960" }, new[] { "D1", "D2", "D3", "E2" }.Select(a => (string)preview.Single(c => (string)c["value"] == a)["text"]));

                // The export uses the posted unsaved model, so the template needs no lock or save
                // here.
                var export = JobSite.Json(site.Post("api/filegenerator/postdownloadexcel", new { ControllerName = ControllerName.TableTemplate, InputData = new JObject { ["idList"] = new JArray(id), ["data"] = model } }));
                var file = System.Web.Hosting.HostingEnvironment.MapPath((string)JobSite.Json(site.GetFrom("api/dominoendpoint/getfilepath/" + (string)export["model"])));
                using (var package = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(file)))
                {
                    var sheet = package.Workbook.Worksheets.First();
                    // Exported cells hold numbers, not display text: "1,200" becomes 1200 and
                    // computed cells hold their results.
                    Assert.Equal(new[] { 1200m, 800m, 450m, 2450m, -500m, 300m, 300m, 1000m, 1050m }, new[] { "A1", "A2", "A3", "A4", "B2", "B3", "B4", "C1", "C3" }.Select(a => System.Convert.ToDecimal(sheet.Cells[a].Value)));
                    // Non-numeric text stays text.
                    Assert.Equal("Q1", sheet.Cells["B1"].Value);
                }

                // C1's node in the comparative period (its id, as the site offers it), the only node cell of the preview.
                Cell(model, "C1")["extraParams"]["financialPeriod"] = ComparativeId;
                // Clearing E1 leaves C1 as the only node cell, so the comparative value is all the
                // preview can show.
                Cell(model, "E1")["value"] = "";
                preview = JobSite.Json(site.Post("api/tabletemplate/postpreview", new JObject { ["tableTemplateId"] = id, ["data"] = model }))["models"];
                // Node 901 in the comparative period is 500, so C3 = 500 + 50 = 550.
                Assert.Equal("550", (string)preview.Single(c => (string)c["value"] == "C3")["text"]);
            }
        }

        /// <summary>
        /// Finds the one cell with this address; Single throws if none or several match.
        /// </summary>
        private static JToken Cell(JToken model, string address) => model["cells"].Single(c => (string)c["address"] == address);

        [Fact]
        public void CellsOfAnUnlockedTemplateAreNotSaved()
        {
            using (var site = Open())
            {
                var id = NewTemplate(site);
                var model = JobSite.Json(site.GetFrom("api/tablestructure/getexceldata?id=" + id))["model"];
                // The content is posted back unchanged, without a lock.
                var saved = JobSite.Json(site.Post("api/tablestructure/postsaveexceldata", model));
                Assert.Equal(ErrorCodes.TemplateIsNotLocked, (string)saved["errors"][0]["code"]);
            }
        }
    }
}
