/*
 * Runs the worksheet endpoints through an in-process JobSite. The site is signed in for period 7
 * with only the BalanceReportFilterBy permission, backed by seeded rows and canned
 * stored-procedure results, and the tests check the JSON rows that come back. The first test seeds
 * one tree, two group balance rows on node 901, and company 11's own mapped node. It then calls
 * the trial columns, a searched variant, the totals and one company's rows in turn on the same
 * site. The second test signs in with no company and expects the custom refusal status.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>
    /// J14: the group's worksheet columns per company, summed from GroupBalanceReports (SQL) with company names from
    /// SP_GetListOfEntities, and one company's own nodes mapped under the group's node (NodeMappings, BalanceReports). api/balancereport/filterby asks the ProcessManager database (Mongo) after its service call:
    /// only its refusal, which comes first, is run here.
    /// </summary>
    [Collection("TestSite")]
    public class WorksheetJobTests
    {
        /// <summary>
        /// These ids tie the seeds to the query strings: the seeded Tree, GroupBalanceReport and
        /// NodeMapping rows carry TreeId and NodeId, so every request below must use the same
        /// values to find them.
        /// </summary>
        private const int GroupId = 3, PeriodId = 7, TreeId = 900, NodeId = 901;

        /// <summary>
        /// The company may be null, which the refusal test relies on. The period's Id and
        /// ReferencePeriod both equal PeriodId, and the caller owns and disposes the returned site.
        /// </summary>
        private static JobSite Open(TokenCompanyInfo company)
        {
            var site = new JobSite();
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, company, new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId },
                PermissionType.BalanceReportFilterBy);
            return site;
        }

        [Fact]
        public void GroupWorksheetShowsEachCompanysBalanceOnTheNode()
        {
            // Company 3 is typed Group, so the requests below see the group's view of the
            // worksheet.
            using (var site = Open(new TokenCompanyInfo { Id = GroupId, CompanyType = CompanyType.Group }))
            {
                // SpGetNodes answers by QueryType: a SingleNode query returns the group node 901
                // named Cash, and any other query returns the company node 5001 named Bank.
                // Company 11 has TotalDebtor 500 and DebtorFlow 100, and company 12 has only
                // CreditorFlow 300.
                site.Db.Seed(new Tree { Id = TreeId, PeriodId = PeriodId, CurrencyType = CurrencyType.Rial })
                    .Seed(new GroupBalanceReport { Id = 1, PeriodId = PeriodId, TreeId = TreeId, NodeId = NodeId, CompanyId = 11, TotalDebtor = 500, DebtorFlow = 100 },
                          new GroupBalanceReport { Id = 2, PeriodId = PeriodId, TreeId = TreeId, NodeId = NodeId, CompanyId = 12, CreditorFlow = 300 })
                    .OnProcedure(SqlStoreProcedures.SpGetListOfEntities, _ => new[] { new CompanyViewModel { Id = 11, Name = "Alpha" }, new CompanyViewModel { Id = 12, Name = "Beta" } })
                    .OnProcedure(SqlStoreProcedures.SpGetNodes, input => ((SpGetNodesInput)input).QueryType == QueryType.SingleNode
                        ? new[] { new NodeViewModel { Id = NodeId, Name = "Cash", NodeType = NodeType.Account, AccountType = AccountType.Debtor } }
                        : new[] { new NodeViewModel { Id = 5001, Name = "Bank", Code = "5001", NodeType = NodeType.Account } });
                // Company 11's own period 17: its node 5001 is mapped under the group's node, with its balance.
                site.Db.Seed(new ConsolidatedPeriod { GroupPeriodId = PeriodId, CompanyId = 11, CompanyPeriodId = 17 })
                    .Seed(new CompanyBasic { Id = 11, CompanyType = CompanyType.Subsidiary })
                    .Seed(new NodeMapping { Id = 1, PeriodId = 17, TreeId = TreeId, DestinationNodeId = NodeId, NodeMappingSources = new List<NodeMappingSource> { new NodeMappingSource { Id = 1, SourceNodeId = 5001 } } })
                    .Seed(new BalanceReport { Id = 1, PeriodId = 17, TreeId = TreeId, NodeId = 5001, DebtorFlow = 70 });
                // The group-wide calls pass companyId=-1, unlike the company call below, which
                // passes 11. Sorting by Title puts Alpha before Beta.
                var query = $"?treeId={TreeId}&nodeId={NodeId}&companyId=-1&sortProperty=Title&pageNumber=1&pageSize=10";

                // Company 11's balance is its opening total and its flow (500 + 100), counted once.
                var trial = site.GetFrom("api/balancereportdata/filterby" + query);
                // The response body is passed as the failure message, so a server error shows its
                // content.
                Assert.True(trial.StatusCode == HttpStatusCode.OK, trial.Content.ReadAsStringAsync().Result);
                var rows = JobSite.Json(trial)["list"];
                // Each row is formatted as title:debtor:creditor. Alpha is 500 + 100 = 600 debtor;
                // Beta has no debtor and 300 creditor, from CreditorFlow.
                Assert.Equal(new[] { "Alpha:600:0", "Beta:0:300" }, rows.Select(r => $"{r["title"]}:{r["debtor"]}:{r["creditor"]}"));

                // A search in the files' rows goes to SP_GetNodesByDestinationNodeId.
                site.Db.OnProcedure(SqlStoreProcedures.SpFilterWorksheetNodes, input => input is SpFilterWorksheetNodesInput i && i.PeriodId == PeriodId && i.NodeId == NodeId && i.SheetSearchKey == "Cash"
                    ? new[] { new TrialColumnDataModel { Id = 11, Title = "Alpha", Debtor = 600 } } : new TrialColumnDataModel[0]);
                // The search handler returns Alpha only when the period, node and key Cash all
                // reach it, and an empty array otherwise, so a single row proves those parameters
                // were passed through.
                Assert.Equal("Alpha", (string)JobSite.Json(site.GetFrom("api/balancereportdata/filterby" + query + "&sheetSearchKey=Cash"))["list"].Single()["title"]);

                // The totals endpoint takes the same query. Its nodeName comes from the SingleNode
                // branch of SpGetNodes, and its rows use the field names companyTitle,
                // debtorAmount and creditorAmount.
                var total = site.GetFrom("api/totalbalancereportdata/filterby" + query);
                Assert.True(total.StatusCode == HttpStatusCode.OK, total.Content.ReadAsStringAsync().Result);
                var body = JobSite.Json(total);
                Assert.Equal("Cash", (string)body["nodeName"]);
                Assert.Equal(new[] { "Alpha:600:0", "Beta:0:300" }, body["list"].Select(r => $"{r["companyTitle"]}:{r["debtorAmount"]}:{r["creditorAmount"]}"));

                // For company 11, ConsolidatedPeriod maps group period 7 to company period 17.
                // Period 17's mapping puts source 5001 under node 901, and 5001's BalanceReport
                // has DebtorFlow 70, so the only row is Bank:70:0.
                var company = site.GetFrom($"api/balancereportcompanydata/filterby?treeId={TreeId}&nodeId={NodeId}&companyId=11&sortProperty=Title&pageNumber=1&pageSize=10");
                Assert.True(company.StatusCode == HttpStatusCode.OK, company.Content.ReadAsStringAsync().Result);
                Assert.Equal("Bank:70:0", JobSite.Json(company)["list"].Select(r => $"{r["title"]}:{r["debtor"]}:{r["creditor"]}").Single());
            }
        }

        [Fact]
        public void WorksheetWithoutCompanyIsRefused()
        {
            // No company is put in the token.
            using (var site = Open(null))
            {
                var response = site.GetFrom($"api/balancereport/filterby?treeId={TreeId}&sortProperty=Code&pageNumber=1&pageSize=10");
                // The custom status code is cast to HttpStatusCode so it compares with the
                // response's status.
                Assert.Equal((HttpStatusCode)CustomHttpStatusCodes.InsufficientInformations, response.StatusCode);
            }
        }
    }
}
