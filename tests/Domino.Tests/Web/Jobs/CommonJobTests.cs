/*
 * Tests the section folder and tag endpoints and two validation helpers of api/common. Open seeds
 * two AdjustmentDocument folders in period 7 for company 2, a tag defaulted for subsidiaries, a
 * tree named "Balance" and adjustment 5 filed in folder 2, then signs a user into subsidiary
 * company 2. Putfolders receives the section's whole folder list: a folder left out is removed,
 * and a document filed in it loses its folder. Postisunique and postisValidFormula each answer
 * with a bare boolean.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J22: folders and tags of a section (api/common gettableinfo, putfolders); J23: generic validation helpers (postisunique, postisValidFormula).</summary>
    [Collection("TestSite")]
    public class CommonJobTests
    {
        private const int CompanyId = 2, PeriodId = 7;

        private static JobSite Open()
        {
            var site = new JobSite();
            // Both folders belong to period 7 and company 2, the same scope the user signs in to.
            site.Db.Seed(new Folder { Id = 1, Title = "Old", Priority = 1, PeriodId = PeriodId, ControllerName = ControllerName.AdjustmentDocument, CreatedByCategoryId = CompanyId },
                    new Folder { Id = 2, Title = "Gone", Priority = 2, PeriodId = PeriodId, ControllerName = ControllerName.AdjustmentDocument, CreatedByCategoryId = CompanyId })
                .Seed(new Tag { Id = 1, Title = "Audit", ControllerName = ControllerName.AdjustmentDocument, DefaultForCompanyType = CompanyType.Subsidiary })
                .Seed(new Tree { Id = 1, PeriodId = PeriodId, Name = "Balance" })
                .Seed(new Adjustment { Id = 5, PeriodId = PeriodId, FolderId = 2, Title = "Filed" });
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = CompanyId, CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId }, PermissionType.AdjustmentDocumentFilterBy);
            return site;
        }

        /// <summary>
        /// Wraps the given items as the folder list of the AdjustmentDocument section.
        /// </summary>
        private static FoldersGroupModel Folders(params FolderSelectItem[] folders) =>
            new FoldersGroupModel { ControllerName = ControllerName.AdjustmentDocument, Folders = folders.ToList() };

        [Fact]
        public void SectionFoldersAreRenamedAddedRemovedAndListed()
        {
            using (var site = Open())
            {
                // Value 1 renames an existing folder, an item with no Value adds one, and folder 2
                // is left out.
                var r = site.Post("api/common/putfolders", Folders(new FolderSelectItem { Value = 1, Text = "Renamed" }, new FolderSelectItem { Text = "New" }));
                Assert.True(r.StatusCode == HttpStatusCode.OK, r.Content.ReadAsStringAsync().Result);
                Assert.Empty(JobSite.Json(r)["errors"]);

                var info = site.GetFrom("api/common/gettableinfo?controllerName=" + (int)ControllerName.AdjustmentDocument);
                Assert.True(info.StatusCode == HttpStatusCode.OK, info.Content.ReadAsStringAsync().Result);
                var body = JobSite.Json(info);
                // The folders are listed in the order they were posted.
                Assert.Equal(new[] { "Renamed", "New" }, body["folders"].Select(f => (string)f["text"]));
                // Tags come back as plain strings.
                Assert.Equal(new[] { "Audit" }, body["tags"].Select(t => (string)t));
                Assert.DoesNotContain(site.Db.Set<Folder>(), f => f.Title == "Gone");
                // Reads the tracked adjustment; 0 means it no longer belongs to any folder.
                Assert.Equal(0, site.Db.Set<Adjustment>().Local.Single().FolderId);
            }
        }

        [Fact]
        public void RepeatedFolderTitlesAreRefused()
        {
            using (var site = Open())
            {
                // Two new folders with the same title in one post.
                var r = site.Post("api/common/putfolders", Folders(new FolderSelectItem { Text = "Same" }, new FolderSelectItem { Text = "Same" }));
                Assert.True(r.StatusCode == HttpStatusCode.OK, r.Content.ReadAsStringAsync().Result);
                Assert.Equal(ErrorCodes.RepeatedFolderName, (string)JobSite.Json(r)["errors"].Single()["code"]);
                // Both seeded folders remain, so the refused post saved nothing.
                Assert.Equal(2, site.Db.Set<Folder>().Count());
            }
        }

        /// <summary>
        /// An id of 0 checks a new record, so an existing name is taken; passing the record's own
        /// id (1 for the tree, 5 for the adjustment) lets it keep its name.
        /// </summary>
        [Theory]
        [InlineData(ControllerName.Tree, "name", "Balance", 0, false)]
        [InlineData(ControllerName.Tree, "name", "Balance", 1, true)]
        [InlineData(ControllerName.Tree, "name", "Cash", 0, true)]
        [InlineData(ControllerName.Adjustment, "title", "Filed", 0, false)]
        [InlineData(ControllerName.Adjustment, "title", "Filed", 5, true)]
        public void NameUniquenessIsAnswered(ControllerName controller, string propertyName, string name, int id, bool unique)
        {
            using (var site = Open())
            {
                // The property name, id and value travel as an anonymous object in InputData.
                var r = site.Post("api/common/postisunique", new UniquenessCheckModel { ControllerName = controller, InputData = new { propertyName, id, value = name } });
                Assert.True(r.StatusCode == HttpStatusCode.OK, r.Content.ReadAsStringAsync().Result);
                Assert.Equal(unique, (bool)JobSite.Json(r));
            }
        }

        /// <summary>
        /// Each section has its own bracket form, [node:101] for trees and [3] for dynamic
        /// documents; a bracket left open makes the formula invalid.
        /// </summary>
        [Theory]
        [InlineData(ControllerName.Tree, "[node:101]*2", true)]
        [InlineData(ControllerName.Tree, "[node:101*2", false)]
        [InlineData(ControllerName.DynamicDocument, "[3]*1.5", true)]
        [InlineData(ControllerName.DynamicDocument, "[3*1.5", false)]
        public void FormulaIsValidWithItsBracketsClosed(ControllerName controller, string formula, bool valid)
        {
            using (var site = Open())
            {
                var r = site.Post("api/common/postisValidFormula", new FormulaViewModel { Formula = formula, ControllerName = controller });
                Assert.True(r.StatusCode == HttpStatusCode.OK, r.Content.ReadAsStringAsync().Result);
                Assert.Equal(valid, (bool)JobSite.Json(r));
            }
        }
    }
}
