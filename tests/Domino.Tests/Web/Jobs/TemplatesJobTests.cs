using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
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
        private const int PeriodId = 7, CompanyId = 1;

        private static JobSite Open()
        {
            var site = new JobSite();
            site.Db.Seed(new Period { Id = PeriodId, ReferencePeriod = PeriodId });
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = CompanyId, Name = "Co", CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId },
                PermissionType.TableTemplatePost, PermissionType.TableTemplateFilterBy, PermissionType.TableStructureSaveExcelData, PermissionType.TableTemplatePreview,
                PermissionType.TableTemplateCopy, PermissionType.TableStructureGetCustomReportInfo, PermissionType.TableStructureAdminUnlock, PermissionType.TableTemplateExport, PermissionType.TableTemplateImportFile);
            return site;
        }

        private static int NewTemplate(JobSite site)
        {
            var created = site.Post("api/tabletemplate/post", new TableTemplateAddModel { Title = "Balance", TemplateTableType = TemplateTableType.FreeTable, DefaultRowNumber = 3, DefaultColumnNumber = 2, AccountType = AccountType.Group, Priority = 1 });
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
                Assert.Equal(6, model["cells"].Count());

                var locked = JobSite.Json(site.Post("api/common/posteditable", new LockCheckModel<int> { Id = id, Lock = true, ControllerName = ControllerName.TableTemplate }));
                Assert.Equal("u1", (string)locked["model"]["lockedByUserId"]);

                Cell(model, "A1")["text"] = "5";
                Cell(model, "A2")["text"] = "7";
                Cell(model, "A3")["value"] = "=sum(A)";
                var saved = JobSite.Json(site.Post("api/tablestructure/postsaveexceldata", model));
                Assert.True(!saved["errors"].Any(), saved.ToString());
                Assert.Contains("=sum(A)", site.Db.Set<ReportContent>().Local.Single(c => c.ReportTemplateId == id).CellsContent);

                // The editor's preview of unsaved cells answers the cells whose values are computed.
                var preview = site.Post("api/tabletemplate/postpreview", new JObject { ["tableTemplateId"] = id, ["data"] = model });
                var computed = JobSite.Json(preview);
                Assert.True(!computed["errors"].Any(), computed.ToString());
                Assert.Equal("A3", (string)computed["models"].Single()["value"]);

                // A copy is a new template with its own copy of the cells.
                var copy = (int)JobSite.Json(site.Post("api/tabletemplate/postcopy", new IdNameHolderModel<int> { Id = id }))["models"][0]["id"];
                Assert.NotEqual(id, copy);
                Assert.Equal(2, site.Db.Set<ReportTemplate>().Local.Count);
                Assert.Contains("=sum(A)", site.Db.Set<ReportContent>().Local.Single(c => c.ReportTemplateId == copy).CellsContent);

                // The report's header texts (company name, dates...) offered to the cells.
                var infos = JobSite.Json(site.GetFrom("api/tablestructure/getcustomreportinfo"));
                Assert.Equal("[Co]", (string)infos.Single(i => (int)i["cellInfoType"] == (int)CellInfoType.CompanyName)["defaultValue"]);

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
                var code = (string)JobSite.Json(site.GetFrom("api/tabletemplate/gettoexport?IdList=" + id));
                var path = (string)JobSite.Json(site.GetFrom("api/dominoendpoint/getfilepath/" + code));
                var file = System.IO.File.ReadAllBytes(System.Web.Hosting.HostingEnvironment.MapPath(path));

                var imported = site.Post("api/common/postimportfile", new ImportFileModel { ControllerName = ControllerName.ReportTemplate,
                    InputData = new ImportReportTemplateModel { File = "data:;base64," + System.Convert.ToBase64String(file), FileName = System.IO.Path.GetFileName(path) } });
                Assert.True(imported.IsSuccessStatusCode, imported.Content.ReadAsStringAsync().Result);
                Assert.Equal(2, site.Db.Set<ReportTemplate>().Local.Count(t => t.Title.StartsWith("Balance")));
            }
        }

        private static JToken Cell(JToken model, string address) => model["cells"].Single(c => (string)c["address"] == address);

        [Fact]
        public void CellsOfAnUnlockedTemplateAreNotSaved()
        {
            using (var site = Open())
            {
                var id = NewTemplate(site);
                var model = JobSite.Json(site.GetFrom("api/tablestructure/getexceldata?id=" + id))["model"];
                var saved = JobSite.Json(site.Post("api/tablestructure/postsaveexceldata", model));
                Assert.Equal(ErrorCodes.TemplateIsNotLocked, (string)saved["errors"][0]["code"]);
            }
        }
    }
}
