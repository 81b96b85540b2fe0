/*
 * Drives group review, consolidation and the process monitor through a JobSite signed in as the
 * root group company. Open seeds a group period 5 and a submitted affiliate period 8 linked to it,
 * and a company row for affiliate 3 under group 1. It also stubs the hierarchy stored procedure to
 * list both companies. Each test then adds its own rows or stubs before calling the API, checks
 * HTTP or custom status codes, and reads results back from the SQL double and from the Mongo
 * double that holds processing items. The cancellation test relies on a stub that calls back into
 * the site while the consolidation runs, so the order of calls there matters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>
    /// J9: group review & consolidation (GroupPeriodController, ConsolidateController); J21: background process monitor (ProcessController).
    /// The consolidation's process and the process list live in the Mongo "ProcessManager" database, replaced by the MongoDB double (JobSite).
    /// </summary>
    [Collection("TestSite")]
    public class ConsolidationJobTests
    {
        /// <summary>
        /// Group 1 owns period 5; affiliate 3 owns period 8, whose ReferencePeriod and GroupPeriod
        /// both point at 5.
        /// </summary>
        private const int GroupId = 1, AffiliateId = 3, GroupPeriodId = 5, AffiliatePeriodId = 8;

        /// <summary>
        /// closed only reaches the token's period info, which lets a test see consolidation refused
        /// without changing any seeded row.
        /// </summary>
        private static JobSite Open(bool closed = false)
        {
            var site = new JobSite();
            site.Db.Seed(new Period { Id = GroupPeriodId, ReferencePeriod = GroupPeriodId, CreatedByCategoryId = GroupId, Title = "G" },
                    new Period { Id = AffiliatePeriodId, ReferencePeriod = GroupPeriodId, GroupPeriod = GroupPeriodId, CreatedByCategoryId = AffiliateId, SubmitState = SubmitState.Submitted, Title = "A" })
                .Seed(new CompanyBasic { Id = AffiliateId, Name = "Affiliate", RootId = GroupId })
                .Seed(new Company { Id = AffiliateId, PeriodId = GroupPeriodId, ParentId = GroupId })
                .OnProcedure(SqlStoreProcedures.SpGetHierarchy, _ => new[] { new CompanyViewModel { Id = GroupId }, new CompanyViewModel { Id = AffiliateId, ParentId = GroupId, Name = "Affiliate" } });
            // Grants the four permissions listed; the process routes are called with no permission
            // of their own in this list.
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = GroupId, CompanyType = CompanyType.Group, IsRoot = true },
                new TokenPeriodInfo { StateType = StateType.Active, Id = GroupPeriodId, ReferencePeriod = GroupPeriodId, Title = "G", Closed = closed },
                PermissionType.GroupPeriodFilterBy, PermissionType.GroupPeriodPutSubmit, PermissionType.ConsolidatePost, PermissionType.ConsolidateGetOwnerships);
            return site;
        }

        [Fact]
        public void GroupReceivesAnAffiliatesSubmittedPeriod()
        {
            using (var site = Open())
            {
                // Period 9 also belongs to the affiliate but is NotSubmitted, so the list below
                // must still hold only period 8.
                site.Db.Seed(new Period { Id = 9, ReferencePeriod = GroupPeriodId, GroupPeriod = GroupPeriodId, CreatedByCategoryId = AffiliateId, SubmitState = SubmitState.NotSubmitted, Title = "B" });
                var list = site.GetFrom("api/groupperiod/filterby?sortProperty=Id&pageNumber=1&pageSize=10");
                Assert.True(list.StatusCode == HttpStatusCode.OK, list.Content.ReadAsStringAsync().Result);
                var received = JobSite.Json(list)["list"].Single();
                Assert.Equal(AffiliatePeriodId, (int)received["id"]);
                Assert.Equal("Affiliate", (string)received["companyName"]);

                // Confirming period 8 must update its SubmitState and answer the updated model
                // with the company name. It must also write one OperationHistory on the Period
                // table that carries the new state and the description.
                var r = site.Post("api/groupperiod/putsubmit", new PeriodSubmitModel { Id = AffiliatePeriodId, SubmitState = SubmitState.Confirmed, Description = "ok" });
                Assert.True(r.StatusCode == HttpStatusCode.OK, r.Content.ReadAsStringAsync().Result);
                var model = JobSite.Json(r)["models"].Single();
                Assert.Equal((int)SubmitState.Confirmed, (int)model["submitState"]);
                Assert.Equal("Affiliate", (string)model["companyName"]);
                Assert.Equal(SubmitState.Confirmed, site.Db.Set<Period>().Find(AffiliatePeriodId).SubmitState);
                var history = site.Db.Set<OperationHistory>().Single();
                Assert.Equal(TableName.Period, history.TableName);
                Assert.Equal(SubmitState.Confirmed, history.SubmitState);
                Assert.Equal("ok", history.Description);
            }
        }

        [Fact]
        public void SelectivePeriodsShowTheStepOfEachConsolidatedPeriod()
        {
            using (var site = Open())
            {
                // Marks the affiliate period Confirmed directly on the tracked entity, before its
                // ConsolidatedPeriod is seeded at step AggregateTrees.
                site.Db.Set<Period>().Find(AffiliatePeriodId).SubmitState = SubmitState.Confirmed;
                // The replacement hierarchy stub flags the affiliate as MainCompany. The answer is
                // expected to hold one entry with one period whose step is AggregateTrees.
                site.Db.Seed(new ConsolidatedPeriod { GroupPeriodId = GroupPeriodId, CompanyId = AffiliateId, CompanyPeriodId = AffiliatePeriodId, ConsolidationStep = ConsolidationStep.AggregateTrees })
                    .OnProcedure(SqlStoreProcedures.SpGetHierarchy, _ => new[] { new CompanyViewModel { Id = GroupId }, new CompanyViewModel { Id = AffiliateId, ParentId = GroupId, Name = "Affiliate", MainCompany = true } });
                var r = site.GetFrom("api/consolidate/getselectiveperiods");
                Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
                Assert.Equal((int)ConsolidationStep.AggregateTrees, (int)JobSite.Json(r).Single()["periods"].Single()["step"]);
            }
        }

        [Fact]
        public void AnOwnershipOfTheMainCompanyIsListedWithTheAffiliatesPeriod()
        {
            using (var site = Open())
            {
                // Adds a second affiliate, Beta (id 4), with its submitted period 9,
                // ConsolidatedPeriod rows for both affiliates, and a hierarchy with Affiliate as
                // the main company and Beta beside it.
                site.Db.Seed(new Period { Id = 9, ReferencePeriod = GroupPeriodId, GroupPeriod = GroupPeriodId, CreatedByCategoryId = 4, SubmitState = SubmitState.Submitted, Title = "B" }).Seed(new CompanyBasic { Id = 4, Name = "Beta", RootId = GroupId })
                    .Seed(new ConsolidatedPeriod { GroupPeriodId = GroupPeriodId, CompanyId = AffiliateId, CompanyPeriodId = AffiliatePeriodId }, new ConsolidatedPeriod { GroupPeriodId = GroupPeriodId, CompanyId = 4, CompanyPeriodId = 9 })
                    .OnProcedure(SqlStoreProcedures.SpGetHierarchy, _ => new[] { new CompanyViewModel { Id = GroupId }, new CompanyViewModel { Id = AffiliateId, ParentId = GroupId, Name = "Affiliate", MainCompany = true }, new CompanyViewModel { Id = 4, ParentId = GroupId, Name = "Beta" } });
                // DirectOwnership is posted as 60 and must be stored as 0.6, a percentage divided
                // by 100: 60 / 100 = 0.6m.
                var r = site.Post("api/consolidate/putownership", new OwnershipAddModel { OwnerId = AffiliateId, Companies = new List<OwnershipSetModel> { new OwnershipSetModel { AffiliateId = 4, DirectOwnership = 60 } } });
                Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
                Assert.Equal(0.6m, site.Db.Set<Ownership>().Single(o => o.OwnerId == AffiliateId && o.AffiliateId == 4).DirectOwnership);
                // The JSONPath finds the object anywhere in the answer whose companyId is 4 and
                // expects its periodId to be Beta's period 9.
                Assert.Equal(9, (int)JobSite.Json(r).SelectToken("$..[?(@.companyId == 4)]")["periodId"]);
            }
        }

        [Fact]
        public void ConsolidationOfAClosedPeriodIsRefused()
        {
            using (var site = Open(closed: true))
            {
                // An empty process model is enough, because the closed token period is refused
                // with PeriodClosed.
                var r = site.Post("api/consolidate/post", new ConsolidationProcessModel());
                Assert.Equal(CustomHttpStatusCodes.PeriodClosed, (CustomHttpStatusCodes)r.StatusCode);
            }
        }

        /// <summary>
        /// The process manager runs the consolidation through the endpoint; the user cancels it (api/process/putcancel) once the run has
        /// integrated the new company's trees: the run stops, its rollback removes that integration without adding the period again,
        /// and the process ends closed as cancelled, so another consolidation is accepted.
        /// </summary>
        [Fact]
        public void AStartedConsolidationRefusesAnotherUntilItEndsAndACancelledOneIsRolledBack()
        {
            using (var site = Open())
            {
                // One period at the Consolidate step, marked Exists, with the affiliate in
                // CompanyData.
                var model = new ConsolidationProcessModel { PeriodList = new List<ConsolidatedPeriodModel> { new ConsolidatedPeriodModel { Id = AffiliatePeriodId, CompanyId = AffiliateId, PeriodId = AffiliatePeriodId, Exists = true, Step = ConsolidationStep.Consolidate, CompanyData = new List<int> { AffiliateId } } } };
                var r = site.Post("api/consolidate/post", model);
                Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
                var id = (string)JobSite.Json(r)["processId"];
                // Posting the same model again while the first process is still open is refused
                // with PeriodConsolidation.
                Assert.Equal(CustomHttpStatusCodes.PeriodConsolidation, (CustomHttpStatusCodes)site.Post("api/consolidate/post", model).StatusCode);

                // The stub cancels the process from inside the first SpIntegrateMappingTrees call,
                // counted through CallsOf. Later calls, such as the rollback's, return null
                // without cancelling again.
                site.Db.OnProcedure("SpIntegrateMappingTrees", _ =>
                {
                    if (site.Db.CallsOf("SpIntegrateMappingTrees").Count() == 1)
                        site.Post("api/process/putcancel", new IdHolderModel<string> { Id = id });
                    return null;
                });
                // The endpoint steps are called by hand in this order: first initialize the
                // process, then start the consolidation.
                site.Post("api/dominoendpoint/initializeprocess/" + id, null);
                Assert.True(site.Post("api/dominoendpoint/startconsolidationprocess/" + id, null).IsSuccessStatusCode);
                var integrations = site.Db.CallsOf("SpIntegrateMappingTrees").Select(c => (SpIntegrateMappingTreesInput)c.Item2).ToList();
                // Across all integration calls the affiliate is added once and deleted once, so
                // the rollback undid the integration. The next check expects a single
                // ConsolidatedPeriod still pointing at period 8.
                Assert.Equal(new[] { AffiliateId }, integrations.SelectMany(i => i.CompaniesToAdd).Select(c => c.Id));
                Assert.Equal(new[] { AffiliateId }, integrations.SelectMany(i => i.CompaniesToDelete).Select(c => c.Id));
                Assert.Equal(AffiliatePeriodId, site.Db.Set<ConsolidatedPeriod>().Single().CompanyPeriodId);
                // Reads the processing item by its ObjectId from the Mongo double's process
                // database. It must be closed with status Aborted, and on failure the message
                // shows its status and output.
                var process = site.Mongo.Set<ProcessingItem>("ProcessingItem", DataBaseInfo.GetProcessDataBaseName()).Find(p => p.Id == ObjectId.Parse(id)).Single();
                Assert.True(process.Closed && process.ProcessStatus == ProcessStatus.Aborted, process.ProcessStatus + " " + process.OutputData);
                // With the cancelled process closed, the same consolidation is accepted again.
                Assert.True(site.Post("api/consolidate/post", model).IsSuccessStatusCode);
            }
        }

        /// <summary>
        /// Both ids name no process, and cancelling either one must answer OK.
        /// </summary>
        [Theory]
        [InlineData("undefined")]
        [InlineData("")]
        public void CancellingNoProcessIsAccepted(string id)
        {
            using (var site = Open())
            {
                var r = site.Post("api/process/putcancel", new IdHolderModel<string> { Id = id });
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            }
        }

        [Fact]
        public void ProcessListNeedsASignedInUser()
        {
            // This site is never signed in, so the process list answers Unauthorized.
            using (var site = new JobSite())
            {
                var r = site.GetFrom("api/process/getlist");
                Assert.Equal(HttpStatusCode.Unauthorized, r.StatusCode);
            }
        }
    }
}
