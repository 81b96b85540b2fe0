/*
 * Tests tree and node endpoints against a JobSite whose Db holds seeded entities and stored
 * procedures stubbed with OnProcedure. After each request, CallsOf lets the test inspect the
 * inputs those procedures received. Open seeds the period and signs in a subsidiary user with the
 * tree and node permissions. It returns the site, which the caller disposes. Several tests send a
 * series of requests to one site, so rows written by an earlier request are still there for the
 * next one. Each stub is registered before the request that needs it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J10: trees (SQL table Trees, codes from SP_GenerateNewIdCode) and their nodes (Sp_GetCompleteTree, removed through Sp_NodeCrud and re-cached).</summary>
    [Collection("TestSite")]
    public class TreesJobTests
    {
        /// <summary>
        /// The same company and period ids are used for sign-in and for seeded rows, and created
        /// trees are checked to carry them as CreatedByCategoryId and PeriodId.
        /// </summary>
        private const int CompanyId = 3, PeriodId = 7;

        /// <summary>
        /// The caller owns the returned site and must dispose it.
        /// </summary>
        private static JobSite Open()
        {
            var site = new JobSite();
            site.Db.Seed(new Period { Id = PeriodId, ReferencePeriod = PeriodId });
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = CompanyId, CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId },
                PermissionType.TreeFilterBy, PermissionType.TreePost, PermissionType.TreeDelete, PermissionType.NodeDelete, PermissionType.NodePut, PermissionType.AddNode, PermissionType.SetValue);
            return site;
        }

        [Fact]
        public void TreeIsCreatedShowsItsNodesAndIsDeleted()
        {
            using (var site = Open())
            {
                // Both procedures answer with id 900 and code "10001", which the created tree must
                // take as its Id and Code.
                site.Db.OnProcedure(SqlStoreProcedures.SpGenerateNewIdCode, _ => new[] { new SelectItem { Value = 900, Text = "10001" } })
                    .OnProcedure(SqlStoreProcedures.SpChecksOnTree, _ => new[] { new SelectItem { Value = 900, Text = "10001" } });

                var created = site.Post("api/tree/post", new TreeAddModel { Name = "Balance", Pattern = 5, TreeType = TreeType.NumeralTree });
                Assert.True(created.StatusCode == HttpStatusCode.OK, created.Content.ReadAsStringAsync().Result);
                Assert.Empty(JobSite.Json(created)["errors"]);
                var tree = site.Db.Set<Tree>().Single();
                // Boxed values are compared as arrays to check five fields in one assertion.
                // PeriodId and CreatedByCategoryId come from the signed-in token, since the posted
                // model has neither.
                Assert.Equal(new object[] { 900, "Balance", "10001", PeriodId, CompanyId }, new object[] { tree.Id, tree.Name, tree.Code, tree.PeriodId, tree.CreatedByCategoryId });

                // The stub answers only for tree 900, with the root and its child Cash. The
                // endpoint must return just the child under "models", with the name serialized as
                // "na".
                site.Db.OnProcedure(SqlStoreProcedures.SpGetCompleteTree, i => ((SpGetCompleteTreeInput)i).TreeId != 900 ? new NodeViewModel[0] : new[]
                {
                    new NodeViewModel { Id = 900, Name = "Balance", Code = "10001", NodeType = NodeType.Group },
                    new NodeViewModel { Id = 901, ParentId = 900, RootId = 900, Name = "Cash", Code = "1000101", NodeType = NodeType.Account }
                });
                var nodes = site.GetFrom("api/tree/getnode?treeId=900");
                Assert.True(nodes.StatusCode == HttpStatusCode.OK, nodes.Content.ReadAsStringAsync().Result);
                Assert.Equal("Cash", (string)JobSite.Json(nodes)["models"].Single()["na"]);

                site.Db.OnProcedure(SqlStoreProcedures.SpGetNodes, _ => new[] { new NodeViewModel { Id = 901, ParentId = 900, RootId = 900, Name = "Cash" } });
                // Removing node 901 must pass exactly that id to Sp_NodeCrud and call
                // SpGetNodesToCache exactly once.
                var removed = site.Post("api/tree/deletenode", new NodeDeleteModel { TreeId = 900, IdList = new List<int> { 901 } });
                Assert.True(removed.StatusCode == HttpStatusCode.OK, removed.Content.ReadAsStringAsync().Result);
                Assert.Empty(JobSite.Json(removed)["errors"]);
                // Each recorded call is a pair whose Item2 is the input object the procedure
                // received.
                var crud = (SpNodeCrudInput)site.Db.CallsOf(SqlStoreProcedures.SpNodeCrud).Single().Item2;
                Assert.Equal(new[] { 901 }, crud.NodeIdList.Select(n => n.Id));
                Assert.Single(site.Db.CallsOf(SqlStoreProcedures.SpGetNodesToCache));

                // Deleting tree 900 by id must leave the Trees set empty.
                var deleted = site.Post("api/tree/delete", new IdNameHolderModel<int> { Id = 900 });
                Assert.True(deleted.StatusCode == HttpStatusCode.OK, deleted.Content.ReadAsStringAsync().Result);
                Assert.Empty(JobSite.Json(deleted)["errors"]);
                Assert.Empty(site.Db.Set<Tree>());
            }
        }

        [Fact]
        public void ANodeIsAddedUnderAnExistingNode()
        {
            using (var site = Open())
            {
                site.Db.Seed(new Tree { Id = 900, Name = "Balance", Code = "10001", Pattern = 5, PeriodId = PeriodId, CreatedByCategoryId = CompanyId, TreeType = TreeType.NumeralTree });
                var cash = new NodeViewModel { Id = 901, ParentId = 900, RootId = 900, Name = "Cash", Code = "1000101", Depth = 1, NodeType = NodeType.Group };
                // Cash is returned only when 901 is among the requested ids, and a null NodeIdList
                // counts as empty. The SpNodeCrud stub echoes back the ids of the nodes it is
                // given.
                site.Db.OnProcedure(SqlStoreProcedures.SpGetNodes, i => (((SpGetNodesInput)i).NodeIdList ?? new List<DbIdListModel>()).Where(n => n.Id == 901).Select(_ => cash))
                    .OnProcedure(SqlStoreProcedures.SpGenerateNewIdCode, _ => new[] { new SelectItem { Value = 902, Text = "1000102" } })
                    .OnProcedure(SqlStoreProcedures.SpNodeCrud, i => ((SpNodeCrudInput)i).Nodes.Select(n => n.Id));

                // a new node has a client id ("u..."), and its parent's id as its client parent id
                var put = site.Post("api/tree/putnode", new NodeEditModel { TreeId = 900, List = new List<NodeUpdateModel> { new NodeUpdateModel { ClientId = "u1", ClientParentId = "901", Name = "Bank", NodeTemplate = NodeTemplate.Monetary } } });
                Assert.True(put.StatusCode == HttpStatusCode.OK, put.Content.ReadAsStringAsync().Result);
                var added = ((SpNodeCrudInput)site.Db.CallsOf(SqlStoreProcedures.SpNodeCrud).First().Item2).Nodes.Single();
                // The new node takes id 902 and code "1000102" from the generator and parent 901
                // from ClientParentId. Its depth is 2, one below Cash's depth 1.
                Assert.Equal((902, "1000102", 901, 2, "Bank"), (added.Id, added.Code, added.ParentId, added.Depth, added.Name));

                // a value tree, and a formula tree (as FillRootData makes a PureFormula one) whose nodes 7101 and 7102 hold 1000 and 250
                site.Db.Seed(new Tree { Id = 7200, Name = "Values", Code = "72", Pattern = 2, PeriodId = PeriodId, CreatedByCategoryId = CompanyId, TreeType = TreeType.NumeralTree, AssignmentType = AssignmentType.Value });
                var formulaTree = new Tree { Name = "Formulas", Pattern = 2, PeriodId = PeriodId, CreatedByCategoryId = CompanyId, TreeType = TreeType.PureFormula };
                // The formula tree gets id 7100, the TreeId that the two NodeValue rows refer to.
                formulaTree.FillRootData(7100, "71");
                site.Db.Seed(formulaTree).Seed(new NodeValue { Id = 1, TreeId = 7100, NodeId = 7101, PeriodId = PeriodId, Value = "1000" }, new NodeValue { Id = 2, TreeId = 7100, NodeId = 7102, PeriodId = PeriodId, Value = "250" });
                // Integer division derives each parent and root: 7201/100*100 = 7200, 7101/100*100
                // = 7100. Each node therefore hangs directly under its own tree's root, and only
                // 7201 is a value node.
                var treeNodes = new[] { 7201, 7101, 7102, 7103 }.Select(id => new NodeViewModel { Id = id, ParentId = id / 100 * 100, RootId = id / 100 * 100, Name = "N" + id, DisplayName = "N" + id, Code = id.ToString(), DisplayCode = id.ToString(), Depth = 1, NodeType = NodeType.Account,
                    AssignmentType = id == 7201 ? AssignmentType.Value : AssignmentType.Formula }).ToList();
                // Nodes are found by requested id or by requested code, and missing lists are
                // treated as empty. The values stub reads the NodeValue rows present when it is
                // called and keeps those whose node is among the requested formula node ids.
                site.Db.OnProcedure(SqlStoreProcedures.SpGetNodes, i => treeNodes.Where(n => (((SpGetNodesInput)i).NodeIdList ?? new List<DbIdListModel>()).Any(d => d.Id == n.Id) || (((SpGetNodesInput)i).NodeCodeList ?? new List<DbTextListModel>()).Any(d => d.Text == n.Code)))
                    .OnProcedure(SqlStoreProcedures.SpGetNodeValuesForFormula, i => site.Db.Set<NodeValue>().ToList().Where(v => ((SpGetNodeValuesForFormulaInput)i).FormulaNodeIdList.Any(d => d.Id == v.NodeId))
                        .Select(v => new NodeValueForFormulaModel { NodeId = v.NodeId, PeriodId = v.PeriodId, Value = v.Value }));

                // a node's value sent with it on the value tree is set through SP_UpdateNodeValues, then its ancestors recalculated
                var valuePut = site.Post("api/tree/putnode", new { treeId = 7200, list = new[] { new { id = "7201", pi = "7200", na = "N7201", co = "7201", v = "1500" } } });
                Assert.True(valuePut.StatusCode == HttpStatusCode.OK, valuePut.Content.ReadAsStringAsync().Result);
                // Each entry packs the node id in Value and the new value in Text, so "7201=1500"
                // means node 7201 gets 1500.
                var values = (SpUpdateNodeValuesInput)site.Db.CallsOf(SqlStoreProcedures.SpUpdateNodeValues).Single().Item2;
                Assert.Equal(new[] { "7201=1500" }, values.NodeValues.Select(v => $"{v.Value}={v.Text}"));
                Assert.Contains(site.Db.CallsOf(SqlStoreProcedures.SpCalculateNodesAncestors), c => ((SpCalculateNodesAncestorsInput)c.Item2).NodeIdList.Any(d => d.Id == 7201));

                // a formula sent on the formula tree is computed from its nodes' values and stored with its value as a NodeValue row
                var formulaPut = site.Post("api/tree/putnode", new { treeId = 7100, list = new[] { new { id = "7103", pi = "7100", na = "N7103", co = "7103", f = "[node:7101]-[node:7102]" } } });
                Assert.True(formulaPut.StatusCode == HttpStatusCode.OK, formulaPut.Content.ReadAsStringAsync().Result);
                // 750 is 1000 at node 7101 minus 250 at node 7102. The stored row must carry tree
                // 7100, the signed-in period, the result and the formula text.
                var stored = site.Db.Set<NodeValue>().Single(v => v.NodeId == 7103);
                Assert.Equal((7100, PeriodId, "750", "[node:7101]-[node:7102]"), (stored.TreeId, stored.PeriodId, stored.Value, stored.Formula));
            }
        }

        [Fact]
        public void TreeWithoutNameIsRefused()
        {
            using (var site = Open())
            {
                // An empty name still returns status 200, but the error list must hold
                // RequiredTreeName and no Tree row may be written.
                var created = site.Post("api/tree/post", new TreeAddModel { Name = "", Pattern = 5, TreeType = TreeType.NumeralTree });
                Assert.True(created.StatusCode == HttpStatusCode.OK, created.Content.ReadAsStringAsync().Result);
                Assert.Contains(ErrorCodes.RequiredTreeName, JobSite.Json(created)["errors"].Select(e => (string)e["code"]));
                Assert.Empty(site.Db.Set<Tree>());
            }
        }

        [Fact]
        public void ConsolidationSettingShowsItsCompaniesAndTakesANewOne()
        {
            // The setting is stored as TreeSettingType.Actual and read through ConsolidatedSetting: the root group's companies, 11 selected;
            // a company added to it gets its node under the root group's consolidation parent nodes.
            using (var site = new JobSite())
            {
                // Both companies are children of company 3. The stored setting "[11]" marks only
                // 11 as selected.
                var companies = new[] { new CompanyViewModel { Id = 11, ParentId = CompanyId, Name = "A" }, new CompanyViewModel { Id = 12, ParentId = CompanyId, Name = "B" } };
                // The signed-in company is seeded as the root company, with a Company row for the
                // active period.
                site.Db.Seed(new Period { Id = PeriodId, ReferencePeriod = PeriodId }).Seed(new CompanyBasic { Id = CompanyId, IsRoot = true }).Seed(new Company { Id = CompanyId, PeriodId = PeriodId })
                    .Seed(new TreeSetting { Id = 1, PeriodId = PeriodId, TreeSettingType = TreeSettingType.Actual, Setting = "[11]" });
                // SpGetNodes returns consolidation parent node 940 only for
                // QueryType.SelectConsolidationBranches, and nothing otherwise. The generator
                // gives the added node 950 and code "100101".
                site.Db.OnProcedure(SqlStoreProcedures.SpGetHierarchy, _ => companies)
                    .OnProcedure(SqlStoreProcedures.SpGetListOfEntities, i => companies.Where(c => ((SpGetListOfEntitiesInput)i).IdList.Any(d => d.Id == c.Id)))
                    .OnProcedure(SqlStoreProcedures.SpGetNodes, i => ((SpGetNodesInput)i).QueryType == QueryType.SelectConsolidationBranches
                        ? new[] { new NodeViewModel { Id = 940, RootId = 900, Pattern = 2, NodeType = NodeType.ConsolidateParentNode, CreatedByCategoryId = CompanyId } } : new NodeViewModel[0])
                    .OnProcedure(SqlStoreProcedures.SpGenerateNewIdCode, _ => new[] { new SelectItem { Value = 950, Text = "100101" } });
                // Sign-in comes after seeding, as a root group holding only TreePutTreeSetting,
                // and the test expects both the read and the update to succeed with it.
                site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = CompanyId, CompanyType = CompanyType.Group, IsRoot = true },
                    new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId }, PermissionType.TreePutTreeSetting);

                var shown = site.GetFrom("api/tree/gettreesetting");
                Assert.True(shown.StatusCode == HttpStatusCode.OK, shown.Content.ReadAsStringAsync().Result);
                // Json.NET prints a boolean token as "True" or "False", which gives the
                // "id:selected" strings compared here.
                Assert.Equal(new[] { "11:True", "12:False" }, JobSite.Json(shown)["consolidatedNodes"].Select(n => $"{n["id"]}:{n["selected"]}"));

                var put = site.Post("api/tree/puttreesetting", new TreeSettingPutModel { ConsolidatedNodes = new List<int> { 11, 12 } });
                Assert.True(put.StatusCode == HttpStatusCode.OK, put.Content.ReadAsStringAsync().Result);
                Assert.Equal(new[] { "11:True", "12:True" }, JobSite.Json(put)["model"]["consolidatedNodes"].Select(n => $"{n["id"]}:{n["selected"]}"));
                // The setting is rewritten as "[11,12]" with a single Sp_NodeCrud call, matching
                // one node added, for company 12.
                Assert.Equal("[11,12]", site.Db.Set<TreeSetting>().Single().Setting);
                Assert.Single(site.Db.CallsOf(SqlStoreProcedures.SpNodeCrud));
            }
        }

        [Fact]
        public void ANewNodeIsAddedUnderANewNodeSentBeforeIt()
        {
            using (var site = Open())
            {
                site.Db.Seed(new Tree { Id = 900, Name = "Balance", Code = "10001", Pattern = 5, PeriodId = PeriodId, CreatedByCategoryId = CompanyId, TreeType = TreeType.NumeralTree });
                var cash = new NodeViewModel { Id = 901, ParentId = 900, RootId = 900, Name = "Cash", Code = "1000101", Depth = 1, NodeType = NodeType.Group };
                // The generator stub always answers 903 with code "1000103". SpGetNodes knows only
                // Cash, so the parent "u1" must be resolved from the same request.
                site.Db.OnProcedure(SqlStoreProcedures.SpGetNodes, i => (((SpGetNodesInput)i).NodeIdList ?? new List<DbIdListModel>()).Where(n => n.Id == 901).Select(_ => cash))
                    .OnProcedure(SqlStoreProcedures.SpGenerateNewIdCode, _ => new[] { new SelectItem { Value = 903, Text = "1000103" } })
                    .OnProcedure(SqlStoreProcedures.SpNodeCrud, i => ((SpNodeCrudInput)i).Nodes.Select(n => n.Id));

                // "u2" comes after its new parent "u1" and names it by its client id
                var put = site.Post("api/tree/putnode", new { treeId = 900, list = new[] { new { id = "u1", pi = "901", na = "Bank", nte = NodeTemplate.Monetary }, new { id = "u2", pi = "u1", na = "Deposits", nte = NodeTemplate.Monetary } } });
                // The payload uses the serialized short names, and "u2" refers to its new parent
                // by client id "u1".
                Assert.True(put.StatusCode == HttpStatusCode.OK, put.Content.ReadAsStringAsync().Result);
                var added = ((SpNodeCrudInput)site.Db.CallsOf(SqlStoreProcedures.SpNodeCrud).First().Item2).Nodes;
                // "u1" must become 902 under Cash at depth 2, and "u2" must become 903 under 902
                // at depth 3.
                Assert.Equal(new[] { "902:901:2", "903:902:3" }, added.Select(n => $"{n.Id}:{n.ParentId}:{n.Depth}"));
            }
        }
    }
}
