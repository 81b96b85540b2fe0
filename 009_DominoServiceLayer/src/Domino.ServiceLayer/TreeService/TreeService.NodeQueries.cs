/*
 * Answers node queries for the tree service and moves nodes to match a reference layout. Most
 * public methods fill a stored-procedure input with a query type, a period and an id or code list.
 * They then pass it to unitOfWork.CallProcedure and return the mapped rows or ids. SyncTreeNodes
 * compares current nodes with reference nodes by id: it first flags leaf parents and then
 * re-parents each node whose parent differs, both in memory and in the database. The search
 * methods run SearchTree and then shape the flat result with extension methods for formulas,
 * display values, paths and children.
 */
using Domino.DataLayer.Constants;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Returns the ids of moved nodes and a change log mapped from the sync model. It runs two
        /// passes over the same branch ids: the first finds leaf parents, the second performs the
        /// moves.
        /// </summary>
        private Tuple<List<int>, TreeChangeLogModel> SyncTreeNodes(TreeSyncModel syncModel, List<int> branches)
        {
            TreeChangeLogModel changeLog = mapper.Map<TreeChangeLogModel>(syncModel);
            NodePasteModel pasteModel = mapper.Map<NodePasteModel>(syncModel);
            List<int> movedNodes = new List<int>();
            List<NodeViewModel> referenceBranches = syncModel.ReferenceNodes.Where(_ => branches.Any(__ => __ == _.Id)).ToList();
            // Parents from both the reference and the current layout are loaded in one call; a
            // null ParentId becomes 0 through GetValueOrDefault.
            List<int> parentIdList = referenceBranches.Select(_ => _.ParentId.GetValueOrDefault()).ToList();
            parentIdList.AddRange(syncModel.CurrentNodes.Where(_ => branches.Any(__ => __ == _.Id)).Select(_ => _.ParentId.GetValueOrDefault()));
            List<NodeViewModel> parents = GetNodesByIdList(parentIdList.Distinct().ToList(), syncModel.PeriodId, false, false);

            List<int> leafParents = new List<int>();
            foreach (int branch in branches)
            {
                NodeViewModel referenceNode = syncModel.ReferenceNodes.FirstOrDefault(_ => _.Id == branch);
                NodeViewModel currentNode = syncModel.CurrentNodes.FirstOrDefault(_ => _.Id == branch);
                // This pass does not require the parent to differ, so a node that stays under the
                // same leaf parent is still flagged. Nodes whose reference parent is the tree
                // itself are skipped, because the tree is not looked up in parents.
                if (referenceNode != null && currentNode != null && referenceNode.ParentId != syncModel.Id)
                {
                    NodeViewModel parent = parents.FirstOrDefault(_ => _.Id == referenceNode.ParentId);
                    if (parent.NodeType == NodeType.Leaf)
                        leafParents.Add(parent.Id);
                }
            }

            if (leafParents.Any())
            {
                // Each leaf parent id is paired with the Branch node type, cast to int, for
                // CheckDeletedNodes.
                List<ValueConnection> connections = leafParents.Select(_ => new ValueConnection
                {
                    FirstItem = _,
                    SecondItem = (int)NodeType.Branch
                }).ToList();
                CheckDeletedNodes(connections, syncModel.PeriodId);
                // The log type and changed objects are set only when at least one leaf parent was
                // found. Otherwise the change log keeps what the mapper produced.
                changeLog.TreeLogType = TreeLogType.DisconnectValues;
                changeLog.ChangedObjects.Add(leafParents);
            }

            foreach (int branch in branches)
            {
                NodeViewModel referenceNode = syncModel.ReferenceNodes.FirstOrDefault(_ => _.Id == branch);
                NodeViewModel currentNode = syncModel.CurrentNodes.FirstOrDefault(_ => _.Id == branch);
                // Only nodes present in both lists with differing parents move. Example: node 7
                // with current parent 3 and reference parent 5 gets oldParent 3 and newParent 5.
                // If node 5 has Depth 2, node 7 gets Depth 3.
                if (referenceNode != null && currentNode != null && referenceNode.ParentId != currentNode.ParentId)
                {
                    // A parent id equal to the sync model's id means the tree root itself, so that
                    // parent is mapped from syncModel.Tree rather than searched in parents.
                    NodeViewModel oldParent = currentNode.ParentId == syncModel.Id
                        ? mapper.Map<NodeViewModel>(syncModel.Tree)
                        : parents.FirstOrDefault(_ => _.Id == currentNode.ParentId);
                    NodeViewModel newParent = referenceNode.ParentId == syncModel.Id
                        ? mapper.Map<NodeViewModel>(syncModel.Tree)
                        : parents.FirstOrDefault(_ => _.Id == referenceNode.ParentId);
                    // The node is updated in memory before RefreshPasteAncestors receives it, so
                    // that call sees the new parent and depth.
                    currentNode.ParentId = referenceNode.ParentId;
                    currentNode.Depth = newParent.Depth + 1;
                    CutNodeInDatabase(currentNode.Id, syncModel.PeriodId, oldParent.Id, newParent.Id);
                    RefreshPasteAncestors(pasteModel, currentNode, newParent, oldParent);
                    movedNodes.Add(currentNode.Id);
                }
            }
            return new Tuple<List<int>, TreeChangeLogModel>(movedNodes, changeLog);
        }

        /// <summary>
        /// Copies the reference trees of one period for a company through a single stored
        /// procedure, with no result returned.
        /// </summary>
        public void CopyPeriodReferenceTrees(int periodId, int companyId, string userId)
        {
            unitOfWork.CallProcedure(SqlStoreProcedures.SpCopyReferencePeriodTrees,
                new SpPeriodIdCompanyIdUserIdInput
                {
                    PeriodId = periodId,
                    CompanyId = companyId,
                    UserId = userId
                });
        }

        /// <summary>
        /// Uses the same input shape as CopyInheritedTrees; only the stored procedure differs.
        /// </summary>
        public void CopyPrivateTrees(int sourcePeriodId, int destinationPeriodId, int companyId, string userId)
        {
            unitOfWork.CallProcedure(SqlStoreProcedures.SpCopyPeriodPrivateTrees,
                new SpPeriodCopyUserIdCompanyIdInput
                {
                    SourcePeriodId = sourcePeriodId,
                    DestinationPeriodId = destinationPeriodId,
                    UserId = userId,
                    CompanyId = companyId
                });
        }

        public void CopyInheritedTrees(int sourcePeriodId, int destinationPeriodId, int companyId, string userId)
        {
            unitOfWork.CallProcedure(SqlStoreProcedures.SpCopyPeriodInheritedTrees,
                new SpPeriodCopyUserIdCompanyIdInput
                {
                    SourcePeriodId = sourcePeriodId,
                    DestinationPeriodId = destinationPeriodId,
                    UserId = userId,
                    CompanyId = companyId
                });
        }

        /// <summary>
        /// Reads two result sets from one procedure call: a list of ints and a list of SelectItems,
        /// returned as a tuple in that order.
        /// </summary>
        public Tuple<List<int>, List<SelectItem>> GetCopyExclusions(int sourcePeriodId, int destinationPeriodId)
        {
            return unitOfWork.CallProcedure<int, SelectItem>(SqlStoreProcedures.SpCopyPeriodExcludedTreeAndNodes,
                new SpPeriodCopyInput
                {
                    SourcePeriodId = sourcePeriodId,
                    DestinationPeriodId = destinationPeriodId
                });
        }

        /// <summary>
        /// Sorts formulas that touch excluded nodes. A formula matches when its target is an
        /// excluded node's Value, or when any code it references equals an excluded node's Text.
        /// Example: with excluded {Text "A", Value 10}, a formula targeting 10 matches the first
        /// test, and a formula targeting 12 that uses "A" matches the second.
        /// </summary>
        public Tuple<List<int>, List<SelectItem>> GetFormulasWithExcludedNodes(List<NodeFormulaModel> formulaModels,
            List<SelectItem> excludedNodes, CompanyType companyType)
        {
            List<int> items = new List<int>();
            List<SelectItem> nodes = new List<SelectItem>();
            List<string> excludedCodes = excludedNodes.Select(_ => _.Text).ToList();
            foreach (var item in formulaModels)
            {
                // Calculated formulas are returned as formula text plus target node; any other
                // type contributes only its ItemId. The if/else-if makes each formula land in at
                // most one list, once.
                if (excludedNodes.Any(_ => _.Value == item.TargetNode))
                {
                    if (item.FormulaType == FormulaType.CalculatedFormula)
                        nodes.Add(new SelectItem { Text = item.Formula, Value = item.TargetNode });
                    else
                        items.Add(item.ItemId);
                    continue;
                }
                else if (item.ExtractFormulaCodes(companyType).Intersect(excludedCodes).Any())
                {
                    if (item.FormulaType == FormulaType.CalculatedFormula)
                        nodes.Add(new SelectItem { Text = item.Formula, Value = item.TargetNode });
                    else
                        items.Add(item.ItemId);
                }
            }
            return new Tuple<List<int>, List<SelectItem>>(items, nodes);
        }

        /// <summary>
        /// Builds a display-ready page for one tree from a filtered search. An empty search yields
        /// a page with its default Models and TreeValue.
        /// </summary>
        public NodePageModel NodeFilterBy(NodeFilterModel model)
        {
            List<NodeViewModel> nodes = new List<NodeViewModel>();
            NodePageModel result = new NodePageModel();

            // Pattern searches always match on code only. Ancestors and descendants are pulled in
            // only when a search key is given, so matched nodes keep their surrounding branch.
            var searchTreeModel = new SearchTreeViewModel
            {
                PeriodId = model.PeriodId,
                CompanyId = model.CompanyId,
                CompanyType = model.CompanyType,
                Id = model.TreeId,
                SearchKey = model.SimpleSearchKey,
                BranchSelectable = true,
                WithValue = true,
                ToDisplay = true,
                SearchOnlyCode = model.IsPatternSearch || model.FilterType == MappingTreeFilterType.Code,
                SearchOnlyName = model.FilterType == MappingTreeFilterType.Name,
                WithFullConsolidation = model.ShowConsolidation,
                WithAncestors = !string.IsNullOrEmpty(model.SimpleSearchKey),
                WithDescendents = !string.IsNullOrEmpty(model.SimpleSearchKey)
            };
            nodes = SearchTree(searchTreeModel);
            // Formula codes found in the results are resolved to their nodes for the period before
            // formulas and values are prepared for display.
            nodes = nodes.PrepareNodeFormulasToDisplay(GetNodesByCodeList(nodes.ExtractFormulaCodes(model.CompanyType), model.PeriodId), model.CompanyType).SetNodeValueToDisplay();

            if (!nodes.Any())
            {
                return result;
            }

            // The tree node itself must be among the results; its children become the page models
            // and its display value becomes the tree value.
            var root = nodes.FirstOrDefault(_ => _.Id == model.TreeId).GenerateBranch(nodes);
            var currentBranch = mapper.Map<NodeShowModel>(root);
            result.Models = currentBranch.Children;
            result.TreeValue = currentBranch.DisplayValue;

            return result;
        }
        /// <summary>
        /// The argument to BuildBranchPaths is the unfiltered SearchTree list, because the
        /// reassignment happens only after the whole chain runs. Orphan removal is told to keep
        /// more when branches are selectable or ancestors are requested.
        /// </summary>
        public List<NodeViewModel> GeTFlatTreeNodes(SearchTreeViewModel model)
        {
            List<NodeViewModel> nodes = SearchTree(model);
            nodes = nodes.RemoveOrphanNodes(model.BranchSelectable.GetValueOrDefault() || model.WithAncestors)
                .SetPathOfNodes(BuildBranchPaths(nodes, model.PeriodId, model.PathIncludeRoot, model.GeneratePath), model.GeneratePath).FillChildren(model.FillChildren);
            return nodes;
        }

        /// <summary>
        /// Loads a whole tree unfiltered, with full consolidation and selectable branches,
        /// optionally linking children.
        /// </summary>
        public List<NodeViewModel> GetFlatTreeNodes(int treeId, int periodId, int companyId, CompanyType companyType, bool fillChildren = false)
        {
            var model = new SearchTreeViewModel
            {
                Id = treeId,
                PeriodId = periodId,
                CompanyId = companyId,
                CompanyType = companyType,
                WithFullConsolidation = true,
                BranchSelectable = true
            };
            return SearchTree(model).FillChildren(fillChildren);
        }

        /// <summary>
        /// Returns the first row for the id in the period, or null when the procedure returns none.
        /// </summary>
        public NodeViewModel GetNode(int id, int periodId)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    PeriodId = periodId,
                    QueryType = QueryType.SingleNode,
                    SingleNode = id
                }).FirstOrDefault();
        }

        /// <summary>
        /// Wraps the single code in a one-item code list and returns the first match or null.
        /// </summary>
        public NodeViewModel GetNode(string code, int periodId)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    PeriodId = periodId,
                    QueryType = QueryType.NodesByCodeList,
                    NodeCodeList = new List<DbTextListModel>
                    {
                       new DbTextListModel {Text = code}
                    }
                }).FirstOrDefault();
        }

        /// <summary>
        /// Values and display formatting are off unless requested; the ids are sent as a
        /// table-valued list.
        /// </summary>
        public List<NodeViewModel> GetNodesByIdList(List<int> idList, int periodId, bool withValue = false,
            bool toDisplay = false)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.NodesByIdList,
                    PeriodId = periodId,
                    WithValue = withValue,
                    ToDisplay = toDisplay,
                    NodeIdList = idList.Select(_ => new DbIdListModel
                    {
                        Id = _
                    }).ToList()
                }).ToList();
        }

        /// <summary>
        /// Returns every node matching any of the codes in the period; order and duplicates follow
        /// the procedure's result.
        /// </summary>
        public List<NodeViewModel> GetNodesByCodeList(List<string> codeList, int periodId)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.NodesByCodeList,
                    PeriodId = periodId,
                    NodeCodeList = codeList.Select(_ => new DbTextListModel
                    {
                        Text = _
                    }).ToList()
                }).ToList();
        }

        /// <summary>
        /// Returns null when no parent row exists, and the path lookup is then skipped. If the path
        /// query returns nothing, Path stays null through the null-conditional access.
        /// </summary>
        public NodeViewModel GetParentOfNode(int childId, int periodId, bool withPath = false, bool pathWithRoot = false)
        {
            var node = unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.Parent,
                    SingleNode = childId,
                    PeriodId = periodId
                }).FirstOrDefault();

            if (node != null && withPath)
            {
                node.Path = GetPathOfNodes(new List<int> { node.Id }, pathWithRoot, periodId).FirstOrDefault()?.Path;
            }

            return node;
        }

        /// <summary>
        /// Reads the rows GetSingleNodeWithValue returns for the parent, without values, and keeps
        /// only leaves when justLeaves is set.
        /// </summary>
        public List<int> GetNodeChildrenIdList(int parentId, int periodId, bool justLeaves = false)
        {
            var nodes = GetSingleNodeWithValue(parentId, periodId, false);
            return !justLeaves ? nodes.Select(_ => _.Id).ToList() : nodes.Where(_ => _.IsLeaf).Select(_ => _.Id).ToList();
        }

        public List<NodeViewModel> GetNodeDescendents(int nodeId, int periodId, bool justLeaves = false)
        {
            // Loads full descendant rows through the hierarchy procedure; leaf filtering happens
            // in memory after the call.
            var nodeDescendentList = unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetHierarchy,
                new SpGetHierarchyInput
                {
                    Entity = HierarchyEntity.Node,
                    Type = HierarchyType.Descendent,
                    Id = nodeId,
                    PeriodId = periodId
                }).ToList();
            return !justLeaves ? nodeDescendentList : nodeDescendentList.Where(_ => _.IsLeaf).ToList();
        }

        public List<int> GetNodeDescendentIdList(int nodeId, int periodId, bool justLeaves = false)
        {
            // The full id list comes straight from the DescendentId query. Leaves-only needs whole
            // rows to read IsLeaf, so it goes through GetNodeDescendents.
            if (!justLeaves)
            {
                return unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpGetHierarchy,
                    new SpGetHierarchyInput
                    {
                        Entity = HierarchyEntity.Node,
                        Type = HierarchyType.DescendentId,
                        Id = nodeId,
                        PeriodId = periodId
                    }).ToList();
            }
            return GetNodeDescendents(nodeId, periodId, true).Select(_ => _.Id).ToList();
        }

        /// <summary>
        /// Like GetNodeDescendents but for several branches in one call, with value and display
        /// flags passed through.
        /// </summary>
        public List<NodeViewModel> GetNodesDescendents(List<int> branches, int periodId, bool withValue, bool toDisplay)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.NodesDescendents,
                    PeriodId = periodId,
                    WithValue = withValue,
                    ToDisplay = toDisplay,
                    NodeIdList = branches.Select(_ => new DbIdListModel
                    {
                        Id = _
                    }).ToList()
                }).ToList();
        }
        /// <summary>
        /// Always loads full rows without values, then projects ids, filtering to leaves first when
        /// asked.
        /// </summary>
        public List<int> GetNodesDescendentIdList(List<int> branches, int periodId, bool justLeaves = false)
        {
            var nodeDescendentIdList = GetNodesDescendents(branches, periodId, false, false);
            return !justLeaves ? nodeDescendentIdList.Select(_ => _.Id).ToList() : nodeDescendentIdList.Where(_ => _.IsLeaf).Select(_ => _.Id).ToList();
        }

        /// <summary>
        /// Sends the given descendant ids and returns the rows the AncestorsWithChildren query
        /// yields for them in the period.
        /// </summary>
        public List<NodeViewModel> GetAncestorsWithChildren(List<int> descendents, int periodId, bool toDisplay)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.AncestorsWithChildren,
                    PeriodId = periodId,
                    NodeIdList = descendents.Select(_ => new DbIdListModel
                    {
                        Id = _
                    }).ToList(),
                    ToDisplay = toDisplay
                }).ToList();
        }
    }
}
