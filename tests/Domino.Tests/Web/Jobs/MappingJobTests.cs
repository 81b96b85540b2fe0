/*
 * Exercises trial balance mapping through the Web API with JobSite. Account codes are mapped onto
 * a tree node either directly or by rules that are first previewed and then applied. Open seeds
 * one tree and one sheet holding rows 1001 and 1002, and stubs the tree check and node lookup
 * procedures. OpenRules builds on it with row 2001, a complete tree stub and a new sign-in that
 * replaces the first token. Assertions read the in-memory database's Local sets, its commit
 * counter and its recorded procedure calls, so each test checks both the HTTP reply and what was
 * written.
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
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J12: mapping a trial balance's account codes onto a tree node (api/mapping/post -> SetBalanceSheetMapping, template, BulkCommit),
    /// and mapping rules (api/mappingrule/post, api/mappingruledata/filterby, api/mappingrule/postapplyrules).</summary>
    [Collection("TestSite")]
    public class MappingJobTests
    {
        /// <summary>
        /// NodeId is the target of direct mappings; TreeId, SheetId and PeriodId tie the seeded
        /// tree, sheet and signed-in period together.
        /// </summary>
        private const int PeriodId = 7, TreeId = 2, SheetId = 3, NodeId = 20;

        private static JobSite Open()
        {
            var site = new JobSite();
            site.Db.Seed(new Tree { Id = TreeId, PeriodId = PeriodId, Name = "Reporting", CurrencyType = CurrencyType.ReportingCurrency })
                .Seed(new BalanceSheet { Id = SheetId, PeriodId = PeriodId, Name = "TB-1402", CurrencyType = CurrencyType.ReportingCurrency })
                .Seed(new BalanceData { Id = 11, BalanceSheetId = SheetId, Code = "1001", Title = "Cash", Debtor = 100 },
                      new BalanceData { Id = 12, BalanceSheetId = SheetId, Code = "1002", Title = "Bank", Creditor = 50 });
            // Both stubs ignore their input. SpChecksOnTree returns 0, and SpGetNodes returns one
            // Debtor node with id NodeId, which the warning test compares against the row
            // balances.
            site.Db.OnProcedure(SqlStoreProcedures.SpChecksOnTree, _ => new[] { 0 })
                .OnProcedure(SqlStoreProcedures.SpGetNodes, _ => new[] { new NodeViewModel { Id = NodeId, Name = "Cash and bank", AccountType = AccountType.Debtor } });
            // This token carries only BalanceSheetMapping; OpenRules signs in again to get the
            // rule permissions.
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId }, PermissionType.BalanceSheetMapping);
            return site;
        }

        /// <summary>
        /// Builds the api/mapping/post body. It has no PeriodId, so the period stored on a mapping
        /// does not come from this body.
        /// </summary>
        private static object Map(params string[] codes) => new { TreeId, BalanceSheetId = SheetId, NodeId, Codes = codes };

        [Fact]
        public void CodesOfTheTrialBalanceAreMappedOntoTheNode()
        {
            using (var site = Open())
            {
                // The commit count is taken before the post, so the final assertion can show that
                // the mapping was committed and not only added locally.
                var commits = site.Db.Commits;
                var response = site.Post("api/mapping/post", Map("1001", "1002"));
                var body = JobSite.Json(response);
                Assert.True(response.IsSuccessStatusCode, body.ToString());
                Assert.Empty(body["errors"]);
                // The node is an asset and 1002 has a credit remainder: a warning names the node (read by the node's id).
                var warning = body["warnings"].Single();
                Assert.Equal(ErrorCodes.AccountTypesOfNodeAndDataAreDifferent, (string)warning["code"]);
                // The last SpGetNodes call must have asked for NodeId as SingleNode, which shows
                // the node in the warning was looked up by its id.
                Assert.Equal(NodeId, ((SpGetNodesInput)site.Db.CallsOf(SqlStoreProcedures.SpGetNodes).Last().Item2).SingleNode);

                // Exactly one Mapping must exist; it carries the node, tree and sheet from the
                // body and period 7, which the body does not send.
                var mapping = site.Db.Set<Mapping>().Local.Single();
                Assert.Equal(new[] { NodeId, TreeId, SheetId, PeriodId }, new[] { mapping.NodeId, mapping.TreeId, mapping.BalanceSheetId, mapping.PeriodId });
                Assert.Equal(new[] { "1001", "1002" }, site.Db.Set<MappingCode>().Local.Where(c => c.MappingId == mapping.Id).Select(c => c.BalanceDataCode).OrderBy(c => c));
                // A MappingTemplate for the same node is stored as well, holding the same two
                // codes, whose order is ignored.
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
                // Row 1001 of the sheet is already mapped onto another node, 21, so mapping it
                // again onto NodeId must be refused.
                site.Db.Seed(new Mapping { Id = 5, PeriodId = PeriodId, TreeId = TreeId, NodeId = 21, BalanceSheetId = SheetId,
                    MappingCodes = new List<MappingCode> { new MappingCode { Id = 1, MappingId = 5, BalanceDataId = 11, BalanceDataCode = "1001" } } });

                var commits = site.Db.Commits;
                var body = JobSite.Json(site.Post("api/mapping/post", Map("1001")));

                Assert.Equal(ErrorCodes.BalanceDataCodesHaveBeenMapped, (string)body["errors"].Single()["code"]);
                // There is still one Mapping and the commit count is unchanged, so the refusal
                // wrote nothing.
                Assert.Single(site.Db.Set<Mapping>().Local);
                Assert.Equal(commits, site.Db.Commits);
            }
        }
            // A rule item as RuleTranslator cuts it: aggregation name after '=', then ']' operator '?' "value" ']' and '#'; this one: code ~= ^100.
        private const string CodeRule = "[ExactAndCode(=c1\"]~=?\"^100\"]#c1)";
        /// <summary>
        /// These are node ids, not node codes, and the rule tests assert the resulting mappings by
        /// them: 30 is Cash, 40 is Payables and 50 is Current liabilities.
        /// </summary>
        private const int AccountNodeId = 30, PayablesNodeId = 40, CurrentLiabilitiesNodeId = 50;

        /// <summary>
        /// Reuses Open's seed and stubs, and adds the credit row 2001 that the second rule maps. It
        /// also replaces the SpGetNodes stub so that it returns the Cash account node 30.
        /// </summary>
        private static JobSite OpenRules()
        {
            var site = Open();
            site.Db.Seed(new BalanceData { Id = 13, BalanceSheetId = SheetId, Code = "2001", Title = "Payables", Creditor = 70 });
            // The tree: account node 100 holding the leaves 1001 and 1002, account node 200 with no leaves, and account node 210 holding the code 21.
            site.Db.OnProcedure(SqlStoreProcedures.SpGetCompleteTree, _ => new[]
                {
                    new NodeViewModel { Id = AccountNodeId, Code = "100", Name = "Cash", NodeType = NodeType.Account },
                    new NodeViewModel { Id = 31, Code = "1001", ParentId = AccountNodeId, NodeType = NodeType.Leaf },
                    new NodeViewModel { Id = 32, Code = "1002", ParentId = AccountNodeId, NodeType = NodeType.Leaf },
                    new NodeViewModel { Id = PayablesNodeId, Code = "200", Name = "Payables", NodeType = NodeType.Account },
                    new NodeViewModel { Id = CurrentLiabilitiesNodeId, Code = "210", Name = "Current liabilities", NodeType = NodeType.Account },
                    new NodeViewModel { Id = 51, Code = "21", ParentId = CurrentLiabilitiesNodeId, NodeType = NodeType.Leaf }
                })
                .OnProcedure(SqlStoreProcedures.SpGetNodes, _ => new[] { new NodeViewModel { Id = AccountNodeId, Code = "100", Name = "Cash", NodeType = NodeType.Account } });
            // Signing in again replaces the header token, so later requests carry MappingRulePost
            // and MappingRuleApply but no longer BalanceSheetMapping.
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId }, PermissionType.MappingRulePost, PermissionType.MappingRuleApply);
            return site;
        }

        [Fact]
        public void ARuleIsCreatedPreviewedAndAppliedOntoTheTree()
        {
            using (var site = OpenRules())
            {
                // The first rule targets node 30 with priority 1 and matches codes starting with
                // 100.
                var created = site.Post("api/mappingrule/post", new { TreeId, NodeId = AccountNodeId, Priority = 1, Rule = CodeRule });
                var body = JobSite.Json(created);
                Assert.True(created.IsSuccessStatusCode, body.ToString());
                Assert.Empty(body["errors"]);
                var rule = site.Db.Set<MappingRule>().Local.Single();
                // The tree and node come from the body and the period from the token; the stored
                // rule Code is asserted as 1001.
                Assert.Equal(new[] { TreeId, PeriodId, AccountNodeId, 1001 }, new[] { rule.TreeId, rule.PeriodId, rule.NodeId, rule.Code });

                // The preview lists the sheet's rows whose code the rule matches (1001, 1002; not 2001).
                var preview = JobSite.Json(site.GetFrom($"api/mappingruledata/filterby?TreeId={TreeId}&BalanceSheetId={SheetId}&PageNumber=1&PageSize=10&Rule={WebUtility.UrlEncode(CodeRule)}"));
                // The order is asserted too: 1001 before 1002, and the total is 2, because 2001
                // does not start with 100.
                Assert.Equal(new[] { "1001", "1002" }, preview["list"].Select(r => (string)r["code"]));
                Assert.Equal(2, (int)preview["total"]);

                // Length NOT_EQUAL 4 previews the codes of another length.
                site.Db.Seed(new BalanceData { Id = 14, BalanceSheetId = SheetId, Code = "2101", Creditor = 35500 }, new BalanceData { Id = 15, BalanceSheetId = SheetId, Code = "2102", Creditor = 4000 },
                    new BalanceData { Id = 16, BalanceSheetId = SheetId, Code = "41", Creditor = 80000 });
                // The rule is URL-encoded because it holds quotes, brackets, '?' and '#', which
                // would break the query string. Of 1001, 1002, 2001, 2101, 2102 and 41, only 41 is
                // not four characters long.
                preview = JobSite.Json(site.GetFrom($"api/mappingruledata/filterby?TreeId={TreeId}&BalanceSheetId={SheetId}&PageNumber=1&PageSize=10&Rule={WebUtility.UrlEncode("[ExactAndCode(=c1\"]NOT_EQUAL?\"4\"]#c1)")}"));
                Assert.Equal("41", (string)preview["list"].Single()["code"]);

                // A second rule onto node 200, which holds no leaf for its code 2001, maps the code onto that node.
                Assert.Empty(JobSite.Json(site.Post("api/mappingrule/post", new { TreeId, NodeId = PayablesNodeId, Priority = 2, Rule = CodeRule.Replace("^100", "^200") }))["errors"]);
                // A third rule places automatically: 2101 and 2102 by their code part 21, onto the node holding 21.
                Assert.Empty(JobSite.Json(site.Post("api/mappingrule/post", new { TreeId, Priority = 3, Rule = CodeRule.Replace("^100", "^21"), AutoPlacement = true, SubStart = 1, SubLength = 2 }))["errors"]);
                // All three stored rules are applied to sheet 3 in one call, selected by their
                // ids.
                var applied = site.Post("api/mappingrule/postapplyrules", new { TreeId, BalanceSheetId = SheetId, IdList = site.Db.Set<MappingRule>().Local.Select(r => r.Id) });
                body = JobSite.Json(applied);
                Assert.True(applied.IsSuccessStatusCode, body.ToString());
                Assert.Empty(body["errors"]);
                // The refreshed node comes back mapped ("im": MappingTreeViewModel.IsMapped).
                Assert.True((bool)body["models"].Single(n => (int)n["id"] == AccountNodeId)["im"]);
                // Node 30 must get 1001 and 1002; these are the codes the first rule matched, not
                // the seeded leaves.
                var mapping = site.Db.Set<Mapping>().Local.Single(m => m.NodeId == AccountNodeId);
                Assert.Equal(new[] { TreeId, SheetId, PeriodId }, new[] { mapping.TreeId, mapping.BalanceSheetId, mapping.PeriodId });
                Assert.Equal(new[] { "1001", "1002" }, mapping.MappingCodes.Select(c => c.BalanceDataCode).OrderBy(c => c));
                // Exactly three nodes are mapped: 30 by the first rule, 40 by the second and 50 by
                // auto-placement, with no mapping left on other nodes.
                Assert.Equal(new[] { AccountNodeId, PayablesNodeId, CurrentLiabilitiesNodeId }, site.Db.Set<Mapping>().Local.Select(m => m.NodeId).OrderBy(id => id));
                Assert.Equal("2001", site.Db.Set<Mapping>().Local.Single(m => m.NodeId == PayablesNodeId).MappingCodes.Single().BalanceDataCode);
                Assert.Equal(new[] { "2101", "2102" }, site.Db.Set<Mapping>().Local.Single(m => m.NodeId == CurrentLiabilitiesNodeId).MappingCodes.Select(c => c.BalanceDataCode).OrderBy(c => c));
                // The history records which rows a rule mapped onto which node; for the first rule
                // on node 30, these are the rows with ids 11 and 12.
                Assert.Equal(new[] { 11, 12 }, site.Db.Set<MappingHistory>().Local.Where(h => h.MappingRuleId == rule.Id && h.NodeId == AccountNodeId).Select(h => h.BalanceDataId).OrderBy(id => id));
                // The rule keeps a last apply state for each sheet, and for sheet 3 it must be
                // Successful.
                Assert.Equal(ApplyState.Successful, rule.LastApplyStates.Single(s => s.BalanceSheetId == SheetId).ApplyState);
            }
        }

        [Fact]
        public void ASubstituteNodeIsStoredAndShownWithItsSubstitute()
        {
            using (var site = OpenRules())
            {
                // Two leaves of the tree with opposite account types. The SpGetNodes stub returns
                // those whose id is in NodeIdList or equals SingleNode, so lookups of either form
                // find them.
                var leaves = new[] { new NodeViewModel { Id = 31, Code = "1001", RootId = TreeId, AccountType = AccountType.Debtor }, new NodeViewModel { Id = 32, Code = "1002", RootId = TreeId, AccountType = AccountType.Creditor } };
                site.Db.OnProcedure(SqlStoreProcedures.SpGetNodes, input => leaves.Where(n => ((SpGetNodesInput)input).NodeIdList.Any(i => i.Id == n.Id) || ((SpGetNodesInput)input).SingleNode == n.Id));

                // The substitute endpoint needs MappingPostSubstituteNode, so the site signs in a
                // third time with only that permission.
                site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary },
                    new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId }, PermissionType.MappingPostSubstituteNode);
                var response = site.Post("api/substitutenode/post", new { NodeId = 31, SubstituteId = 32 });
                var body = JobSite.Json(response);

                Assert.True(response.IsSuccessStatusCode, body.ToString());
                var template = site.Db.Set<MappingTemplate>().Local.Single();
                // The body sends only the two node ids, yet the template also carries tree 2, the
                // leaves' RootId, and the token's period 7.
                Assert.Equal(new[] { 31, 32, TreeId, PeriodId }, new[] { template.NodeId, template.SubstituteNodeId, template.TreeId, template.PeriodId });
                // The stored SubstituteNodeId comes back as the model's SubstituteId.
                Assert.Equal(32, (int)body["models"].Single()["substituteId"]);
            }
        }

        [Fact]
        public void ARuleOutsideTheRuleGrammarIsRefused()
        {
            using (var site = OpenRules())
            {
                // Plain text outside the bracketed rule form is refused with RuleIsNotAcceptable,
                // and no rule is stored.
                var body = JobSite.Json(site.Post("api/mappingrule/post", new { TreeId, NodeId = AccountNodeId, Priority = 1, Rule = "code starts with 100" }));

                Assert.Equal(ErrorCodes.RuleIsNotAcceptable, (string)body["errors"].Single()["code"]);
                Assert.Empty(site.Db.Set<MappingRule>().Local);
            }
        }
    }
}
