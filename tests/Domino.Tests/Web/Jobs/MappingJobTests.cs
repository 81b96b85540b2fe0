using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J12: mapping a trial balance's account codes onto a tree node (api/mapping/post -> SetBalanceSheetMapping, template, BulkCommit).</summary>
    [Collection("TestSite")]
    public class MappingJobTests
    {
        private const int PeriodId = 7, TreeId = 2, SheetId = 3, NodeId = 20;

        private static JobSite Open()
        {
            var site = new JobSite();
            site.Db.Seed(new Tree { Id = TreeId, PeriodId = PeriodId, Name = "Reporting", CurrencyType = CurrencyType.ReportingCurrency })
                .Seed(new BalanceSheet { Id = SheetId, PeriodId = PeriodId, Name = "TB-1402", CurrencyType = CurrencyType.ReportingCurrency })
                .Seed(new BalanceData { Id = 11, BalanceSheetId = SheetId, Code = "1001", Title = "Cash", Debtor = 100 },
                      new BalanceData { Id = 12, BalanceSheetId = SheetId, Code = "1002", Title = "Bank", Creditor = 50 });
            site.Db.OnProcedure(SqlStoreProcedures.SpChecksOnTree, _ => new[] { 0 })
                .OnProcedure(SqlStoreProcedures.SpGetNodes, _ => new[] { new NodeViewModel { Id = NodeId, Name = "Cash and bank", AccountType = AccountType.Asset } });
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.DirectCompany },
                new TokenPeriodInfo { Id = PeriodId, ReferencePeriod = PeriodId }, PermissionType.GetMappingData);
            return site;
        }

        private static object Map(params string[] codes) => new { TreeId, BalanceSheetId = SheetId, NodeId, Codes = codes };

        [Fact]
        public void CodesOfTheTrialBalanceAreMappedOntoTheNode()
        {
            using (var site = Open())
            {
                var commits = site.Db.Commits;
                var response = site.Post("api/mapping/post", Map("1001", "1002"));
                var body = JobSite.Json(response);
                Assert.True(response.IsSuccessStatusCode, body.ToString());
                Assert.Empty(body["errors"]);
                // The node is an asset and 1002 has a credit remainder: a warning names the node (read by the node's id).
                var warning = body["warnings"].Single();
                Assert.Equal(ErrorCodes.AccountTypesOfNodeAndDataAreDifferent, (string)warning["code"]);
                Assert.Equal(NodeId, ((SpGetNodesInput)site.Db.CallsOf(SqlStoreProcedures.SpGetNodes).Last().Item2).SingleNode);

                var mapping = site.Db.Set<Mapping>().Local.Single();
                Assert.Equal(new[] { NodeId, TreeId, SheetId, PeriodId }, new[] { mapping.NodeId, mapping.TreeId, mapping.BalanceSheetId, mapping.PeriodId });
                Assert.Equal(new[] { "1001", "1002" }, site.Db.Set<MappingCode>().Local.Where(c => c.MappingId == mapping.Id).Select(c => c.BalanceDataCode).OrderBy(c => c));
                var template = site.Db.Set<MappingTemplate>().Local.Single();
                Assert.Equal(NodeId, template.NodeId);
                Assert.Equal(new[] { "1001", "1002" }, template.MappingTemplateCodes.Select(c => c.Code).OrderBy(c => c));
                Assert.True(site.Db.Commits > commits);
            }
        }

        [Fact]
        public void CodesAlreadyMappedFromTheSheetAreRefused()
        {
            using (var site = Open())
            {
                site.Db.Seed(new Mapping { Id = 5, PeriodId = PeriodId, TreeId = TreeId, NodeId = 21, BalanceSheetId = SheetId,
                    MappingCodes = new List<MappingCode> { new MappingCode { Id = 1, MappingId = 5, BalanceDataId = 11, BalanceDataCode = "1001" } } });

                var commits = site.Db.Commits;
                var body = JobSite.Json(site.Post("api/mapping/post", Map("1001")));

                Assert.Equal(ErrorCodes.BalanceDataCodesHaveBeenMapped, (string)body["errors"].Single()["code"]);
                Assert.Single(site.Db.Set<Mapping>().Local);
                Assert.Equal(commits, site.Db.Commits);
            }
        }
    }
}
