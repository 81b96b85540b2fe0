/*
 * Integration tests that drive the adjustment document and item endpoints through a JobSite test
 * host. Its database is seeded in memory and its stored procedures are replaced by OnProcedure
 * handlers. Open prepares the common state for every test: period 7 with its bounds, mapping tree
 * 2, an active document at priority 1, node 20 ("Cash") served by the node procedures, and a
 * subsidiary user signed in with post and filter permissions. Tests then call the endpoints, read
 * the JSON replies, and check the entities left in the Local sets or the procedure inputs recorded
 * by CallsOf. Several tests seed more data, swap procedure handlers or sign in again partway
 * through, so later steps depend on those changes.
 */
using System;
using System.Collections;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J13: adjustment documents of a period (api/adjustmentdocument/post -> validation against the period's dates, code, priority, Commit)
    /// and their items (api/adjustmentdocumentitem/post -> recalculation model, CreateItemAsync, the items' filter procedure);
    /// a new document is active and unconfirmed (api/adjustmentdocument/getadjustmentselectlist, the items' editable flags).</summary>
    [Collection("TestSite")]
    public class AdjustmentsJobTests
    {
        /// <summary>
        /// Shared ids: the period, the mapping tree the documents belong to, and the node that item
        /// posts use by default.
        /// </summary>
        private const int PeriodId = 7, TreeId = 2, NodeId = 20;
        /// <summary>
        /// Period bounds used for both the seeded Period row and the signed-in period token;
        /// NewDocument's creation time falls between them.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 20), End = new DateTime(2025, 3, 20);

        /// <summary>
        /// closed sets only the Closed flag of the signed-in period token, and the seeded Period
        /// row is the same either way. The seeded document (Id 1, code 100001) is the one
        /// NewDocument pushes down.
        /// </summary>
        private static JobSite Open(bool closed = false)
        {
            var site = new JobSite();
            site.Db.Seed(new Period { Id = PeriodId, ReferencePeriod = PeriodId, StartDate = Start, TimeEnd = End })
                .Seed(new Tree { Id = TreeId, PeriodId = PeriodId, Name = "Mapping", TreeType = TreeType.Mapping })
                .Seed(new Adjustment { Id = 1, PeriodId = PeriodId, TreeId = TreeId, Code = 100001, Priority = 1, Title = "Opening", StateType = StateType.Active })
                .OnProcedure(SqlStoreProcedures.SpGetNodes, _ => new[] { new NodeViewModel { Id = NodeId, Code = "101", Name = "Cash", AccountType = AccountType.Debtor } })
                .OnProcedure(SqlStoreProcedures.SpGetNodePath, _ => new[] { new NodePathViewModel { Id = NodeId, Code = "101", Name = "Cash", Path = "Assets/Cash" } });
            // The items' filter procedure lists the document's items, one page row and the documents.
            site.Db.OnProcedure(SqlStoreProcedures.SpAdjustmentItemFiltering, input => new IEnumerable[]
            {
                site.Db.Set<AdjustmentItem>().Local.Where(i => i.AdjustmentId == ((SpAdjustmentItemFilteringInput)input).AdjustmentId)
                    .Select(i => new AdjustmentItemShowModel { Id = i.Id, AdjustmentId = i.AdjustmentId, NodeId = i.NodeId, Code = i.Code, Priority = i.Priority, BaseCreditor = i.Creditor, StateType = i.StateType }).ToList(),
                new[] { new AdjustmentItemPageModel() }, new AdjustmentSelectItem[0]
            });
            // The permissions granted here cover document post, item post and document filtering;
            // tests that need other permissions sign in again.
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId, StartDate = Start, TimeEnd = End, Closed = closed },
                PermissionType.AdjustmentDocumentPost, PermissionType.AdjustmentDocumentItemPost, PermissionType.AdjustmentDocumentFilterBy);
            return site;
        }

        /// <summary>
        /// Its priority of 1 equals the seeded document's, which is what makes the post shift that
        /// document to priority 2.
        /// </summary>
        private static object NewDocument => new { Title = "Reclassification", TreeId, Priority = 1, TimeCreated = new DateTime(2024, 6, 1), Tags = new string[0] };

        [Fact]
        public void DocumentIsCreatedAheadOfTheOthersAndTakesAnItem()
        {
            using (var site = Open())
            {
                var response = site.Post("api/adjustmentdocument/post", NewDocument);
                var body = JobSite.Json(response);
                Assert.True(response.IsSuccessStatusCode, body.ToString());
                Assert.Empty(body["errors"]);

                // The new document is found by its title among the Local entities, next to the
                // seeded one.
                var created = site.Db.Set<Adjustment>().Local.Single(a => a.Title == "Reclassification");
                // PeriodId and tree type are not posted. They come from the signed-in period and
                // the seeded Mapping tree, and the creator comes from user u1.
                Assert.Equal(new object[] { PeriodId, TreeId, TreeType.Mapping, 1, "u1" }, new object[] { created.PeriodId, created.TreeId, created.TreeType, created.Priority, created.CreatedByUserId });
                // Only a range is checked for the generated code; the seeded document's 100001
                // also lies inside it.
                Assert.InRange(created.Code, 100000, 129999);
                // The document that held priority 1 moves down.
                Assert.Equal(2, site.Db.Set<Adjustment>().Local.Single(a => a.Id == 1).Priority);
                // The reply lists documents, and the one flagged "ad" is the one just added.
                var added = body["models"].Single(m => m.Value<bool>("ad"));
                Assert.Equal(created.Id, (int)added["id"]);
                // The two documents now hold priorities 1 and 2, and the reply reports 2 as the
                // last.
                Assert.Equal(2, (int)body["lastPriority"]);

                // An item posted into the document: a manual credit on the node, typed by its amount, numbered and stored under the document.
                var item = site.Post("api/adjustmentdocumentitem/post", new { AdjustmentId = created.Id, TreeId, NodeId, AdjustmentItemType = AdjustmentItemType.Manual, Debtor = "0", Creditor = "1500" });
                body = JobSite.Json(item);
                Assert.True(item.IsSuccessStatusCode && !body["errors"].Any(), body.ToString());
                // Single holds because Open seeds no items.
                var stored = site.Db.Set<AdjustmentItem>().Local.Single();
                // Code and priority both start at 1 for the document's first item, and the posted
                // string "1500" is stored as the decimal 1500.
                Assert.Equal(new object[] { created.Id, NodeId, 1, 1, 1500m, AccountType.Creditor }, new object[] { stored.AdjustmentId, stored.NodeId, stored.Priority, stored.Code, stored.Creditor, stored.AccountType });
                Assert.Equal(stored.Id, (int)body["models"].Single()["id"]);
                // The document has no trial balance: the item's node still goes to the company's worksheet refresh.
                var refresh = (SpRefreshCompanyWorksheetFlowInput)site.Db.CallsOf(SqlStoreProcedures.SpRefreshCompanyWorksheetFlow).Single().Item2;
                Assert.Equal(new object[] { TreeId, NodeId }, new object[] { refresh.TreeId, refresh.NodeUpdates.Single().NodeId });

                // The new document is active and unconfirmed: its item may be edited and removed, and the document is offered among the period's active ones.
                Assert.True((bool)body["models"].Single()["editable"] && (bool)body["models"].Single()["removable"], body.ToString());
                var active = site.GetFrom("api/adjustmentdocument/getadjustmentselectlist");
                // The select list comes back as value items, and only the presence of the new id
                // is checked.
                Assert.Contains(created.Id, JobSite.Json(active).Select(a => (int)a["value"]));

                // A Variance item balances the document's other items, and follows them when a further item comes.
                var nodes = new[] { new NodeViewModel { Id = NodeId, Code = "101", Name = "Cash", AccountType = AccountType.Debtor },
                    new NodeViewModel { Id = 21, Code = "102", Name = "Payables", AccountType = AccountType.Creditor },
                    new NodeViewModel { Id = 51, Code = "5101", DisplayCode = "5101", Name = "Sales", AccountType = AccountType.Debtor, TreeType = TreeType.BalanceReport },
                    new NodeViewModel { Id = 901, Code = "901", Name = "Loans", AccountType = AccountType.Debtor } };
                // Posts an item and fails the test, showing the reply body, if the status or the
                // errors show a problem.
                Action<object> post = model => { var r = site.Post("api/adjustmentdocumentitem/post", model); Assert.True(r.IsSuccessStatusCode && !JobSite.Json(r)["errors"].Any(), JobSite.Json(r).ToString()); };
                // The node handler now answers by single id, id list or code list, so items on
                // nodes 21, 51 and 901 can be resolved; the path handler serves every node.
                site.Db.OnProcedure(SqlStoreProcedures.SpGetNodes, i => nodes.Where(n => ((SpGetNodesInput)i).SingleNode == n.Id || ((SpGetNodesInput)i).NodeIdList.Any(x => x.Id == n.Id) || ((SpGetNodesInput)i).NodeCodeList.Any(c => c.Text == n.Code)))
                    .OnProcedure(SqlStoreProcedures.SpGetNodePath, _ => nodes.Select(n => new NodePathViewModel { Id = n.Id, Code = n.Code, Name = n.Name, Path = n.Name }));
                // No amounts are posted: the variance is derived as a 1500 debit against the 1500
                // credit already in the document.
                post(new { AdjustmentId = created.Id, TreeId, NodeId, AdjustmentItemType = AdjustmentItemType.Variance });
                var variance = site.Db.Set<AdjustmentItem>().Local.Single(i => i.AdjustmentItemType == AdjustmentItemType.Variance);
                Assert.Equal(new object[] { 1500m, AccountType.Debtor }, new object[] { variance.Debtor, variance.AccountType });
                // After a further 150 credit on node 21, the variance becomes 1500 + 150 = 1650
                // debit.
                post(new { AdjustmentId = created.Id, TreeId, NodeId = 21, AdjustmentItemType = AdjustmentItemType.Manual, Debtor = "0", Creditor = "150" });
                variance = site.Db.Set<AdjustmentItem>().Local.Single(i => i.AdjustmentItemType == AdjustmentItemType.Variance);
                Assert.Equal(new object[] { 1650m, AccountType.Debtor }, new object[] { variance.Debtor, variance.AccountType });

                // A Formula item, in its own document with a balance sheet, keeps the amount and side of its formula (a tenth of 5101's 40,000 debit, on a creditor node).
                site.Db.Seed(new Adjustment { Id = 3, PeriodId = PeriodId, TreeId = TreeId, Code = 100003, Priority = 3, Title = "Accruals", StateType = StateType.Active, BalanceSheetId = 4 })
                    .OnProcedure(SqlStoreProcedures.SpGetNodeValues, _ => new[] { new BalanceReport { NodeId = 51, TotalDebtor = 40000 } });
                // [node:5101]*0.1 gives 40,000 × 0.1 = 4,000, stored as a credit because the item
                // is posted with the Creditor side.
                post(new { AdjustmentId = 3, TreeId, NodeId = 21, AdjustmentItemType = AdjustmentItemType.Formula, AccountType = AccountType.Creditor, BaseFormula = "[node:5101]*0.1" });
                var formula = site.Db.Set<AdjustmentItem>().Local.Single(i => i.AdjustmentId == 3);
                Assert.Equal(new object[] { 4000m, 0m, AccountType.Creditor }, new object[] { formula.Creditor, formula.Debtor, formula.AccountType });

                // As the group, a Balance item for one company closes that company's balance of the node (not the group's total).
                site.Db.Seed(new GroupBalanceReport { PeriodId = PeriodId, TreeId = TreeId, NodeId = 901, CompanyId = 41, TotalDebtor = 6000 },
                    new GroupBalanceReport { PeriodId = PeriodId, TreeId = TreeId, NodeId = 901, CompanyId = 11, TotalDebtor = 2500 });
                // Signing in as company 3 of type Group switches the same site to the group, with
                // only the item-post permission.
                site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 3, CompanyType = CompanyType.Group },
                    new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId, StartDate = Start, TimeEnd = End }, PermissionType.AdjustmentDocumentItemPost);
                var amount = JobSite.Json(site.GetFrom($"api/adjustmentdocumentitem/getnodeamount?AdjustmentId=3&TreeId={TreeId}&NodeId=901&CompanyId=41"));
                // Only company 41's 6,000 is shown, not the 8,500 that both companies hold
                // together; the string carries a thousands separator.
                Assert.Equal("6,000", (string)amount["balance"]);
                // With no amount posted, the Balance item takes the company's 6,000 debit balance
                // and books it on the opposite side as a 6,000 credit.
                post(new { AdjustmentId = 3, TreeId, NodeId = 901, CompanyId = 41, AdjustmentItemType = AdjustmentItemType.Balance });
                var balance = site.Db.Set<AdjustmentItem>().Local.Single(i => i.AdjustmentItemType == AdjustmentItemType.Balance);
                Assert.Equal(new object[] { 41, 6000m, AccountType.Creditor }, new object[] { balance.CompanyId, balance.Creditor, balance.AccountType });
            }
        }

        [Fact]
        public void AnItemsInfoCarriesItsAmounts()
        {
            using (var site = Open())
            {
                // Item 5 of the seeded document stores a 1500 credit and no Debtor, so its debit
                // reads back as "0".
                site.Db.Seed(new AdjustmentItem { Id = 5, AdjustmentId = 1, PeriodId = PeriodId, TreeId = TreeId, NodeId = NodeId, Code = 1, Priority = 1, Creditor = 1500, AccountType = AccountType.Creditor });
                site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary },
                    new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId }, PermissionType.AdjustmentDocumentItemFilterBy);

                // The item info endpoint relies on the item-filter permission granted just above.
                var body = JobSite.Json(site.GetFrom("api/adjustmentdocumentitem/getItemInfo?AdjustmentId=1&ItemId=5"));

                // The edit form reads the stored amounts (AdjustmentItem.Creditor -> AdjustmentItemModel.BaseCreditor).
                Assert.Equal(new[] { "1500", "0" }, new[] { (string)body["creditor"], (string)body["debtor"] });
                // The node name is shown as name, dash, code, built from the stubbed path of node
                // 20.
                Assert.Equal("Cash - 101", (string)body["nodeName"]);
            }
        }

        [Fact]
        public void BalancedDocumentOfARialTreeIsConfirmed()
        {
            using (var site = Open())
            {
                // A rial tree's document whose items balance: 100 debit on one node, 100 credit on another.
                site.Db.Seed(new Tree { Id = 3, PeriodId = PeriodId, Name = "Rial", TreeType = TreeType.Mapping, CurrencyType = CurrencyType.Rial })
                    .Seed(new Adjustment { Id = 2, PeriodId = PeriodId, TreeId = 3, Code = 100002, Priority = 2, Title = "Transfer", StateType = StateType.Active, ConfirmationState = ConfirmationState.Temporary })
                    .Seed(new AdjustmentItem { Id = 6, AdjustmentId = 2, PeriodId = PeriodId, TreeId = 3, NodeId = NodeId, Code = 1, Priority = 1, Debtor = 100, AccountType = AccountType.Debtor, StateType = StateType.Active },
                        new AdjustmentItem { Id = 7, AdjustmentId = 2, PeriodId = PeriodId, TreeId = 3, NodeId = 21, Code = 2, Priority = 2, Creditor = 100, AccountType = AccountType.Creditor, StateType = StateType.Active });
                // Only the confirmation permission is granted for this request.
                site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary },
                    new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId, StartDate = Start, TimeEnd = End }, PermissionType.AdjustmentDocumentPutConfirmationType);

                // Ids are sent as a list, and each one is reported back as either successful or
                // failed.
                var response = site.Post("api/adjustmentdocument/putconfirmationtype", new { IdList = new[] { 2 }, ConfirmationState = ConfirmationState.Confirmed });
                var body = JobSite.Json(response);

                Assert.True(response.IsSuccessStatusCode && !body["errors"].Any(), body.ToString());
                // The items' 100 debit and 100 credit cancel out, and document 2, the only id
                // requested, lands in successful.
                Assert.Equal(new[] { 2 }, body["successful"].Select(i => (int)i));
                Assert.Empty(body["failed"]);
                var confirmed = site.Db.Set<Adjustment>().Local.Single(a => a.Id == 2);
                // Confirming records both the new state and the confirming user, u1.
                Assert.Equal(new object[] { ConfirmationState.Confirmed, "u1" }, new object[] { confirmed.ConfirmationState, confirmed.ConfirmedByUserId });
            }
        }

        [Fact]
        public void ClosedPeriodTakesNoDocument()
        {
            // closed: true marks the signed-in period as closed.
            using (var site = Open(closed: true))
            {
                var response = site.Post("api/adjustmentdocument/post", NewDocument);

                // The reply carries the application's own status code for a closed period,
                // compared after casting the HTTP status.
                Assert.Equal(CustomHttpStatusCodes.PeriodClosed, (CustomHttpStatusCodes)response.StatusCode);
                // Only the document seeded by Open remains, so nothing was added.
                Assert.Single(site.Db.Set<Adjustment>().Local);
            }
        }

        [Fact]
        public void NodeFilterCountsAndTotalsItsItemsOnEveryPage()
        {
            using (var site = Open())
            {
                // One item of the document on another node, then two on the selected node: one row a page.
                site.Db.Seed(new AdjustmentItem { Id = 5, AdjustmentId = 1, PeriodId = PeriodId, TreeId = TreeId, NodeId = 21, Code = 1, Priority = 1, Creditor = 50 },
                    new AdjustmentItem { Id = 6, AdjustmentId = 1, PeriodId = PeriodId, TreeId = TreeId, NodeId = NodeId, Code = 2, Priority = 2, Creditor = 100 },
                    new AdjustmentItem { Id = 7, AdjustmentId = 1, PeriodId = PeriodId, TreeId = TreeId, NodeId = NodeId, Code = 3, Priority = 3, Creditor = 200 })
                    .OnProcedure(SqlStoreProcedures.SpGetNodePath, i => ((SpGetPathNodesInput)i).NodeIdList.Select(n => new NodePathViewModel { Id = n.Id, Code = n.Id.ToString(), Name = "Node", Path = "Node" }));
                site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary },
                    new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId }, PermissionType.AdjustmentDocumentItemFilterBy);

                // Filters document 1 by node 20, sorted by priority, with one row per page, first
                // page.
                var body = JobSite.Json(site.GetFrom($"api/adjustmentdocumentitem/filterby?AdjustmentId=1&NodeId={NodeId}&ShowAll=false&sortProperty=Priority&pageNumber=1&pageSize=1"));

                // The first page shows the node's first item; the count and totals are those of all the node's items.
                Assert.Equal(new[] { 6 }, body["list"].Select(i => (int)i["id"]));
                // The total counts items 6 and 7 only, and their credits give 100 + 200 = 300;
                // item 5 on node 21 is left out of both.
                Assert.Equal(new object[] { 2, "300" }, new object[] { (int)body["total"], (string)body["totalCreditor"] });
            }
        }

        [Fact]
        public void GroupFormulaItemTakesOneCompanysFreeTreeValue()
        {
            using (var site = Open())
            {
                // Free-tree node 7001 holds 9,000 in the group's period and 3,000 in company 41's period 17; the formula names company 41.
                var nodes = new[] { new NodeViewModel { Id = 21, Code = "102", Name = "Payables", AccountType = AccountType.Creditor },
                    new NodeViewModel { Id = 70, Code = "7001", DisplayCode = "7001", Name = "Staff", TreeType = TreeType.FreeTree } };
                // Company 41 is consolidated into period 7 through its own period 17. The
                // SpGetNodeValues handler returns NodeValue rows whose period and node are both in
                // the requested lists, so both periods' values of node 70 come back.
                site.Db.Seed(new ConsolidatedPeriod { GroupPeriodId = PeriodId, CompanyId = 41, CompanyPeriodId = 17 })
                    .Seed(new NodeValue { Id = 1, NodeId = 70, PeriodId = PeriodId, Value = "9000" }, new NodeValue { Id = 2, NodeId = 70, PeriodId = 17, Value = "3000" })
                    .OnProcedure(SqlStoreProcedures.SpGetNodes, i => nodes.Where(n => ((SpGetNodesInput)i).SingleNode == n.Id || ((SpGetNodesInput)i).NodeIdList.Any(x => x.Id == n.Id) || ((SpGetNodesInput)i).NodeCodeList.Any(c => c.Text == n.Code)))
                    .OnProcedure(SqlStoreProcedures.SpGetNodeValues, i => site.Db.Set<NodeValue>().ToList()
                        .Where(v => ((SpGetNodeValuesInput)i).PeriodIdList.Any(p => p.Id == v.PeriodId) && ((SpGetNodeValuesInput)i).NodeIdList.Any(n => n.Id == v.NodeId)))
                    .OnProcedure(SqlStoreProcedures.SpGetNodePath, _ => nodes.Select(n => new NodePathViewModel { Id = n.Id, Code = n.Code, Name = n.Name, Path = n.Name }));
                // Signs in as company 3 of type Group, the same id that is posted as the item's
                // CompanyId.
                site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 3, CompanyType = CompanyType.Group },
                    new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId, StartDate = Start, TimeEnd = End }, PermissionType.AdjustmentDocumentItemPost);

                // The formula token names node 7001, company 41 and the final value, and the item
                // is a credit on node 21.
                var response = site.Post("api/adjustmentdocumentitem/post", new { AdjustmentId = 1, TreeId, NodeId = 21, CompanyId = 3, AdjustmentItemType = AdjustmentItemType.Formula, AccountType = AccountType.Creditor, BaseFormula = "[node:7001-41-FinalValue]" });

                Assert.True(response.IsSuccessStatusCode && !JobSite.Json(response)["errors"].Any(), JobSite.Json(response).ToString());
                // 3000 is company 41's value from period 17, not the 9000 held in the group's
                // period.
                Assert.Equal(3000m, site.Db.Set<AdjustmentItem>().Local.Single().Creditor);
            }
        }
    }
}
