/*
 * Tests company handling and the company-info forms against a JobSite. Open seeds the root group
 * company in period 5 and answers SP_GetHierarchy from the tracked Company rows of the requested
 * period, naming each from its CompanyBasic. SignIn can be called again within a test to switch
 * between the root and a subsidiary. The company test creates a company with a logo on disk,
 * lists, updates and deletes it. The form tests let the root define a form, the subsidiary fill it
 * and attach a file, and the root list the filled rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>
    /// J6: companies (SQL, the company tree from SP_GetHierarchy) with their logo on disk, created, listed, updated and deleted; J7: company-info forms and their
    /// data and attached files (file store only).
    /// </summary>
    [Collection("TestSite")]
    public class CompaniesJobTests
    {
        private const int PeriodId = 5, RootId = 1, ChildId = 2;
        /// <summary>
        /// A small PNG image as a data URL, used as the company logo.
        /// </summary>
        private const string Png = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        /// <summary>The group (root) company; SP_GetHierarchy answers with the companies of the period and their names.</summary>
        private static JobSite Open()
        {
            var site = new JobSite();
            site.Db.Seed(new CompanyBasic { Id = RootId, Name = "گروه", IsRoot = true, CompanyType = CompanyType.Group, CreatedByPeriodId = PeriodId });
            site.Db.Seed(new Company { Id = RootId, PeriodId = PeriodId });
            // Reads the tracked companies when the procedure is called, so companies created later
            // in the test are returned too.
            site.Db.OnProcedure(SqlStoreProcedures.SpGetHierarchy, input => site.Db.Set<Company>().Local.Where(c => c.PeriodId == ((SpGetHierarchyInput)input).PeriodId)
                .Select(c => new CompanyViewModel { Id = c.Id, ParentId = c.ParentId, Depth = c.Depth, Name = site.Db.Set<CompanyBasic>().Local.First(b => b.Id == c.Id).Name }).ToList());
            return site;
        }

        private static void SignIn(JobSite site, string userId, int companyId, CompanyType type)
        {
            // IsRoot follows from the company id, so only RootId signs in as the root company.
            site.SignIn(new TokenUserInfo { UserId = userId, UserName = "manager" }, new TokenCompanyInfo { Id = companyId, CompanyType = type, IsRoot = companyId == RootId },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId },
                PermissionType.CompanyFilterBy, PermissionType.CompanyPost, PermissionType.CompanyPut, PermissionType.CompanyDelete, PermissionType.CompanyInfoFilterBy, PermissionType.CompanyInfoPost,
                PermissionType.CompanyInfoDataFilterBy, PermissionType.CompanyInfoDataPost);
        }

        private static JToken Ok(HttpResponseMessage response)
        {
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            Assert.True(response.IsSuccessStatusCode, body);
            return JToken.Parse(body);
        }

        [Fact]
        public void CompanyIsCreatedWithItsLogoListedUpdatedAndDeleted()
        {
            using (var site = Open())
            {
                SignIn(site, "j6-user", RootId, CompanyType.Group);
                // Creates a subsidiary under the root with a logo, a national id and a currency.
                var created = Ok(site.Post("api/company/post", new CompanyAddModel { Name = "شرکت نمونه", ParentId = RootId, CompanyType = CompanyType.Subsidiary, CurrencyName = CurrencyName.Dollar, NationalIdentity = "1234567890", File = Png, FileName = "logo.png" }));
                var basic = site.Db.Set<CompanyBasic>().Local.Single(c => c.Name == "شرکت نمونه");
                var company = site.Db.Set<Company>().Local.Single(c => c.Id == basic.Id);
                // The new company is expected one level below the root (Depth 1), in period 5,
                // with the creating period recorded on its basic row.
                Assert.Equal(new object[] { RootId, PeriodId, 1, PeriodId }, new object[] { company.ParentId, company.PeriodId, company.Depth, basic.CreatedByPeriodId });
                // The answer carries the same logo URL that was stored on the company.
                Assert.Equal(company.LogoUrl, (string)created["models"].Single()["logoUrl"]);
                Assert.Equal((int)CurrencyName.Dollar, (int)created["models"].Single()["currencyName"]);
                // The leading slash is trimmed so that Path.Combine keeps site.Root.
                var logo = Path.Combine(site.Root, company.LogoUrl.TrimStart('/'));
                Assert.True(File.Exists(logo), company.LogoUrl);

                var list = Ok(site.GetFrom("api/company/filterby?sortProperty=Name&pageNumber=1&pageSize=10"));
                // Names are sorted before comparing, so the order of the list does not matter.
                Assert.Equal(new[] { "شرکت نمونه", "گروه" }, list["list"].Select(c => (string)c["na"]).OrderBy(n => n));
                // The update keeps the same logo URL and changes only the name.
                var put = Ok(site.Post("api/company/put", new CompanyViewModel { Id = basic.Id, Name = "شرکت تازه", ParentId = RootId, CompanyType = CompanyType.Subsidiary, NationalIdentity = "1234567890", CurrencyName = CurrencyName.Dollar, LogoUrl = company.LogoUrl }));
                Assert.Equal("شرکت تازه", (string)put["models"].Single()["na"]);
                // The update is checked on the tracked company: its alias name takes the new name
                // and its currency stays Dollar.
                Assert.Equal(new object[] { "شرکت تازه", CurrencyName.Dollar }, new object[] { company.AliasName, company.CurrencyType });

                Assert.Empty(Ok(site.Post("api/company/delete", new IdNameHolderModel<int> { Id = basic.Id }))["errors"]);
                // Deleting calls SpDeleteCompanyInformation exactly once, with the deleted
                // company's id.
                Assert.Equal(basic.Id, site.Db.CallsOf(SqlStoreProcedures.SpDeleteCompanyInformation).Select(c => ((Domino.DataLayer.ProcedureInputs.CommonInputs.SpCompanyIdInput)c.Item2).CompanyId).Single());
                // The logo file is removed along with the company.
                Assert.False(File.Exists(logo));
            }
        }

        [Fact]
        public void ACompanyCannotDeleteItself()
        {
            using (var site = Open())
            {
                SignIn(site, "j6-self", RootId, CompanyType.Group);
                // The root company asking to delete itself is refused, and the delete procedure is
                // never called.
                Assert.Equal("CompanyCantDeleteItself", (string)Ok(site.Post("api/company/delete", new IdNameHolderModel<int> { Id = RootId }))["errors"].Single()["code"]);
                Assert.Empty(site.Db.CallsOf(SqlStoreProcedures.SpDeleteCompanyInformation));
            }
        }

        [Fact]
        public void AnActionNeedsItsOwnPermission()
        {
            using (var site = Open())
            {
                // This user holds only CompanyFilterBy, so listing succeeds and deleting does not.
                site.SignIn(new TokenUserInfo { UserId = "j6-viewer", UserName = "viewer" }, new TokenCompanyInfo { Id = RootId, CompanyType = CompanyType.Group, IsRoot = true },
                    new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId }, PermissionType.CompanyFilterBy);
                Assert.True(site.GetFrom("api/company/filterby?sortProperty=Name&pageNumber=1&pageSize=10").IsSuccessStatusCode);
                // A missing permission answers with the custom ForceLogout code rather than a
                // plain forbidden status.
                Assert.Equal((System.Net.HttpStatusCode)CustomHttpStatusCodes.ForceLogout, site.Post("api/company/delete", new IdNameHolderModel<int> { Id = 3 }).StatusCode);
            }
        }

        /// <summary>
        /// A form with a required text field and an optional file field; the tests address them as
        /// field 1 and field 2.
        /// </summary>
        private static object NewForm() => new FormViewModel
        {
            Title = "مشخصات", Priority = 1,
            Fields = new List<FormFieldViewModel> { new FormFieldViewModel { Name = "مدیر", DataType = FieldDataType.Text, Required = true }, new FormFieldViewModel { Name = "اساسنامه", DataType = FieldDataType.File } }
        };

        [Fact]
        public void FormIsFilledByASubsidiaryWithAFileAndListedByTheGroup()
        {
            using (var site = Open())
            {
                // The subsidiary is seeded with both rows the hierarchy handler needs, one level
                // below the root.
                site.Db.Seed(new CompanyBasic { Id = ChildId, Name = "شرکت نمونه", CompanyType = CompanyType.Subsidiary, CreatedByPeriodId = PeriodId });
                site.Db.Seed(new Company { Id = ChildId, PeriodId = PeriodId, ParentId = RootId, Depth = 1 });
                SignIn(site, "j7-root", RootId, CompanyType.Group);
                // The root defines the form; its id is read from the first model in the answer.
                var formId = (int)Ok(site.Post("api/companyinfo/post", NewForm()))["models"][0]["id"];
                Assert.Equal("مشخصات", (string)Ok(site.GetFrom("api/companyinfo/filterby"))["list"].Single()["title"]);

                SignIn(site, "j7-child", ChildId, CompanyType.Subsidiary);
                // The subsidiary fills field 1 and gets the id of the new row.
                var rowId = (int)Ok(site.Post("api/companyinfodata/post", new FormValueSetModel { FormId = formId, Values = new List<KeyValuePair<int, object>> { new KeyValuePair<int, object>(1, "علی") } }))["models"][0]["id"];
                var file = "data:application/pdf;base64," + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 test"));
                // Attaches a small PDF to field 2 of that row through the common import endpoint.
                Assert.Empty(Ok(site.Post("api/common/postimportfile", new ImportFileModel { ControllerName = ControllerName.CompanyInfo, InputData = new FormFileImportModel { FormId = formId, FieldOrder = 2, Id = rowId, File = file, FileName = "a.pdf" } }))["errors"]);
                // The download request names the subsidiary, whose row holds the file.
                var download = new ObjectReceiver { ControllerName = ControllerName.CompanyInfo, InputData = new FormFileDownloadModel { FormId = formId, FieldOrder = 2, Id = rowId, CompanyId = ChildId } };
                // The download endpoint answers with a code, and the common service resolves that
                // code to the saved file's path.
                var code = (string)Ok(site.Post("api/filegenerator/postdownloadfile", download))["model"];
                var saved = site.Get<Domino.ServiceLayer.ICommonService>().GetFilePathToDownload(code).Path;
                // The stored bytes match the uploaded content.
                Assert.Equal("%PDF-1.4 test", File.ReadAllText(Path.Combine(site.Root, saved.TrimStart('/'))));

                SignIn(site, "j7-root", RootId, CompanyType.Group);
                // Signed in as the root again, the one filled row is listed with the subsidiary's
                // name.
                var row = Ok(site.GetFrom($"api/companyinfodata/filterby?formId={formId}&sortProperty=1&pageNumber=1&pageSize=10"))["list"].Single();
                Assert.Equal("شرکت نمونه", (string)row["companyName"]);
                // The file field's cell shows the file name.
                Assert.Equal(new[] { "علی", "a.pdf" }, row["cells"].Select(c => (string)c["value"]));

                SignIn(site, "j7-child", ChildId, CompanyType.Subsidiary);
                // The subsidiary deletes the attached file again.
                Ok(site.Post("api/common/deletefile", new ObjectReceiver { ControllerName = ControllerName.CompanyInfo, InputData = new FormFileDeleteModel { FormId = formId, FieldOrder = 2, Id = rowId } }));
                // After the delete, the same download request answers with an empty code.
                Assert.Equal("", (string)Ok(site.Post("api/filegenerator/postdownloadfile", download))["model"]);
            }
        }

        [Fact]
        public void ARequiredFieldLeftEmptyIsRefused()
        {
            using (var site = Open())
            {
                SignIn(site, "j7-empty", RootId, CompanyType.Group);
                var formId = (int)Ok(site.Post("api/companyinfo/post", NewForm()))["models"][0]["id"];
                // No values at all, so the required text field is left empty.
                var refused = Ok(site.Post("api/companyinfodata/post", new FormValueSetModel { FormId = formId, Values = new List<KeyValuePair<int, object>>() }));
                Assert.Equal("NoValueForRequiredField", (string)refused["errors"].Single()["code"]);
                // The refused row was not stored.
                Assert.Empty(Ok(site.GetFrom($"api/companyinfodata/filterby?formId={formId}&sortProperty=1&pageNumber=1&pageSize=10"))["list"]);
            }
        }
    }
}
