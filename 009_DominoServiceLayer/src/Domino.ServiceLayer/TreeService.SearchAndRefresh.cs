using Domino.DataLayer.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.Utility;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Gets the node ancestors.
        /// </summary>
        /// <param name="descendents">The descendents.</param>
        /// <param name="periodId">The period identifier.</param>
        /// <param name="toDisplay">To display.</param>
        /// <returns></returns>
        public List<NodeViewModel> GetNodeAncestors(List<int> descendents, int periodId, bool toDisplay)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.GetNodeAncestors, //get ancestors of node
                    PeriodId = periodId,
                    NodeIdList = descendents.Select(n => new DbIdListModel(n)).ToList(),
                    ToDisplay = toDisplay
                }).ToList();
        }

        /// <summary>
        /// Gets the node search tree.
        /// </summary>
        /// <param name="searchTreeModel">The search tree model.</param>
        /// <returns></returns>
        private List<NodeViewModel> SearchTree(SearchTreeViewModel searchTreeModel)
        {
            var forbiddenMatches = new List<string>();

            var spInput = mapper.Map<SpGetCompleteTreeInput>(searchTreeModel);

            // Pattern options and forbidden matches apply only when SearchKey is non-blank.
            // Otherwise the procedure runs unfiltered.
            if (!string.IsNullOrWhiteSpace(searchTreeModel.SearchKey))
            {
                spInput.PatternSearch = searchTreeModel.IsPatternSearch;
                spInput.SearchKey = searchTreeModel.IsPatternSearch
                    ? searchTreeModel.LikePattern
                    : searchTreeModel.SimpleSearchKey;

                forbiddenMatches = searchTreeModel.ForbiddenMatches;
            }

            var model = unitOfWork
                .CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetCompleteTree, spInput
                    ).ToList();
            if (!model.HasItems()) return model;

            // The parent lookup scans the unfiltered list, because `model` is reassigned only
            // after ToList completes. Only direct children of a forbidden-coded parent are
            // dropped, while that parent and deeper descendants stay. A node whose parent is
            // outside the result yields a null code and is kept unless the list contains null. The
            // lookup costs one scan per node.
            if(forbiddenMatches.HasItems())
                model = model
                    .Where(n => !forbiddenMatches.Contains(model.FirstOrDefault(p => p.Id == n.ParentId)?.Code)).ToList();

            return model;
        }

        /// <summary>
        /// Gets the identifier of a single node.
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="periodId">The period identifier.</param>
        /// <returns></returns>
        private int GetSingleNodeId(int nodeId, int periodId)
        {
            // Returns 0 when no node matches.
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                    new SpGetNodesInput
                    {
                        QueryType = QueryType.GetNode, //get node with id
                        SingleNode = nodeId,
                        PeriodId = periodId
                    }
                ).FirstOrDefault()?.Id ?? 0;
        }

        /// <summary>
        /// Gets the node descendents.
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="periodId">The period identifier.</param>
        /// <param name="withValue">if set to <c>true</c> [with value].</param>
        /// <returns></returns>
        private List<NodeViewModel> GetSingleNodeWithValue(int nodeId, int periodId, bool withValue)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.GetDescendents,
                    SingleNode = nodeId,
                    PeriodId = periodId,
                    WithValue = withValue
                }).ToList();
        }

        /// <summary>
        /// Gets the consolidate nodes descendnets.
        /// </summary>
        /// <param name="nodeIdList">The node identifier list.</param>
        /// <param name="periodId">The period identifier.</param>
        /// <param name="consolidatedCompany">The consolidated company.</param>
        /// <returns></returns>
        public List<NodeCompanyBind> GetConsolidateNodesDescendnets(List<int> nodeIdList, int periodId, int consolidatedCompany)
        {
            return unitOfWork.CallProcedure<NodeCompanyBind>(SqlStoreProcedures.SpGetConsolidatedNodesDescendent,
                new SpGetConsolidatedNodesDescendentInput
                {
                    PeriodId = periodId,
                    ConsolidateCompany = consolidatedCompany,
                    Masters = nodeIdList.Select(n => new DbIdListModel(n)).ToList()
                }
            ).ToList();
        }

        /// <summary>
        /// Gets the node effecteds.
        /// </summary>
        /// <param name="periodId">The period identifier.</param>
        /// <param name="nodeId">The node identifier.</param>
        /// <returns></returns>
        private List<NodeViewModel> GetSingleNodeDescendants(int periodId, int? nodeId)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.GetNodeEffected,
                    PeriodId = periodId,
                    SingleNode = nodeId ?? 0
                }).ToList();
        }

        /// <summary>
        /// Gets the node formulas.
        /// </summary>
        /// <param name="periodId">The period identifier.</param>
        /// <param name="nodeId">The node identifier.</param>
        /// <returns></returns>
        private List<NodeViewModel> GetSingleNodeParents(int periodId, int? nodeId)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.GetNodeFormulas,
                    PeriodId = periodId,
                    SingleNode = nodeId ?? 0
                }).ToList();
        }

        /// <summary>
        /// Gets the node formulas.
        /// </summary>
        /// <param name="periodId">The period identifier.</param>
        /// <param name="nodeIds">The node ids.</param>
        /// <param name="nodeId">The node identifier.</param>
        /// <returns></returns>
        private List<NodeViewModel> GetConsolidateCompanyNodes(int periodId, List<int> nodeIds, int? nodeId)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.GetFormulasByCodeList,
                    PeriodId = periodId,
                    ConsolidateCompanyList = nodeIds.Select(i => new DbIdListModel(i)).ToList(),
                    SingleNode = nodeId ?? 0
                }).ToList();
        }

        /// <summary>
        /// Gets the path of nodes.
        /// </summary>
        /// <param name="nodeIdList">The node identifier list.</param>
        /// <param name="withRoot">if set to <c>true</c> [with root].</param>
        /// <param name="periodId">The period identifier.</param>
        /// <returns></returns>
        public List<NodePathViewModel> GetPathOfNodes(List<int> nodeIdList, bool withRoot, int periodId)
        {
            var result = unitOfWork.CallProcedure<NodePathViewModel>(SqlStoreProcedures.SpGetNodePath,
                new SpGetPathNodesInput
                {
                    PeriodId = periodId,
                    WithRoot = withRoot,
                    NodeIdList = nodeIdList.Select(n => new DbIdListModel(n)).ToList()
                }).ToList();

            // Both the synchronous and asynchronous variants apply the same per-path
            // normalization, so their results match.
            result.ForEach(NormalizePathCopy);

            return result;
        }

        /// <summary>
        /// Gets the path of nodes.
        /// </summary>
        /// <param name="nodeIdList">The node identifier list.</param>
        /// <param name="withRoot">if set to <c>true</c> [with root].</param>
        /// <param name="periodId">The period identifier.</param>
        /// <returns></returns>
        public async Task<List<NodePathViewModel>> GetPathOfNodesAsync(List<int> nodeIdList, bool withRoot, int periodId)
        {
            var result = (await unitOfWork.CallProcedureAsync<NodePathViewModel>(SqlStoreProcedures.SpGetNodePath,
                new SpGetPathNodesInput
                {
                    PeriodId = periodId,
                    WithRoot = withRoot,
                    NodeIdList = nodeIdList.Select(n => new DbIdListModel(n)).ToList()
                }).ConfigureAwait(false)).ToList();

            result.ForEach(NormalizePathCopy);

            return result;
        }

        /// <summary>
        /// Gets the master path of nodes.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="periodId">The period identifier.</param>
        /// <param name="withRoot">if set to <c>true</c> [with root].</param>
        /// <param name="toDisplay">if set to <c>true</c> [to display].</param>
        /// <returns></returns>
        private Dictionary<int, string> BuildBranchPaths(List<NodeViewModel> nodes, int periodId, bool withRoot, bool toDisplay)
        {
            var masterPathofNodes = new Dictionary<int, string>();

            // Returns an empty dictionary when not displaying or when there are no nodes.
            if (!toDisplay || !nodes.HasItems()) return masterPathofNodes;

            var masterBranches = nodes.FindMasterBranches();
            // A single parentless master branch needs no path query, so only its name is returned.
            // DisplayName is preferred and Name is the fallback.
            if (masterBranches.Count == 1)
            {
                if (masterBranches.Any(m => !m.ParentId.HasValue))
                {
                    //master node
                    masterBranches.ForEach(p => masterPathofNodes.Add(p.Id,
                        string.IsNullOrEmpty(p.DisplayName) ? p.Name : p.DisplayName));

                    return masterPathofNodes;
                }
            }

            // A branch with no parent sends 0, so its lookup finds no path and the entry starts
            // with " > ". For example, a parent path "A > B" and name "C" give "A > B > C".
            // Dictionary.Add throws if two branches share an Id.
            var result =
                GetPathOfNodes(masterBranches.Select(n => n.ParentId ?? 0).ToList(), withRoot, periodId);

            masterBranches.ForEach(n =>
                masterPathofNodes.Add(n.Id,
                    result.FirstOrDefault(p => p.Id == n.ParentId)?.Path + @" > " + (string.IsNullOrEmpty(n.DisplayName) ? n.Name : n.DisplayName))); //add master path to results

            return masterPathofNodes;
        }

        /// <summary>
        /// Refreshes the node values.
        /// </summary>
        /// <param name="valueUpdates">The value updates.</param>
        /// <param name="periodId">The period identifier.</param>
        /// <param name="companyId">The company identifier.</param>
        /// <param name="companyType">Type of the company.</param>
        /// <param name="treeId">The tree identifier.</param>
        public void RefreshNodeValues(List<SelectItem> valueUpdates, int periodId, int companyId,
            CompanyType companyType, int treeId)
        {
            var nodeIdList = valueUpdates.Select(v => v.Value).ToList();

            // Values must be written before the ancestors are recalculated from them, so the order
            // of these two calls matters.
            ExecuteNodeCrud(valueUpdates, treeId, periodId);

            CalculateGroupNodeAncestors(nodeIdList, treeId, periodId);
        }

        /// <summary>
        /// Updates the node values.
        /// </summary>
        /// <param name="valueUpdates">The value updates.</param>
        /// <param name="treeId">The tree identifier.</param>
        /// <param name="periodId">The period identifier.</param>
        private void ExecuteNodeCrud(List<SelectItem> valueUpdates, int treeId, int periodId)
        {
            unitOfWork.CallProcedure(SqlStoreProcedures.SpUpdateNodeValues,
                new SpUpdateNodeValuesInput
                {
                    PeriodId = periodId,
                    TreeId = treeId,
                    NodeValues = valueUpdates.Select(v => new DbSelectItem(v)).ToList()
                }
            );
        }

        /// <summary>
        /// Calculates the group node ancestors.
        /// </summary>
        /// <param name="nodeIdList">The node identifier list.</param>
        /// <param name="treeId">The tree identifier.</param>
        /// <param name="periodId">The period identifier.</param>
        public void CalculateGroupNodeAncestors(List<int> nodeIdList, int treeId, int periodId)
        {
            unitOfWork.CallProcedure(SqlStoreProcedures.SpCalculateNodesAncestors,
                new SpCalculateNodesAncestorsInput
                {
                    PeriodId = periodId,
                    TreeId = treeId,
                    NodeIdList = nodeIdList.Select(i => new DbIdListModel(i)).ToList()
                }
            );
        }

        /// <summary>
        /// Copies the node values.
        /// </summary>
        /// <param name="sourcePeriodId">The source period identifier.</param>
        /// <param name="destinationPeriodId">The destination period identifier.</param>
        /// <param name="companyId">The company identifier.</param>
        /// <param name="removeDestValues">if set to <c>true</c> [remove dest values].</param>
        public void CopyNodeValues(int sourcePeriodId, int destinationPeriodId, int companyId, bool removeDestValues)
        {
            unitOfWork.CallProcedure(SqlStoreProcedures.SpCopyPeriodNodeValues,
                new SpPeriodCopyCompanyIdPreValueInput
                {
                    SourcePeriodId = sourcePeriodId,
                    DestinationPeriodId = destinationPeriodId,
                    CompanyId = companyId,
                    RemovePreValues = removeDestValues
                }
            );
        }

        /// <summary>
        /// Copies the node formulas.
        /// </summary>
        /// <param name="sourcePeriodId">The source period identifier.</param>
        /// <param name="destinationPeriodId">The destination period identifier.</param>
        /// <param name="removeDestFormulas">if set to <c>true</c> [remove dest formulas].</param>
        /// <param name="excludedFormulas">The excluded formulas.</param>
        public void CopyNodeFormulas(int sourcePeriodId, int destinationPeriodId, bool removeDestFormulas,
            List<SelectItem> excludedFormulas)
        {
            unitOfWork.CallProcedure(SqlStoreProcedures.SpCopyPeriodNodeFormulas,
                new SpCopyPeriodNodeFormulasInput
                {
                    SourcePeriodId = sourcePeriodId,
                    DestinationPeriodId = destinationPeriodId,
                    RemovePreFormulas = removeDestFormulas,
                    ExcludedFormulas = excludedFormulas.Select(n => new DbSelectItem(n)).ToList()
                }
            );
        }

        /// <summary>
        /// مقدار عددی گره (مقدار خالی یا غیر عددی صفر است)
        /// </summary>
        private static decimal RefinedValue(NodeViewModel node)
        {
            // decimal.TryParse uses the current culture, so separators follow it. A null, blank or
            // non-numeric value counts as zero.
            return decimal.TryParse(node.Value, out var value) ? value : decimal.Zero;
        }

        /// <summary>
        /// Gets the refreshed tree value.
        /// </summary>
        /// <param name="treeId">The tree identifier.</param>
        /// <param name="periodId">The period identifier.</param>
        /// <returns></returns>
        public string GetRefreshedTreeValue(int treeId, int periodId)
        {
            var tree = GetTree<TreeViewModel>(treeId, periodId);

            // Dropdown trees have no aggregate value.
            if (tree.TreeType == TreeType.DropDown || tree.TreeType == TreeType.DropDownMulti)
                return string.Empty;

            // This queries descendants of the given id, and the tree id is passed here as the
            // node.
            var nodes = GetSingleNodeWithValue(treeId, periodId, true);

            switch (tree.TreeType)
            {
                case TreeType.Money:
                case TreeType.Exchange:
                    // Positive values minus the absolute negatives equals the plain sum of
                    // non-forbidden values. For example, 100, -30 and a forbidden 50 give 100 - 30
                    // = 70.
                    return (nodes.Where(n => !n.Forbidden && RefinedValue(n) >= 0).Sum(n => RefinedValue(n)) - nodes
                                .Where(n => !n.Forbidden && RefinedValue(n) < 0).Sum(n => Math.Abs(RefinedValue(n)))).DecimalToString();
                case TreeType.Digit:
                case TreeType.Percentage:
                case TreeType.Phone:
                case TreeType.Mail:
                case TreeType.String:
                    // Unlike Money and Exchange, these types include forbidden nodes in the sum.
                    return nodes.Sum(n => RefinedValue(n)).DecimalToShowFormat(2, true);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the refreshed nodes of an edit, prepared for display.
        /// </summary>
        /// <param name="editModel">The edit model.</param>
        /// <param name="nodeIdList">The node identifier list.</param>
        /// <returns></returns>
        private List<NodeViewModel> GetRefreshedNodesForEdit(NodeEditModel editModel, List<int> nodeIdList)
        {
            var nodes = LoadRefreshedNodes(new GetRefreshedNodesModel
            {
                PeriodId = editModel.PeriodId,
                CompanyType = editModel.CompanyType,
                NodeIdList = nodeIdList.Distinct().ToList(),
                TreeId = editModel.TreeId,
                WithMasterBranch = true
            });

            // Formula codes are resolved against nodes fetched by those codes, and then values are
            // prepared for display.
            nodes = nodes.PrepareNodeFormulasToDisplay(
                    GetNodesByCodeList(nodes.ExtractFormulaCodes(editModel.CompanyType), editModel.PeriodId),
                    editModel.CompanyType)
                .SetNodeValueToDisplay();

            return nodes;
        }

        /// <summary>
        /// Loads the refreshed nodes.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        private List<NodeViewModel> LoadRefreshedNodes(GetRefreshedNodesModel model)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetRefreshedNodes,
                new SpGetRefreshedNodesInput
                {
                    PeriodId = model.PeriodId,
                    TreeId = model.TreeId,
                    CompanyType = model.CompanyType,
                    WithAncestors = model.WithAncestors,
                    WithDescendents = model.WithDescendents,
                    WithEffecteds = model.WithEffected,
                    MasterBranch = model.WithMasterBranch,
                    Nodes = model.NodeIdList.Select(n => new DbIdListModel(n)).ToList(),
                    FormulaUpdatedNodes = model.EffectedNodes.Select(n => new DbIdListModel(n)).ToList()
                }).ToList();
        }

        /// <summary>
        /// Merges the errors of nodes that are reported more than once.
        /// </summary>
        /// <param name="nodeErrors">The node errors.</param>
        private void GroupNodeErrors(List<NodeErrorMessage> nodeErrors)
        {
            // Merges in place. Merged entries are appended at the end, so the list order changes.
            // For example, [{1,[a]}, {2,[b]}, {1,[c]}] becomes [{2,[b]}, {1,[a,c]}].
            if (!nodeErrors.HasItems()) return;

            var repeatedNodes = nodeErrors
                .GroupBy(e => e.NodeId)
                .Where(g => g.Count() > 1).ToList();

            if (!repeatedNodes.HasItems()) return;

            foreach (var errorGroup in repeatedNodes)
            {
                var merged = new NodeErrorMessage
                {
                    NodeId = errorGroup.Key,
                    Errors = errorGroup.SelectMany(e => e.Errors).ToList()
                };

                nodeErrors.RemoveAll(e => e.NodeId == errorGroup.Key);
                nodeErrors.Add(merged);
            }
        }
    }
}
