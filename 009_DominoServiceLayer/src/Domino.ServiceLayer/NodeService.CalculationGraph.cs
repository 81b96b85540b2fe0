/*
 * Keeps a per-period formula dependency graph, where each node is a node code, or
 * "code-company-FinalValue" for non-consolidated companies. GetCalculationGraphAsync returns the
 * graph stored in file storage under "graph-storage", or rebuilds it from the period's active
 * formulas and nodes. It then saves the rebuilt graph, or deletes the stored copy when the graph
 * is empty. CheckLoopInGraphAsync applies a pending recalculation to a caller-supplied graph in a
 * fixed order and gathers the resulting errors. LoadCachedFormulasAsync reads the period's formula
 * list from the cache provider and fills the cache first when asked to refresh or on a miss.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CompanyData = Domino.ViewModels.Graph<Domino.ViewModels.NodeFormulaModel>;
using Domino.Utility.Extensions;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// NodeService class
    /// </summary>
    public partial class NodeService : INodeService
    {
        public async Task<List<ErrorMessage>> CheckLoopInGraphAsync(RecalculationModel recalculationModel, Graph<NodeFormulaModel> graph)
        {
            var errors = new List<ErrorMessage>();
            // The steps run in this order: removals for deleted formulas, then deleted edges, then
            // added formulas, then added edges, each only when its list has items.
            if (CollectionHelpers.HasItems(recalculationModel.FormulasToDelete))
            {
                await BuildGraphAsync(graph, recalculationModel.FormulasToDelete, recalculationModel.PeriodId, recalculationModel.CompanyType, recalculationModel.CompanyId);
            }
            if (CollectionHelpers.HasItems(recalculationModel.EdgesToDelete))
            {
                CollectAllPaths(graph, recalculationModel.EdgesToDelete);
            }
            if (CollectionHelpers.HasItems(recalculationModel.FormulasToAdd))
            {
                // The validation result replaces the empty list, so errors from the added edges
                // are appended after formula errors.
                errors = await ValidateGraphAsync(graph, recalculationModel.FormulasToAdd, recalculationModel.PeriodId, recalculationModel.CompanyType, recalculationModel.CompanyId, recalculationModel.UnsavedNodes, true);
            }
            if (CollectionHelpers.HasItems(recalculationModel.EdgesToAdd))
            {
                errors.AddRange(await DeleteEdgesAsync(graph, recalculationModel.EdgesToAdd, recalculationModel.PeriodId, recalculationModel.CompanyType, true));
            }
            return errors;
        }

        /// <summary>
        /// Undoes formulas on the graph by stripping each formula's data from its target node and
        /// removing its incoming edges.
        /// </summary>
        private async Task BuildGraphAsync(Graph<NodeFormulaModel> graph, List<NodeFormulaModel> formulas, int periodId, CompanyType companyType, int targetCompany)
        {
            var relatedNodes = await GetAllNodesOfPeriodAsync(periodId, false);
            foreach (var item1 in formulas)
            {
                var parent = relatedNodes.FirstOrDefault(x => x.Id == item1.TargetNode);
                if (parent == null)
                    continue;

                // For non-consolidated companies the key includes the formula's own company; for
                // example code "A1" and company 7 give "A1-7-FinalValue".
                var target = companyType != CompanyType.NotConsolidated ?
                    parent.Code ?? string.Empty :
                    string.Format("{0}-{1}-{2}", parent.Code, item1.TargetCompany, FormulaValueSource.FinalValue);

                var targetNode = graph.GetNode(target);
                if (targetNode == null)
                    continue;

                // Works on a copy and writes back through UpdateData only when an entry with the
                // same ItemId was actually removed.
                var dataList = new List<NodeFormulaModel>();
                dataList.AddRange(targetNode.GetDataList());
                if (dataList.Any(x => x.ItemId == item1.ItemId))
                {
                    dataList.RemoveAll(x => x.ItemId == item1.ItemId);
                    targetNode.UpdateData(dataList);
                }

                // A formula of type None contributed data but no edges, so edge removal is
                // skipped.
                if (item1.FormulaType == FormulaType.None)
                    continue;

                foreach (var source in item1.NodesInFormula(companyType))
                {
                    graph.DeleteDirectedEdge(source, target);
                }

                if (companyType == CompanyType.NotConsolidated)
                {
                    foreach (var percent in item1.PercentsInFormulas())
                    {
                        graph.DeleteDirectedEdge(percent, target);
                    }

                    // When the formula belongs to another company, the link from its final value
                    // to the requested company's final value is also removed.
                    if (item1.TargetCompany != targetCompany)
                    {
                        var companyTarget = string.Format("{0}-{1}-{2}", parent.Code, targetCompany, FormulaValueSource.FinalValue);
                        graph.DeleteDirectedEdge(target, companyTarget);
                    }
                }
            }
        }

        private async Task<List<NodeFormulaModel>> LoadCachedFormulasAsync(int periodId, bool refresh)
        {
            var cacheKey = FormatCompanyKey(periodId);
            // With refresh the cache is always repopulated before reading. Without it, only a miss
            // triggers repopulation followed by a second read.
            if (refresh)
            {
                await AddOrUpdateCachedFormulasAsync(periodId);
                return cacheProvider.GetFromCache<List<NodeFormulaModel>>(cacheKey);
            }

            var serializedFormulas = cacheProvider.GetFromCache<List<NodeFormulaModel>>(cacheKey);
            if (serializedFormulas != null)
                return serializedFormulas;

            await AddOrUpdateCachedFormulasAsync(periodId);
            serializedFormulas = cacheProvider.GetFromCache<List<NodeFormulaModel>>(cacheKey);
            return serializedFormulas;
        }

        public async Task<Graph<NodeFormulaModel>> GetCalculationGraphAsync(int periodId, bool refresh, CompanyType companyType, int companyId)
        {
            var graph = new Graph<NodeFormulaModel>();
            // The storage key depends only on periodId, so a stored graph is returned whatever
            // companyType and companyId are.
            if (!refresh)
            {
                var json = fileStorage.Find("graph-storage", string.Format("graph-{0}", periodId), string.Format("graph-{0}", periodId));
                if (!string.IsNullOrWhiteSpace(json))
                {
                    var storedNodes = JsonConverter.ListFromJson<GraphNode<NodeFormulaModel>>(json);
                    if (storedNodes != null && CollectionHelpers.HasItems(storedNodes))
                    {
                        // The graph is built from the deserialized nodes, and their references are
                        // refreshed before it is returned.
                        graph = new Graph<NodeFormulaModel>(storedNodes);
                        graph.RefreshNodeReferences();
                        return graph;
                    }
                }
            }

            // With no active formulas, any stored graph for the period is deleted and an empty
            // graph is returned.
            var formulas = await GetActiveFormulasOfPeriodAsync(periodId, true);
            if (!CollectionHelpers.HasItems(formulas))
            {
                fileStorage.DeleteDb("graph-storage", string.Format("graph-{0}", periodId));
                return graph;
            }

            var relatedNodes = await GetAllNodesOfPeriodAsync(periodId, true);
            graph = BuildFormulaGraph(relatedNodes, formulas, companyType, companyId);
            // An empty rebuild also deletes the stored copy, so a later call without refresh
            // rebuilds again instead of loading an empty graph.
            if (CollectionHelpers.HasItems(graph.GraphNodes))
            {
                fileStorage.AddOrUpdate("graph-storage", string.Format("graph-{0}", periodId), JsonConverter.ListToJson<GraphNode<NodeFormulaModel>>(graph.GraphNodes), string.Format("graph-{0}", periodId));
            }
            else
            {
                fileStorage.DeleteDb("graph-storage", string.Format("graph-{0}", periodId));
            }
            return graph;
        }
    }
}
