using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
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
            if (nodes == null || nodes.Count == 0)
            {
                nodes = await nodeValues
                    .AsNoTracking()
                    .Where(n => n.PeriodId == periodId)
                    .OrderBy(n => n.Node.SortOrder)
                    .ProjectTo<NodeViewModel>(mapper.ConfigurationProvider)
                    .ToListAsync();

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
            if (nodes == null || nodes.Count == 0)
            {
                nodes = await nodeValues
                    .AsNoTracking()
                    .Where(n => n.PeriodId == periodId && !string.IsNullOrEmpty(n.Node.Formula) && n.Node.Node_Node1.Any(n1n => !n1n.Node.IsDeleted && !n1n.Node1.IsDeleted))
                    .OrderBy(n => n.Node.SortOrder)
                    .ProjectTo<NodeFormulaModel>(mapper.ConfigurationProvider)
                    .ToListAsync();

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
            return await nodeValues
                .AsNoTracking()
                .Where(n => n.PeriodId == periodId && n.NodeId == id)
                .ProjectTo<NodeViewModel>(mapper.ConfigurationProvider)
                .FirstOrDefaultAsync();
        }
        /// <summary>
        /// Get node by Code
        /// </summary>
        /// <param name="code">Node Code</param>
        /// <param name="periodId">Account Period ID</param>
        /// <returns>Node Model</returns>
        public async Task<NodeViewModel> GetNodeAsync(string code, int periodId)
        {
            return await nodeValues
                .AsNoTracking()
                .Where(n => n.PeriodId == periodId && n.Node.Code == code)
                .ProjectTo<NodeViewModel>(mapper.ConfigurationProvider)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Get list of nodes based on a list of Ids
        /// </summary>
        /// <param name="periodId">Account Period ID</param>
        /// <param name="toDisplay">If results are meant to be displayed in UI (=true) or used in backend (= false)</param>
        /// <returns>List of node</returns>
        public async Task<List<NodeViewModel>> GetNodesAsync(List<int> idList, int periodId, bool toDisplay = false)
        {
            return await nodeValues
                .AsNoTracking()
                .Where(n => idList.Contains(n.NodeId) && n.PeriodId == periodId)
                .OrderBy(n => n.Node.SortOrder)
                .ProjectTo<NodeViewModel>(mapper.ConfigurationProvider)
                .ToListAsync();
        }
        /// <summary>
        /// Get list of nodes based on a list of codes
        /// </summary>
        /// <param name="periodId">Account Period ID</param>
        /// <param name="toDisplay">If results are meant to be displayed in UI (=true) or used in backend (= false)</param>
        /// <returns>List of node</returns>
        public async Task<List<NodeViewModel>> GetNodesAsync(List<string> codeList, int periodId, bool toDisplay = false)
        {
            return await nodeValues
                .AsNoTracking()
                .Where(n => codeList.Contains(n.Node.Code) && n.PeriodId == periodId)
                .OrderBy(n => n.Node.SortOrder)
                .ProjectTo<NodeViewModel>(mapper.ConfigurationProvider)
                .ToListAsync();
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
            if (!fresh)
                graph = await cacheProvider.GetFromCacheAsync<Graph<NodeFormulaModel>>(CalculationGraphKey(periodId));
            if (graph != null)
                return graph;

            var nodes = await GetActiveFormulasOfPeriodAsync(periodId, fresh);

            graph = new Graph<NodeFormulaModel>();
            await NodesHelper.AddNodesToGraphAsync(nodes, graph, companyId, companyType);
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
                var loopMessage = graph.GetLoopMessage(recalculationModel.CompanyType);
                if (loopMessage != null)
                    return loopMessage;
            }
            if (recalculationModel.ShouldUpdateGraph)
            {
                await UpdateCalculationGraph(graph, recalculationModel);
            }
            return new List<ErrorMessage>();
        }
        /// <summary>
        /// Update all calculation graph
        /// </summary>
        public async Task UpdateCalculationGraph(Graph<NodeFormulaModel> graph, RecalculationModel recalculationModel)
        {
            await cacheProvider.AddOrUpdateCacheAsync(CalculationGraphKey(recalculationModel.PeriodId), graph);
        }


        /// <summary>
        /// Get all used values in the all-workings with a period id
        /// </summary>
        public async Task<List<KeyValuePair>> GetUsedValuesInFormulasAsync(int periodId, CompanyType companyType)
        {
            var usedValues = await unitOfWork.NodeValueRepository.UsedValuesInFormulaAsync(periodId, companyType);

            return usedValues
                .GroupBy(uv => new { uv.Key, uv.Value }, uv => uv.NodeId)
                .Select(g => new KeyValuePair { Key = g.Key.Key, Value = g.Key.Value, NodeIds = g.ToList() })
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
            if (steps.Keys.Count == 0)
                return;

            var nodesToUpdate = new Dictionary<int, double>();
            var treeNodesToUpdate = new Dictionary<int, double>();
            foreach (var step in steps.Keys)
            {
                foreach (var f in steps[step])
                {
                    var result = NCalcToExcelFormula.Evaluate(f.Formula, f.ExcelFormulaReferences, model);
                    if (f.Type == FormulaType.NodeValue)
                        nodesToUpdate.Add(f.Id, result);
                    else if (f.Type == FormulaType.TreeNodeValue)
                    {
                        treeNodesToUpdate.Add(f.Id, result);
                    }
                    else
                        treeNodesToUpdate.Add(f.Id, result);
                }
            }
            var nodeValueUpdate = await nodeValues.Where(nv => nodesToUpdate.Keys.Contains(nv.NodeId) && nv.PeriodId == model.PeriodId).ToListAsync();
            foreach (var nvu in nodeValueUpdate)
            {
                nvu.Value = nodesToUpdate[nvu.NodeId];
            }
            if (treeNodesToUpdate.Count > 0)
            {
                var trees = await unitOfWork.TreeRepository.GetTreesByPeriodIdAsync(model.PeriodId);
                await UpdateWorkingsNodeEntity(trees, treeNodesToUpdate, model.PeriodId);
            }
            await unitOfWork.SaveChangesAsync();

            var nodes = await UpdateCachedNodesValues(model.PeriodId, model.CompanyType);
            var trialBalanceNodes = nodes.Where(n => n.MappingId == CategoryIds.TrialBalance).ToList();
            await cacheProvider.AddOrUpdateCacheAsync(TrialBalanceWorksheetOfPeriodKey(model.PeriodId), trialBalanceNodes);
            if (model.CompanyType == CompanyType.Main)
                return;

            var cor = await NodesReplacementHelper.SpecialCorrectionForAdditionalSubsidiaryNodesAsync(model.PeriodId, model.ReferencePeriod, model.MainCompanyId, cacheProvider, unitOfWork);
            if (cor.Count > 0)
            {
                var treeNodeCorrectionIds = cor.Select(n => n.Id).ToList();
                await unitOfWork.NodeValueRepository.SpecialCorrections(model.PeriodId, model.MainCompanyId, treeNodeCorrectionIds);
            }
            await OperationsOnNodesHelper.UpdateSubsidiaryCachedNodeValuesAsync(model.PeriodId, model.MainCompanyId, cacheProvider);
            var adjustmentWorkingSheetNodes = nodes.Where(n => n.MappingId == CategoryIds.Adjustments).ToList();
            await cacheProvider.AddOrUpdateCacheAsync(AdjustmentsWorksheetOfPeriodKey(model.PeriodId), adjustmentWorkingSheetNodes);
        }
        /// <summary>
        /// Refresh value node flows from processing
        /// </summary>
        public async Task RefreshMappingNodeFlowsAsync(WorksheetUpdateModel model)
        {
            if (!model.RefreshCalculation)
                return;
            var processingNodeFlows = await unitOfWork.NodeValueRepository.WorksheetTransformingNodesHavingFlowsAsync(
                model.PeriodId,
                model.NodeWorksheetProcessingId,
                model.CompanyType);
            await ApplyProcessingNodeFlowsToMappingNodesAsync(processingNodeFlows, model);
        }
        /// <summary>
        /// Calculate group nodes which have the given nodes as ancestors
        /// </summary>
        public async Task CalculateGroupNodeAncestorsAsync(List<int> nodeIdList, int treeId, int periodId)
        {
            await unitOfWork.NodeValueRepository.AncestorGroupNodesAsync(nodeIdList, treeId, periodId);
        }
        /// <summary>
        /// Recalculate cash flow node values, based on formulas coded in Python
        /// </summary>
        public async Task RefreshCashFlowNodeValueAsync(int periodId, int treeId, List<int> nodeIdList)
        {
            var cachedNodes = await cacheProvider.GetFromCacheAsync<List<NodeViewModel>>(NodesOfPeriodKey(periodId));

            var pythonCode = await unitOfWork.NodeRepository.GetPythonCodeAsync(treeId);
            if (string.IsNullOrEmpty(pythonCode))
                return;

            var h = new PythonFormulaHandler(pythonCode, cachedNodes);
            var cashdFlowResult = h.GetCashFlowResult();

            if (cashdFlowResult == null)
                return;

            if (nodeIdList == null)
                nodeIdList = cachedNodes.Where(n => n.TreeId == treeId).Select(n => n.Id).ToList();

            foreach (var nodeId in nodeIdList)
            {
                var node = cashdFlowResult.FirstOrDefault(n => n.ItemId == nodeId);

                if (node != null)
                {
                    var nodeValues = await unitOfWork.GetAll<NodeValue>().Where(n => n.PeriodId == periodId && n.NodeId == nodeId).ToListAsync();

                    if (nodeValues != null && nodeValues.Count > 0)
                        nodeValues[0].Value = node.Value;
                    else
                        this.nodeValues.Add(new NodeValue { NodeId = nodeId, PeriodId = periodId, Value = node.Value });

                    if (node.Value == 0)
                    {
                        var childNodeValues = await unitOfWork.GetAll<NodeValue>().Where(n => n.PeriodId == periodId && n.Node.Node1.Any(nn => nn.Node1.Id == nodeId && nn.NodeId != nodeId)).ToListAsync();
                        childNodeValues.ForEach(cn => { if (cn.Value!= 0.0 && cn.Node.Formula?.IndexOf(NCalcToExcelFormula.FUNC_PREVIOUS) < 0 && cn.Node.Formula?.IndexOf(NCalcToExcelFormula.FUNC_BEGINNING) < 0) {  cn.Value = 0.0; } });
                    }

                }
            }

            await unitOfWork.SaveChangesAsync();

            await UpdateCachedNodesValues(periodId);
        }

        /// <summary>
        /// Get list of cached node values from a given node Id and period ID
        /// </summary>
        public List<NodeValue> GetNodeValue(int nodeId, int periodId)
        {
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
            var treeType = await treeSet.Where(n => n.Id == adjustments.Find(adjustmentItem.AdjustmentId).TreeId && n.PeriodId == adjustment.PeriodId)
                .Select(n => n.TreeType).FirstOrDefaultAsync();
            var recalculationModel = new RecalculationModel
            {
                PeriodId = adjustment.PeriodId,
                ReferencePeriod = adjustment.ReferencePeriod,
                CompanyId = adjustment.CompanyId,
                CompanyType = adjustment.CompanyType
            };
            var treeRecalculationModel = new TreeRecalculationModel
            {
                TreeType = treeType,
                TreeId = adjustment.TreeId
            };
            recalculationModel.TreeRecalculationModels.Add(treeRecalculationModel);
            var affectedNodes = await unitOfWork.NodeRepository.GetAffectedNodesForRecalculationAsync(mapper.Map<List<NodeConstraintModel>>(new List<AdjustmentItemAddModel> { adjustmentItem }));

            switch (treeType)
            {
                case TreeType.TrialBalance:
                    var openingNodes = await SyncOpeningEntitiesHelper.GetOpeningNodeConstraintModelAsync(
                        unitOfWork, cacheProvider, fileStorage, new List<AdjustmentItemAddModel> { adjustmentItem }, affectedNodes);
                    treeRecalculationModel.NodesToRefresh = openingNodes;
                    break;
                case TreeType.Adjustment:
                    treeRecalculationModel.NodesToRefresh = affectedNodes;
                    break;
                default:
                    break;
            }
            return recalculationModel;
        }

        /// <summary>
        /// Create a Recalculation model when an adjustment item is updated
        /// </summary>
        public async Task<RecalculationModel> GetRecalculationModelAsync(
            AdjustmentItemViewModel updatedIem, AdjustmentItem originalItem, Adjustment adjustment)
        {
            var treeType = await treeSet.Where(n => n.Id == adjustments.Find(updatedIem.AdjustmentId).TreeId && n.PeriodId == adjustment.PeriodId).Select(n => n.TreeType).FirstOrDefaultAsync();
            var recalculationModel = new RecalculationModel
            {
                PeriodId = adjustment.PeriodId,
                ReferencePeriod = adjustment.ReferencePeriod,
                CompanyId = adjustment.CompanyId,
                CompanyType = adjustment.CompanyType
            };
            var treeRecalculationModel = new TreeRecalculationModel
            {
                TreeType = treeType,
                TreeId = adjustment.TreeId
            };
            recalculationModel.TreeRecalculationModels.Add(treeRecalculationModel);


            var affectedNodes = await unitOfWork.NodeRepository.GetAffectedNodesForRecalculationAsync(mapper.Map<List<NodeConstraintModel>>(new List<AdjustmentItemViewModel> { updatedIem, mapper.Map<AdjustmentItemViewModel>(originalItem) }));
            switch (treeType)
            {
                case TreeType.TrialBalance:
                    var openingNodes = await SyncOpeningEntitiesHelper.GetOpeningNodeConstraintModelAsync(unitOfWork, cacheProvider, fileStorage, new List<AdjustmentItemViewModel> { updatedIem }, affectedNodes);
                    treeRecalculationModel.NodesToRefresh = openingNodes;
                    break;
                case TreeType.Adjustment:
                    treeRecalculationModel.NodesToRefresh = affectedNodes;
                    break;
                default:
                    break;
            }
            return recalculationModel;
        }

        /// <summary>
        /// Create a Recalculation model when an adjustment is deleted and adjustment items of this adjustment are also deleted
        /// </summary>
        public async Task<RecalculationModel> GetRecalculationModelAsync(AdjustmentItem originalItem, Adjustment adjustment, int referencePeriodId, CompanyType companyType, string userId)
        {
            var treeType = await treeSet.Where(n => n.Id == adjustments.Find(adjustment.Id).TreeId && n.PeriodId == adjustment.PeriodId).Select(n => n.TreeType).FirstOrDefaultAsync();
            var recalculationModel = new RecalculationModel
            {
                PeriodId = adjustment.PeriodId,
                ReferencePeriod = referencePeriodId,
                CompanyId = await unitOfWork.MainCompanyId(),
                CompanyType = companyType,
                UserId = userId
            };
            var treeRecalculationModel = new TreeRecalculationModel
            {
                TreeType = treeType,
                TreeId = adjustment.TreeId
            };
            recalculationModel.TreeRecalculationModels.Add(treeRecalculationModel);
            var affectedNodes = await unitOfWork.NodeRepository.GetAffectedNodesForRecalculationAsync(
                mapper.Map<List<NodeConstraintModel>>(new List<AdjustmentItemViewModel> { mapper.Map<AdjustmentItemViewModel>(originalItem) }));

            switch (treeType)
            {
                case TreeType.TrialBalance:
                    var openingNodes = await SyncOpeningEntitiesHelper.GetOpeningNodeConstraintModelAsync(unitOfWork, cacheProvider, fileStorage,
                        new List<AdjustmentItemViewModel> { mapper.Map<AdjustmentItemViewModel>(originalItem) }, affectedNodes);
                    treeRecalculationModel.NodesToRefresh = openingNodes;
                    break;
                case TreeType.Adjustment:
                    treeRecalculationModel.NodesToRefresh = affectedNodes;
                    break;
                default:
                    break;
            }
            return recalculationModel;
        }
        /// <summary>
        /// Create a Recalculation model when an Adjustment is deleted 
        /// </summary>
        public async Task<RecalculationModel> GetRecalculationModelAsync(
            List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems,
            CompanyType companyType, string userId, int referencePeriodId, bool checkToDeleteFormulas)
        {
            var periodId = adjustments.First().PeriodId;

            var recalculationModel = new RecalculationModel
            {
                PeriodId = periodId,
                ReferencePeriod = referencePeriodId,
                CompanyId = await unitOfWork.MainCompanyId(),
                CompanyType = companyType,
                UserId = userId
            };

            var treeIds = adjustments.Select(a => a.TreeId).Distinct().ToList();
            var treeList = await treeSet.Where(n => treeIds.Contains(n.Id) && n.PeriodId == periodId).Select(n => n.TreeType).ToListAsync();
            var affectedNodes = await unitOfWork.NodeRepository.GetAffectedNodesForRecalculationAsync(mapper.Map<List<NodeConstraintModel>>(adjustmentItems), checkToDeleteFormulas);

            foreach (var adjustment in adjustments)
            {
                var type = treeList.FirstOrDefault(t => t == adjustment.Tree.TreeType);
                switch (type)
                {
                    case TreeType.TrialBalance:
                        var trialBalanceTreeRecalculation = new TreeRecalculationModel
                        {
                            TreeType = TreeType.TrialBalance,
                            TreeId = adjustment.TreeId
                        };
                        var openingNodes = await SyncOpeningEntitiesHelper.GetOpeningNodeConstraintModelAsync(unitOfWork, cacheProvider, fileStorage,
                            mapper.Map<List<AdjustmentItemViewModel>>(adjustmentItems), affectedNodes);
                        trialBalanceTreeRecalculation.NodesToRefresh = openingNodes;
                        recalculationModel.TreeRecalculationModels.Add(trialBalanceTreeRecalculation);
                        break;
                    case TreeType.Adjustment:
                        var adjustmentTreeRecalculation = new TreeRecalculationModel
                        {
                            TreeType = TreeType.Adjustment,
                            TreeId = adjustment.TreeId,
                            NodesToRefresh = affectedNodes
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
            var isFormula = updatedNodes.Any(n => n.IsFormula);
            var treeType = treeSet.Where(n => n.Id == updateModel.TreeId && n.PeriodId == updateModel.PeriodId).Select(n => n.TreeType).FirstOrDefault();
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
            var nodeValue = await nodeValues.Where(n => n.PeriodId == periodId && n.NodeId == newParentId).FirstOrDefaultAsync();
            var treeType = await treeSet.Where(n => n.Id == nodeValue.Node.TreeId && n.PeriodId == periodId).Select(n => n.TreeType).FirstOrDefaultAsync();
            var recalculationModel = new RecalculationModel
            {
                PeriodId = nodeValue.PeriodId,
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
                TreeId = nodeValue.Node.TreeId
            };
            recalculationModel.TreeRecalculationModels.Add(treeRecalculation);
            var parentNode = mapper.Map<NodeViewModel>(nodeValue.Node);
            parentNode.PeriodId = periodId;

            var affectedNodes = await unitOfWork.NodeRepository.GetAffectedNodesForRecalculationAsync(
                    mapper.Map<List<NodeConstraintModel>>(new List<NodeViewModel> { parentNode }));

            var nodes = new List<NodeCorrectionModel>()
            {
                new NodeCorrectionModel{ Id = childNodeId, Value = await unitOfWork.NodeValueRepository.GetNodeValueAsync(periodId, childNodeId), CategoryId = nodeValue.Node.CreatedByCategoryId }
            };

            switch (treeType)
            {
                case TreeType.TrialBalance:
                    var openingNodes = await SyncOpeningEntitiesHelper.GetOpeningNodeConstraintModelAsync(unitOfWork, cacheProvider, fileStorage, nodes,
                        mapper.Map<List<NodeConstraintModel>>(new List<NodeViewModel> { parentNode }));
                    treeRecalculation.NodesToRefresh = openingNodes;
                    break;
                case TreeType.Adjustment:
                    treeRecalculation.NodesToRefresh = affectedNodes;
                    break;
                default:
                    break;
            }
            return recalculationModel;
        }
        #endregion
    }
}
