using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.Cache;
using Domino.CommonResource;
using Domino.DomainClasses;
using Domino.FileStorage.Storage;
using Domino.Utility;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class NodeService : INodeService
    {
        private readonly IUnitOfWork unitOfWork;
        private readonly IMapper mapper;
        private readonly ICacheProvider cacheProvider;
        private readonly ISimpleFileStorage fileStorage;
        private readonly IDbSet<NodeValue> nodeValues;
        private readonly IDbSet<Adjustment> adjustments;
        private readonly IDbSet<AdjustmentItem> adjustmentItems;
        private readonly IDbSet<Period> periods;
        private readonly IDbSet<Tree> treeSet;

        public NodeService(IUnitOfWork uow, IMapper mapper, ICacheProvider cacheProvider, ISimpleFileStorage simpleFileStorage)
        {
            unitOfWork = uow;
            this.mapper = mapper;
            this.cacheProvider = cacheProvider;
            fileStorage = simpleFileStorage;
            // All sets come from the same unit of work, so queries here share its context and
            // tracking.
            nodeValues = unitOfWork.Set<NodeValue>();
            periods = unitOfWork.Set<Period>();
            adjustments = unitOfWork.Set<Adjustment>();
            adjustmentItems = unitOfWork.Set<AdjustmentItem>();
            treeSet = unitOfWork.Set<Tree>();
        }

        #region Get Node(s)
        /// <summary>
        /// Get all nodes with the specified period id from cache; get the list from db if cache is empty
        /// </summary>
        /// <param name="periodId">Period id</param>
        /// <param name="freshList">Say if the list has to be taken from db (true) or from cache (false)</param>
        /// <returns>List of node</returns>
        public async Task<List<NodeViewModel>> GetAllNodesOfPeriodAsync(int periodId, bool freshList = false)
        {
            var nodes = new List<NodeViewModel>();
            if (!freshList)
            {
                nodes = await cacheProvider.GetFromCacheAsync<List<NodeViewModel>>(NodesOfPeriodKey(periodId));
            }
            // An empty cached list counts as a miss, so a period with no nodes reaches the
            // procedure on every call. With freshList true, the starting empty list forces the
            // database read and the cache is always overwritten.
            if (nodes == null || nodes.Count == 0)
            {
                nodes = (await unitOfWork.CallProcedureAsync<NodeViewModel>(SqlStoreProcedures.SpGetNodesToCache,
                    new SpPeriodIdTreeIdInput { PeriodId = periodId })).ToList();

                await cacheProvider.AddOrUpdateCacheAsync(NodesOfPeriodKey(periodId), nodes);
            }
            return nodes;
        }
        /// <summary>
        /// Get all active formulas with the specified period id from cache; get the list from db if cache is empty
        /// </summary>
        /// <param name="periodId">Period id</param>
        /// <param name="freshList">Say if the list has to be taken from db (true) or from cache (false)</param>
        /// <returns>List of formulas</returns>
        public async Task<List<NodeFormulaModel>> GetActiveFormulasOfPeriodAsync(int periodId, bool freshList = false)
        {
            var nodes = new List<NodeFormulaModel>();
            if (!freshList)
            {
                nodes = await cacheProvider.GetFromCacheAsync<List<NodeFormulaModel>>(ActiveNodeFormulasOfPeriodKey(periodId));
            }
            // As with nodes, an empty cached list is a miss, and freshList true always reloads and
            // rewrites the cache entry.
            if (nodes == null || nodes.Count == 0)
            {
                nodes = (await unitOfWork.CallProcedureAsync<NodeFormulaModel>(SqlStoreProcedures.SpGetFormulasToCache,
                    new SpPeriodIdInput { PeriodId = periodId })).ToList();

                await cacheProvider.AddOrUpdateCacheAsync(ActiveNodeFormulasOfPeriodKey(periodId), nodes);
            }
            return nodes;
        }

        /// <summary>
        /// Get node by Id
        /// </summary>
        /// <param name="id">Node ID</param>
        /// <param name="periodId">Account Period ID</param>
        /// <returns>Node Model</returns>
        public async Task<NodeViewModel> GetNodeAsync(int id, int periodId)
        {
            return (await unitOfWork.CallProcedureAsync<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput { PeriodId = periodId, QueryType = QueryType.SingleNode, SingleNode = id }))
                .FirstOrDefault();
        }
        /// <summary>
        /// Get node by Code
        /// </summary>
        /// <param name="code">Node Code</param>
        /// <param name="periodId">Account Period ID</param>
        /// <returns>Node Model</returns>
        public async Task<NodeViewModel> GetNodeAsync(string code, int periodId)
        {
            return (await unitOfWork.CallProcedureAsync<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput { PeriodId = periodId, QueryType = QueryType.NodesByCodeList, NodeCodeList = new List<DbTextListModel> { new DbTextListModel { Text = code } } }))
                .FirstOrDefault();
        }

        /// <summary>
        /// Get list of nodes based on a list of Ids
        /// </summary>
        /// <param name="periodId">Account Period ID</param>
        /// <param name="toDisplay">If results are meant to be displayed in UI (=true) or used in backend (= false)</param>
        /// <returns>List of node</returns>
        public async Task<List<NodeViewModel>> GetNodesAsync(List<int> idList, int periodId, bool toDisplay = false)
        {
            return (await unitOfWork.CallProcedureAsync<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput { PeriodId = periodId, QueryType = QueryType.NodesByIdList, ToDisplay = toDisplay, NodeIdList = idList.Select(id => new DbIdListModel { Id = id }).ToList() }))
                .ToList();
        }
        /// <summary>
        /// Get list of nodes based on a list of codes
        /// </summary>
        /// <param name="periodId">Account Period ID</param>
        /// <param name="toDisplay">If results are meant to be displayed in UI (=true) or used in backend (= false)</param>
        /// <returns>List of node</returns>
        public async Task<List<NodeViewModel>> GetNodesAsync(List<string> codeList, int periodId, bool toDisplay = false)
        {
            return (await unitOfWork.CallProcedureAsync<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput { PeriodId = periodId, QueryType = QueryType.NodesByCodeList, ToDisplay = toDisplay, NodeCodeList = codeList.Select(code => new DbTextListModel { Text = code }).ToList() }))
                .ToList();
        }
        #endregion

        #region Recalculation
        /// <summary>
        /// Get the directed graph
        /// </summary>
        public async Task<Graph<NodeFormulaModel>> GetCalculationGraph(
            int periodId,
            int companyId,
            CompanyType companyType,
            bool fresh = false)
        {

            Graph<NodeFormulaModel> graph = null;
            // The cache key holds only the period, so a cached graph is returned whatever
            // companyId and companyType are passed; those two only shape a graph built here.
            if (!fresh)
                graph = await cacheProvider.GetFromCacheAsync<Graph<NodeFormulaModel>>(CalculationGraphKey(periodId));
            if (graph != null)
                return graph;

            var nodes = await GetActiveFormulasOfPeriodAsync(periodId, fresh);

            // Nodes and formulas are both read with the same fresh flag, so a fresh graph is never
            // built from a stale list.
            graph = BuildFormulaGraph(await GetAllNodesOfPeriodAsync(periodId, fresh), nodes, companyType, companyId);
            await cacheProvider.AddOrUpdateCacheAsync(CalculationGraphKey(periodId), graph);
            return graph;
        }
        /// <summary>
        /// Check for loop in the dependency graph, caused by formula for instance
        /// </summary>
        /// <returns>List of error messages or null when there is not any</returns>
        public async Task<List<ErrorMessage>> CheckLoopInGraph(Graph<NodeFormulaModel> graph, RecalculationModel recalculationModel)
        {
            if (recalculationModel.ShouldCheckForLoop)
            {
                var loopMessage = await CheckLoopInGraphAsync(recalculationModel, graph);
                // When a loop is found, the messages are returned before the graph is written
                // back, so the cached graph is only replaced after the loop check passes or is
                // skipped.
                if (loopMessage.Count > 0)
                    return loopMessage;
            }
            if (recalculationModel.ShouldUpdateGraph)
            {
                await UpdateCalculationGraph(graph, recalculationModel);
            }
            // No errors are signalled by an empty list, never by null.
            return new List<ErrorMessage>();
        }
        /// <summary>
        /// Update all calculation graph
        /// </summary>
        public async Task UpdateCalculationGraph(Graph<NodeFormulaModel> graph, RecalculationModel recalculationModel)
        {
            // Only the cached graph for the period is replaced; the graph passed in is stored as
            // given.
            await cacheProvider.AddOrUpdateCacheAsync(CalculationGraphKey(recalculationModel.PeriodId), graph);
        }


        /// <summary>
        /// Get all used values in the all-workings with a period id
        /// </summary>
        public async Task<List<KeyValuePair>> GetUsedValuesInFormulasAsync(int periodId, CompanyType companyType)
        {
            var usedValues = await unitOfWork.CallProcedureAsync<KeyValuePair>(SqlStoreProcedures.SpGetNodeValuesForFormula,
                new SpGetNodeValuesForFormulaInput { PeriodId = periodId, CompanyType = companyType });

            // Grouping on both key and value removes exact duplicates only; a key used with two
            // different values stays twice, which the comparison below relies on.
            return usedValues
                .GroupBy(uv => new { uv.Key, uv.Value })
                .Select(g => new KeyValuePair { Key = g.Key.Key, Value = g.Key.Value })
                .ToList();
        }
        /// <summary>
        /// Compare values used in formulas before an operation and asfter operation 
        /// </summary>
        public List<string> CompareUsedValuesInFormulaAfterOperation(List<KeyValuePair> beforeValues, List<KeyValuePair> afterValues)
        {
            var modifiedKeys = new List<string>();
            var beforeKeys = beforeValues.Select(bv => bv.Key).ToList();
            var afterKeys = afterValues.Select(av => av.Key).ToList();
            modifiedKeys.AddRange(beforeKeys.Except(afterKeys));
            modifiedKeys.AddRange(afterKeys.Except(beforeKeys));
            // Join pairs entries on key, so a key listed more than once on either side is compared
            // against every match, and one differing pair is enough to mark it. Example: before
            // [A=1, B=2], after [B=3, C=4] gives A (removed), C (added) and B (value changed);
            // Distinct then drops repeats.
            var sameValueDifferentNodesIds = beforeValues
                .Join(afterValues, b => b.Key, a => a.Key, (b, a) => new { Before = b, After = a })
                .Where(m => m.Before.Value != m.After.Value).Select(m => m.Before.Key).ToList();
            modifiedKeys.AddRange(sameValueDifferentNodesIds);
            return modifiedKeys.Distinct().ToList();
        }

        /// <summary>
        /// Find all formulas Ids which need to be recalculated
        /// </summary>
        public Dictionary<int, List<NodeFormulaModel>> FindFormulasRecalculationSteps(
            Graph<NodeFormulaModel> graph,
            List<string> modifiedKeys,
            CompanyType companyType,
            int companyId)
        {
            var affectedVertices = CollectAllPaths(graph, modifiedKeys);
            // Groups left empty after filtering are dropped, so the level split below only gets
            // keys that have formulas to run.
            var affectedKeySteps = BuildLevelGroups(graph, affectedVertices, companyType, companyId)
                .Where(s => s.Value.Count > 0)
                .ToDictionary(s => s.Key, s => s.Value);
            return SplitGroupsByLevel(affectedKeySteps);
        }

        /// <summary>
        /// Recalculate workings and nodes by applying steps to each formula per steps
        /// </summary>
        public async Task ApplyRecalculationSteps(Dictionary<int, List<NodeFormulaModel>> steps, InfoToCalculateModel model)
        {
            // An empty step dictionary means nothing was affected, so no mapping nodes are
            // calculated.
            if (steps.Keys.Count == 0)
                return;

            await CalculateMappingNodesAsync(model, steps);
        }
        /// <summary>
        /// Refresh value node flows from processing
        /// </summary>
        public async Task RefreshMappingNodeFlowsAsync(WorksheetUpdateModel model)
        {
            await RefreshGroupOrCompanyWorksheetFlows(model);
        }
        /// <summary>
        /// Calculate group nodes which have the given nodes as ancestors
        /// </summary>
        public async Task CalculateGroupNodeAncestorsAsync(List<int> nodeIdList, int treeId, int periodId)
        {
            await CalculateNodesAncestorsAsync(periodId, treeId, nodeIdList);
        }
        /// <summary>
        /// Recalculate cash flow node values, based on formulas coded in Python
        /// </summary>
        public async Task RefreshCashFlowNodeValueAsync(int periodId, int treeId, List<int> nodeIdList)
        {
            // Null means every node whose RootId is the tree, taken from the cached node list; an
            // empty list is kept as is and refreshes nothing.
            if (nodeIdList == null)
                nodeIdList = (await GetAllNodesOfPeriodAsync(periodId)).Where(n => n.RootId == treeId).Select(n => n.Id).ToList();

            await RefreshCashFlowNodeValues(periodId, treeId, nodeIdList);

            // The node value cache for the period is cleared after the refresh, so GetNodeValue
            // falls back to the database until that entry is filled again.
            cacheProvider.ClearCache(FormatItemKey(periodId));
        }

        /// <summary>
        /// Get list of cached node values from a given node Id and period ID
        /// </summary>
        public List<NodeValue> GetNodeValue(int nodeId, int periodId)
        {
            // Here an empty cached list is used as it is; only a missing entry falls back to the
            // database, and the result is not written back to the cache.
            var nodeValues = cacheProvider.GetFromCache<List<NodeValue>>(FormatItemKey(periodId));

            return nodeValues == null ? this.nodeValues.Where(n => n.NodeId == nodeId && n.PeriodId == periodId).ToList() : nodeValues.Where(n => n.NodeId == nodeId && n.PeriodId == periodId).ToList();
        }

        #endregion

        #region recalculation models
        /// <summary>
        /// Create a Recalculation model when a new adjustment item is added into an ajustment
        /// </summary>
        public async Task<RecalculationModel> GetRecalculationModelAsync(AdjustmentItemAddModel adjustmentItem, Adjustment adjustment)
        {
            return await AddAdjustmentCalculationModel(adjustmentItem, adjustment);
        }

        /// <summary>
        /// Create a Recalculation model when an adjustment item is updated
        /// </summary>
        public async Task<RecalculationModel> GetRecalculationModelAsync(
            AdjustmentItemViewModel updatedIem, AdjustmentItem originalItem, Adjustment adjustment)
        {
            return await UpdateAdjustmentCalculationModel(updatedIem, originalItem, adjustment);
        }

        /// <summary>
        /// Create a Recalculation model when an adjustment is deleted and adjustment items of this adjustment are also deleted
        /// </summary>
        public async Task<RecalculationModel> GetRecalculationModelAsync(AdjustmentItem originalItem, Adjustment adjustment, int referencePeriodId, CompanyType companyType, string userId)
        {
            return await CreateDeleteAdjustmentCalculationModelAsync(originalItem, referencePeriodId, companyType, userId, adjustment);
        }
        /// <summary>
        /// Create a Recalculation model when an Adjustment is deleted 
        /// </summary>
        public async Task<RecalculationModel> GetRecalculationModelAsync(
            List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems,
            CompanyType companyType, string userId, int referencePeriodId, bool checkToDeleteFormulas = false)
        {
            // First throws on an empty list. Period and company come from the first adjustment
            // only, so all adjustments are expected to share them.
            var periodId = adjustments.First().PeriodId;

            var recalculationModel = new RecalculationModel
            {
                PeriodId = periodId,
                ReferencePeriod = referencePeriodId,
                CompanyId = adjustments.First().CreatedByCategoryId,
                CompanyType = companyType,
                UserId = userId
            };

            var treeIds = adjustments.Select(a => a.TreeId).Distinct().ToList();
            var treeList = await treeSet.Where(n => treeIds.Contains(n.Id) && n.PeriodId == periodId).Select(n => n.TreeType).ToListAsync();
            // The same affected node list instance is given to every tree model built below, so
            // changing one model's ModifiedNodes changes them all.
            var affectedNodes = adjustmentItems.Select(i => i.NodeId).Distinct().ToList();
            // Formula deletions are collected only on request, from every item, whatever its tree.
            if (checkToDeleteFormulas)
                recalculationModel.FormulasToDelete.AddRange(adjustmentItems.SelectMany(i => BuildNodeFormulaModels(mapper.Map<AdjustmentItemViewModel>(i))));

            foreach (var adjustment in adjustments)
            {
                // When the adjustment's tree type is not among the types found for the period,
                // FirstOrDefault yields the enum's default value, and the switch decides from
                // that. One tree model is added per adjustment, so several adjustments on one tree
                // add several models.
                var type = treeList.FirstOrDefault(t => t == adjustment.TreeType);
                switch (type)
                {
                    case TreeType.TrialBalance:
                        var trialBalanceTreeRecalculation = new TreeRecalculationModel
                        {
                            TreeType = TreeType.TrialBalance,
                            TreeId = adjustment.TreeId
                        };
                        trialBalanceTreeRecalculation.ModifiedNodes = affectedNodes;
                        recalculationModel.TreeRecalculationModels.Add(trialBalanceTreeRecalculation);
                        break;
                    case TreeType.Adjustment:
                        var adjustmentTreeRecalculation = new TreeRecalculationModel
                        {
                            TreeType = TreeType.Adjustment,
                            TreeId = adjustment.TreeId,
                            ModifiedNodes = affectedNodes
                        };
                        recalculationModel.TreeRecalculationModels.Add(adjustmentTreeRecalculation);
                        break;
                    default:
                        break;
                }
            }
            return recalculationModel;
        }

        /// <summary>
        /// Create a Recalculation model when nodes are updated
        /// </summary>
        public RecalculationModel GetRecalculationModelAsync(List<NodeUpdateModel> updatedNodes, NodeEditModel updateModel)
        {
            // A single node carrying a formula turns on the loop check, the graph update and the
            // before-step capture for the whole batch.
            var isFormula = updatedNodes.Any(n => !string.IsNullOrEmpty(n.Formula));
            var treeType = treeSet.Where(n => n.Id == updateModel.TreeId && n.PeriodId == updateModel.PeriodId).Select(n => n.TreeType).FirstOrDefault();
            // FirstOrDefault on an empty list yields null, and reading CreatedByCategoryId from it
            // throws, so at least one updated node is required. Its category stands for the whole
            // batch.
            var createdByCategoryId = updatedNodes.FirstOrDefault().CreatedByCategoryId;
            var recalculationModel = new RecalculationModel
            {
                PeriodId = updateModel.PeriodId,
                ReferencePeriod = updateModel.ReferencePeriod,
                CompanyId = updateModel.CompanyId,
                CompanyType = updateModel.CompanyType,
                UserId = updateModel.UserId,
                ShouldCheckForLoop = isFormula,
                ShouldUpdateGraph = isFormula,
                ShouldGetCalculationStepBefore = isFormula
            };

            // Workings trees get no tree model; their changes reach the model only through
            // UpdateRecalculationModel.
            if (treeType != TreeType.Workings)
            {
                var treeRecalculation = new TreeRecalculationModel
                {
                    TreeType = treeType,
                    TreeId = updateModel.TreeId
                };
                recalculationModel.TreeRecalculationModels.Add(treeRecalculation);
            }
            foreach (var updateNode in updatedNodes)
            {
                // Node is null when NodesToUpdate has no entry with this id, and it is passed on
                // as null.
                var node = updateModel.NodesToUpdate.FirstOrDefault(n => n.Id == updateNode.Id);
                UpdateRecalculationModel(recalculationModel, updateNode, node, updateModel.CompanyType, createdByCategoryId, updateModel.TreeId);
            }
            return recalculationModel;
        }

        /// <summary>
        /// Create a Recalculation model when updating nodes of a tree through moveNode action
        /// </summary>
        public async Task<RecalculationModel> GetRecalculationModelAsync(int childNodeId, int newParentId, int periodId, int referencePeriodId, int companyId, CompanyType companyType)
        {
            var parentNode = await GetNodeAsync(newParentId, periodId);
            // A null parentNode throws here, so the new parent must exist in the period.
            var treeType = await treeSet.Where(n => n.Id == parentNode.RootId && n.PeriodId == periodId).Select(n => n.TreeType).FirstOrDefaultAsync();
            var recalculationModel = new RecalculationModel
            {
                PeriodId = periodId,
                ReferencePeriod = referencePeriodId,
                CompanyId = companyId,
                CompanyType = companyType,
                ShouldCheckForLoop = true,
                ShouldUpdateGraph = true,
                ShouldGetCalculationStepBefore = true
            };
            var treeRecalculation = new TreeRecalculationModel
            {
                TreeType = treeType,
                TreeId = parentNode.RootId.GetValueOrDefault()
            };
            recalculationModel.TreeRecalculationModels.Add(treeRecalculation);

            switch (treeType)
            {
                case TreeType.TrialBalance:
                    // In a trial balance tree both the moved node and its new parent are marked
                    // modified; an adjustment tree marks only the new parent, and other tree types
                    // mark nothing.
                    treeRecalculation.ModifiedNodes = new List<int> { childNodeId, newParentId };
                    break;
                case TreeType.Adjustment:
                    treeRecalculation.ModifiedNodes = new List<int> { newParentId };
                    break;
                default:
                    break;
            }
            return recalculationModel;
        }
        #endregion
    }
}
