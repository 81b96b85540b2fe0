/*
 * Tests financial period jobs through PeriodController for subsidiary company 2, which signs in
 * with no period in its token. Open seeds group period 5, created by category 1, and the company's
 * earlier period 6 under it, plus an Actual tree setting on the group period. The tests check what
 * a post writes: the period, its tree settings and the procedure calls. They also cover the
 * history endpoint, copying settings from a base period, the parent lookup by end date and the
 * refusal without a group period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DomainClasses;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J8: financial periods (PeriodController): an operating company creates a period under its group period.</summary>
    [Collection("TestSite")]
    public class PeriodsJobTests
    {
        /// <summary>
        /// Company 2 is the signed-in company; period 5 is the group period and period 6 is that
        /// company's earlier period under it.
        /// </summary>
        private const int CompanyId = 2, GroupPeriodId = 5, PreviousPeriodId = 6;

        private static JobSite Open()
        {
            var site = new JobSite();
            site.Db.Seed(new Period { Id = GroupPeriodId, ReferencePeriod = GroupPeriodId, CreatedByCategoryId = 1, Title = "G" },
                    new Period { Id = PreviousPeriodId, ReferencePeriod = GroupPeriodId, GroupPeriod = GroupPeriodId, CreatedByCategoryId = CompanyId, TimeEnd = new DateTime(2025, 3, 20) })
                .Seed(new TreeSetting { Id = 1, PeriodId = GroupPeriodId, TreeSettingType = TreeSettingType.Actual, Setting = "[2]" });
            // The token's period is null, and only PeriodPost and PeriodFilterBy are granted.
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = CompanyId, CompanyType = CompanyType.Subsidiary, RootId = 1 },
                null, PermissionType.PeriodPost, PermissionType.PeriodFilterBy);
            return site;
        }

        /// <summary>
        /// The new period starts the day after period 6 ends and lasts one year; passing null
        /// leaves GroupPeriod unset.
        /// </summary>
        private static PeriodAddModel NewPeriod(int? groupPeriod) => new PeriodAddModel
        {
            GroupPeriod = groupPeriod,
            StartDate = new DateTime(2025, 3, 21),
            TimeEnd = new DateTime(2026, 3, 20),
            PeriodState = PeriodState.Operation,
            PeriodType = PeriodType.Absolute,
            AuditState = AuditState.Done
        };

        [Fact]
        public void SubPeriodIsCreatedUnderItsGroupPeriodWithHistory()
        {
            using (var site = Open())
            {
                var r = site.Post("api/period/post", NewPeriod(GroupPeriodId));
                Assert.True(r.StatusCode == HttpStatusCode.OK, r.Content.ReadAsStringAsync().Result);
                var model = JobSite.Json(r)["models"].Single();
                var id = (int)model["id"];
                // ReferencePeriod is set to group period 5, and the title begins with
                // Titles.FinancialYear.
                Assert.Equal(GroupPeriodId, (int)model["referencePeriod"]);
                Assert.StartsWith(Titles.FinancialYear, (string)model["title"]);

                var period = site.Db.Set<Period>().Find(id);
                // The period belongs to the token's company 2 and starts NotSubmitted. Its first
                // comparative period is 6, the company's period that ends the day before the new
                // one starts.
                Assert.Equal(CompanyId, period.CreatedByCategoryId);
                Assert.Equal(SubmitState.NotSubmitted, period.SubmitState);
                Assert.Equal(PreviousPeriodId, period.FirstComparativePeriod);
                // An Actual tree setting is created for the new period, and
                // SpCopyReferencePeriodTrees is called exactly once with the new id.
                Assert.Contains(site.Db.Set<TreeSetting>(), s => s.PeriodId == id && s.TreeSettingType == TreeSettingType.Actual);
                Assert.Equal(id, ((SpPeriodIdCompanyIdUserIdInput)site.Db.CallsOf(SqlStoreProcedures.SpCopyReferencePeriodTrees).Single().Item2).PeriodId);

                var history = JobSite.Json(site.GetFrom("api/period/gethistory?id=" + id));
                // The history holds one closing entry, not closed, and one submit entry,
                // NotSubmitted. Posting the same period again is refused with PeriodAlreadyExists.
                Assert.False((bool)history["closingHistory"].Single()["closed"]);
                Assert.Equal((int)SubmitState.NotSubmitted, (int)history["submitHistory"].Single()["submitState"]);
                Assert.Equal(ErrorCodes.PeriodAlreadyExists, (string)JobSite.Json(site.Post("api/period/post", NewPeriod(GroupPeriodId)))["errors"].Single()["code"]);
            }
        }

        [Fact]
        public void CreateCopyMakesANewPeriodWithTheBasePeriodsSettings()
        {
            using (var site = Open())
            {
                // Only base period 6 has a DefaultTemplateStyle setting, so finding the value s on
                // the new period shows that it was copied.
                site.Db.Seed(new PeriodSetting { Id = 1, PeriodId = PreviousPeriodId, Key = PeriodSettingKey.DefaultTemplateStyle, Value = "s" })
                    .Seed(new TreeSetting { Id = 2, PeriodId = PreviousPeriodId, TreeSettingType = TreeSettingType.Actual, Setting = "[2]" });
                var copy = NewPeriod(GroupPeriodId);
                // A Create copy with an empty PeriodItems list; the group period, date and state
                // fields are taken from NewPeriod.
                var r = site.Post("api/period/postcopy", new PeriodCopyModel { BasePeriodId = PreviousPeriodId, PeriodCopyType = PeriodCopyType.Create, PeriodItems = new List<PeriodItems>(),
                    GroupPeriod = copy.GroupPeriod, StartDate = copy.StartDate, TimeEnd = copy.TimeEnd, PeriodState = copy.PeriodState, PeriodType = copy.PeriodType, AuditState = copy.AuditState });
                Assert.True(r.StatusCode == HttpStatusCode.OK, r.Content.ReadAsStringAsync().Result);
                var id = (int)JobSite.Json(r)["models"].Single()["id"];
                Assert.Equal("s", site.Db.Set<PeriodSetting>().Single(s => s.PeriodId == id && s.Key == PeriodSettingKey.DefaultTemplateStyle).Value);
            }
        }

        [Fact]
        public void ParentPeriodsAreTheGroupPeriodsEndingOnTheSameDay()
        {
            using (var site = Open())
            {
                // The group period's end has a time of day, but the query passes only the date, so
                // a match shows the lookup compares days, not exact instants.
                var group = site.Db.Set<Period>().Find(GroupPeriodId);
                group.StartDate = new DateTime(2025, 3, 21);
                group.TimeEnd = new DateTime(2026, 3, 20, 10, 30, 0);
                var r = site.GetFrom("api/period/getparentperiodlist?endDate=2026-03-20");
                Assert.True(r.StatusCode == HttpStatusCode.OK, r.Content.ReadAsStringAsync().Result);
                // The list items carry the period id as value, and only group period 5 is
                // returned.
                Assert.Equal(GroupPeriodId, (int)JobSite.Json(r).Single()["value"]);
            }
        }

        [Fact]
        public void SubPeriodWithoutGroupPeriodIsRefused()
        {
            using (var site = Open())
            {
                // The refusal still answers 200 OK and puts the error code in the body.
                var r = site.Post("api/period/post", NewPeriod(null));
                Assert.True(r.StatusCode == HttpStatusCode.OK, r.Content.ReadAsStringAsync().Result);
                Assert.Equal(ErrorCodes.RequiredGroupPeriod, (string)JobSite.Json(r)["errors"].Single()["code"]);
                // Only the two seeded periods remain and no procedure was called, so the check
                // happens before anything is written.
                Assert.Equal(2, site.Db.Set<Period>().Count());
                Assert.Empty(site.Db.Calls);
            }
        }
    }
}
