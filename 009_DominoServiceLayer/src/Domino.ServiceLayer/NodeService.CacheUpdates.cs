/*
 * Builds a dependency graph of node formulas for a period, checks it for loops, and refreshes the
 * cached formulas, node values, nodes and worksheet rows of a period. DeleteEdgesAsync and
 * ValidateGraphAsync both load the period's nodes and active formulas and add directed edges to
 * the Graph passed in by the caller. When checkLoop is set, they collect an ErrorMessage whenever
 * a loop is found or a linking helper reports failure. Group graphs name nodes as
 * "code-company-source", so codes are recovered by splitting on '-'. Each cache method calls a
 * stored procedure and stores the result under a key built from the period id.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.ActionLogger.Utility;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Constants;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels.BalanceReport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class NodeService : INodeService
    {
        /// <summary>
        /// Walks dependency pairs, where the key names a graph node and the value names the node it
        /// depends on, and adds an edge between the two when both exist. When the dependency is not
        /// in the graph, the node is linked through its parent chain instead.
        /// </summary>
        private async Task<List<ErrorMessage>> DeleteEdgesAsync(Graph<NodeFormulaModel> result, List<KeyValuePair<string, string>> dependencies, int periodId, CompanyType companyType, bool checkLoop)
        {
            var nodes = await this.GetAllNodesOfPeriodAsync(periodId);

            var formulas = await this.GetActiveFormulasOfPeriodAsync(periodId);
            
            List<ErrorMessage> errors = new List<ErrorMessage>();

            foreach (var pair in dependencies)
            {
                var currentNode = result.GetNode(pair.Key);
                if (currentNode != null)
                {
                    // For group graphs the key carries company and source suffixes, so
                    // "A1-2-FinalValue" becomes the code "A1".
                    var currentNodeName = companyType == CompanyType.Company ? pair.Key : pair.Key.Split('-')[0];
                    // The code must match one of the period's nodes, because .Id is read straight
                    // from the match.
                    var currentNodeId = nodes.FirstOrDefault(w => w.Code.Equals(currentNodeName)).Id;

                    var node = nodes.FirstOrDefault(w => w.Id == currentNodeId);
                    var nodeInFormula = result.GetNode(pair.Value);
                    if (nodeInFormula != null)
                    {
                        // A reverse path means the new edge would close a cycle; the error is
                        // recorded but the edge is still added.
                        if (result.HasReversePath(currentNode, nodeInFormula))
                        {
                            ErrorMessage errorMessage = this.CreateErrorMessage(node, ErrorCodes.InvalidFormulaDueToLoopByParents, null, null);
                            errors.Add(errorMessage);
                        }

                        result.AddDirectedEdge(currentNode, nodeInFormula);
                    }
                    else
                    {
                        var data = currentNode.GetData();

                        // Graph nodes with no formula data have nothing to link through their
                        // parents and are skipped.
                        if (data == null) continue;

                        // An empty view-model list is passed, so only stored nodes are considered
                        // in the parent chain here.
                        var hasCalc = this.TryLinkParentChain(nodes, formulas, companyType, node, data, result, currentNode, new List<NodeViewModel>());

                        if (checkLoop && !hasCalc)
                        {
                            ErrorMessage errorMessage = this.CreateErrorMessage(node, ErrorCodes.InvalidFormulaDueToLoopByParents, null, null);
                            errors.Add(errorMessage);
                        }
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Adds a graph node and its edges for each formula in the list, and returns one error per
        /// loop or failed link found when checkLoop is set.
        /// </summary>
        private async Task<List<ErrorMessage>> ValidateGraphAsync(Graph<NodeFormulaModel> result, List<NodeFormulaModel> formulas, int periodId, CompanyType companyType, int globalCompanyType, List<NodeViewModel> nodeViewModels, bool checkLoop)
        {
            var nodes = await this.GetAllNodesOfPeriodAsync(periodId);

            var allFormulas = await this.GetActiveFormulasOfPeriodAsync(periodId, true);

            // The formulas being validated are appended so that edge lookups can see them
            // alongside the stored ones.
            allFormulas.AddRange(formulas);

            List<ErrorMessage> errors = new List<ErrorMessage>();

            foreach (var el in formulas)
            {
                // Reset for each formula, so a loop in one formula does not block the parent and
                // global checks of the next.
                ErrorMessage errorMessage = null;

                // Falls back to the supplied view models, which lets formulas on nodes that are
                // not yet stored be validated.
                var item = nodes.FirstOrDefault(w => w.Id == el.ItemId) ??
                           nodeViewModels.FirstOrDefault(w => w.Id == el.ItemId);

                if (item != null)
                {
                    // For groups, the code "A1" with TargetCompany 2 gives the name
                    // "A1-2-FinalValue"; other company types use the bare code.
                    string itemName = companyType != CompanyType.Group ?
                        item.Code ?? string.Empty :
                        $"{item.Code}-{el.TargetCompany}-{FormulaValueSource.FinalValue}";

                    var currentNode = result.GetNode(itemName);

                    if (currentNode == null)
                    {
                        currentNode = new GraphNode<NodeFormulaModel>(itemName, el);

                        result.AddNode(currentNode);
                    }
                    else if (!currentNode.GetDataList().Any(a => a.ItemId == el.ItemId))
                    {
                        currentNode.UpdateData(el);
                    }

                    // Sum formulas get no edges from their operands here.
                    if (el.FormulaType != FormulaType.Sum)
                    {
                        foreach (var nodeId in el.NodesInFormula(companyType))
                        {
                            var isValid = this.TryAddNodeEdge(nodes, allFormulas, companyType, result, nodeId, currentNode, nodeViewModels);

                            if (checkLoop && !isValid)
                            {
                                // The suffix is stripped so the child can be reported by its code
                                // alone.
                                var id = nodeId.Split('-')[0];
                                var childNode = nodes.FirstOrDefault(f => f.Code == id) ??
                                                nodeViewModels.FirstOrDefault(w => w.Code == id);

                                errorMessage = this.CreateErrorMessage(item, ErrorCodes.InvalidFormulaDueToLoop, childNode, el);
                                errors.Add(errorMessage);
                            }
                        }

                        // Group and parent links are only attempted when no operand of this
                        // formula produced a loop error.
                        if (errorMessage == null)
                        {
                            if (companyType == CompanyType.Group)
                            {
                                foreach (var percent in el.PercentsInFormulas())
                                {
                                    this.AddEdgeFromKey(result, percent, currentNode);
                                }

                                // A formula for a company other than the global one also depends
                                // on the global company's final value for the same code.
                                if (el.TargetCompany != globalCompanyType)
                                {
                                    var globalCoefficientName =
                                        $"{item.Code}-{globalCompanyType}-{FormulaValueSource.FinalValue}";

                                    var hasGlobalProffRate = this.AddDependencyEdge(result, globalCoefficientName,
                                        currentNode);

                                    if (checkLoop && !hasGlobalProffRate)
                                    {
                                        errorMessage = this.CreateErrorMessage(item,
                                            ErrorCodes.InvalidFormulaDueToLoopByGroupValue, null, el);
                                        errors.Add(errorMessage);
                                    }
                                }

                                // A group-value error skips the parent-chain check for this
                                // formula.
                                if (errorMessage != null) continue;
                            }

                            // Nodes whose parent is the root have no parent chain to link.
                            if (item.ParentId != item.RootId)
                            {
                                var hasCalc = this.TryLinkParentChain(nodes, allFormulas, companyType, item, el, result, currentNode, nodeViewModels);

                                if (checkLoop && !hasCalc)
                                {
                                    errorMessage = this.CreateErrorMessage(item, ErrorCodes.InvalidFormulaDueToLoopByParents, null, el);
                                    errors.Add(errorMessage);
                                }
                            }
                        }
                    }
                }
            }

            return errors;
        }

        public async Task AddOrUpdateCachedFormulasAsync(int periodId)
        {
            // The whole formula cache for the period is replaced by the procedure's result.
            var formulas = await this.unitOfWork.CallProcedureAsync<NodeFormulaModel>(SqlStoreProcedures.SpGetFormulasToCache, new SpPeriodIdInput { PeriodId = periodId });

            var cacheKey = this.FormatCompanyKey(periodId);
            // Clearing before setting makes sure the old list is replaced under the same key.
            this.cacheProvider.ClearCache(cacheKey);
            this.cacheProvider.SetCache<IList<NodeFormulaModel>>(cacheKey, formulas);
        }

        public async Task AddOrUpdateCachedNodeValuesAsync(int periodId, CompanyType companyType)
        {
            var nodeValues = await this.unitOfWork.CallProcedureAsync<NodeValue>(SqlStoreProcedures.SpGetNodeValuesToCache, new SpPeriodIdCompanyTypeInput { PeriodId = periodId, CompanyType = companyType });

            var cacheKey = this.FormatItemKey(periodId);
            this.cacheProvider.ClearCache(cacheKey);
            this.cacheProvider.SetCache<IList<NodeValue>>(cacheKey, nodeValues);
        }

        /// <summary>
        /// Refreshes either all cached nodes of the period or, when a tree id is given and a cache
        /// exists, only the nodes of that tree.
        /// </summary>
        public async Task AddOrUpdateCachedNodesAsync(int periodId, int? treeId)
        {
            var cacheKey = this.FormatNodeKey(periodId);
            var cachedNodes = this.cacheProvider.GetFromCache<List<CachedNode>>(cacheKey);

            // Without an existing cache there is nothing to merge into, so a full reload is
            // forced.
            if (cachedNodes == null || !CollectionHelpers.HasItems(cachedNodes))
            {
                treeId = null;
            }

            // A null tree id is sent as 0 through GetValueOrDefault.
            var nodes = await this.unitOfWork.CallProcedureAsync<CachedNode>(SqlStoreProcedures.SpGetNodesToCache, new SpPeriodIdTreeIdInput { PeriodId = periodId, TreeId = treeId.GetValueOrDefault() });

            if (!treeId.HasValue)
            {
                this.cacheProvider.SetCache<IList<CachedNode>>(cacheKey, nodes);
            }
            else
            {
                // Entries of the refreshed tree are matched by RootId and swapped for the fresh
                // rows, so the other trees stay cached as they were.
                cachedNodes.RemoveAll(w => w.RootId == treeId);
                cachedNodes.AddRange(nodes);
                this.cacheProvider.SetCache<List<CachedNode>>(cacheKey, cachedNodes);
            }
        }

        public async Task AddOrUpdateCachedWorksheetAsync(int periodId, CompanyType companyType)
        {
            var report = await this.unitOfWork.CallProcedureAsync<BalanceReportBasic>(SqlStoreProcedures.SpGetWorksheetValuesToCache, new SpPeriodIdCompanyTypeInput { PeriodId = periodId, CompanyType = companyType });

            // Only group reports have their row values converted before caching.
            if (companyType == CompanyType.Group)
            {
                foreach (var row in report)
                {
                    row.ConvertValues();
                }
            }

            var cacheKey = this.FormatPeriodKey(periodId);
            this.cacheProvider.ClearCache(cacheKey);
            this.cacheProvider.SetCache<IList<BalanceReportBasic>>(cacheKey, report);
        }
    }
}
