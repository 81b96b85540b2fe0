using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using KeyValuePair = Domino.ViewModels.KeyValuePair;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Node, formula-cache, calculation-graph and recalculation operations.
    /// FindFormulasRecalculationSteps returns Dictionary&lt;int, List&lt;NodeFormulaModel&gt;&gt;,
    /// the same type ApplyRecalculationSteps takes. The graph and recalculation methods share the
    /// Graph&lt;NodeFormulaModel&gt; type.
    /// </summary>
    public interface INodeService
    {
        /// <summary>
        /// AddOrUpdateCachedNodes
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="treeId"></param>
        /// <returns></returns>
        Task AddOrUpdateCachedNodesAsync(int periodId, int? treeId = null);

        /// <summary>
        /// AddOrUpdateCachedFormulas
        /// </summary>
        /// <param name="periodId"></param>
        /// <returns></returns>
        Task AddOrUpdateCachedFormulasAsync(int periodId);

        /// <summary>
        /// GetAllNodesOfPeriodAsync
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="freshList"></param>
        /// <returns></returns>
        Task<List<NodeViewModel>> GetAllNodesOfPeriodAsync(int periodId, bool freshList = false);

        /// <summary>
        /// GetActiveFormulasOfPeriodAsync
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="freshList"></param>
        /// <returns></returns>
        Task<List<NodeFormulaModel>> GetActiveFormulasOfPeriodAsync(int periodId, bool freshList = false);

        /// <summary>
        /// GetNodeAsync
        /// </summary>
        /// <param name="id"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        Task<NodeViewModel> GetNodeAsync(int id, int periodId);

        /// <summary>
        /// GetNodeAsync
        /// </summary>
        /// <param name="code"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        Task<NodeViewModel> GetNodeAsync(string code, int periodId);

        /// <summary>
        /// GetNodesAsync
        /// </summary>
        /// <param name="idList"></param>
        /// <param name="periodId"></param>
        /// <param name="toDisplay"></param>
        /// <returns></returns>
        Task<List<NodeViewModel>> GetNodesAsync(List<int> idList, int periodId, bool toDisplay = false);

        /// <summary>
        /// GetNodesAsync
        /// </summary>
        /// <param name="codeList"></param>
        /// <param name="periodId"></param>
        /// <param name="toDisplay"></param>
        /// <returns></returns>
        Task<List<NodeViewModel>> GetNodesAsync(List<string> codeList, int periodId, bool toDisplay = false);

        /// <summary>
        /// GetUsedValuesInFormulasAsync
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="companyType"></param>
        /// <returns></returns>
        Task<List<KeyValuePair>> GetUsedValuesInFormulasAsync(int periodId, CompanyType companyType);

        /// <summary>
        /// CompareUsedValuesInFormulaAfterOperation
        /// </summary>
        /// <param name="beforeValues"></param>
        /// <param name="afterValues"></param>
        /// <returns></returns>
        List<string> CompareUsedValuesInFormulaAfterOperation(List<KeyValuePair> beforeValues, List<KeyValuePair> afterValues);


        /// <summary>
        /// GetCalculationGraph
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="companyId"></param>
        /// <param name="companyType"></param>
        /// <param name="fresh"></param>
        /// <returns></returns>
        Task<Graph<NodeFormulaModel>> GetCalculationGraph(int periodId,int companyId, CompanyType companyType, bool fresh = false);

        /// <summary>
        /// CheckLoopInGraph
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<List<ErrorMessage>> CheckLoopInGraph(Graph<NodeFormulaModel> graph, RecalculationModel model);

        /// <summary>
        /// UpdateCalculationGraph
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="recalculationModel"></param>
        /// <returns></returns>
        Task UpdateCalculationGraph(Graph<NodeFormulaModel> graph, RecalculationModel recalculationModel);

        
        /// <summary>
        /// FindFormulasRecalculationSteps
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="modifiedKeys"></param>
        /// <param name="companyType"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        Dictionary<int, List<NodeFormulaModel>> FindFormulasRecalculationSteps(Graph<NodeFormulaModel> graph,
            List<string> modifiedKeys, CompanyType companyType, int companyId);

        /// <summary>
        /// ApplyRecalculationSteps
        /// </summary>
        /// <param name="steps"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task ApplyRecalculationSteps(Dictionary<int, List<NodeFormulaModel>> steps, InfoToCalculateModel model);

        /// <summary>
        /// RefreshMappingNodeFlowsAsync
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task RefreshMappingNodeFlowsAsync(WorksheetUpdateModel model);

        /// <summary>
        /// CalculateGroupNodeAncestorsAsync
        /// </summary>
        /// <param name="nodeIdList"></param>
        /// <param name="treeId"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        Task CalculateGroupNodeAncestorsAsync(List<int> nodeIdList, int treeId, int periodId);

        /// <summary>
        /// Parameter order here is (periodId, treeId, nodeIdList), while
        /// CalculateGroupNodeAncestorsAsync takes (nodeIdList, treeId, periodId). Both ids are
        /// plain ints, so swapping periodId and treeId still compiles.
        /// </summary>
        Task RefreshCashFlowNodeValueAsync(int periodId, int treeId, List<int> nodeIdList);

        /// <summary>
        /// GetRecalculationModelAsync
        /// </summary>
        /// <param name="adjustmentItem"></param>
        /// <param name="adjustment"></param>
        /// <returns></returns>
        Task<RecalculationModel> GetRecalculationModelAsync(AdjustmentItemAddModel adjustmentItem, Adjustment adjustment);

        /// <summary>
        /// GetRecalculationModelAsync
        /// </summary>
        /// <param name="updatedIem"></param>
        /// <param name="originalItem"></param>
        /// <param name="adjustment"></param>
        /// <returns></returns>
        Task<RecalculationModel> GetRecalculationModelAsync(AdjustmentItemViewModel updatedIem, AdjustmentItem originalItem, Adjustment adjustment);

        /// <summary>
        /// GetRecalculationModelAsync
        /// </summary>
        /// <param name="originalItem"></param>
        /// <param name="adjustment"></param>
        /// <param name="referencePeriodId"></param>
        /// <param name="companyType"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<RecalculationModel> GetRecalculationModelAsync(AdjustmentItem originalItem, Adjustment adjustment, int referencePeriodId, CompanyType companyType, string userId);

        /// <summary>
        /// GetRecalculationModelAsync
        /// </summary>
        /// <param name="adjustments"></param>
        /// <param name="adjustmentItems"></param>
        /// <param name="companyType"></param>
        /// <param name="userId"></param>
        /// <param name="referencePeriodId"></param>
        /// <param name="checkToDeleteFormulas"></param>
        /// <returns></returns>
        Task<RecalculationModel> GetRecalculationModelAsync(List<Adjustment> adjustments,
            List<AdjustmentItem> adjustmentItems, CompanyType companyType, string userId, int referencePeriodId, bool checkToDeleteFormulas = false);

        /// <summary>
        /// GetRecalculationModelAsync
        /// </summary>
        /// <param name="updatedNodes"></param>
        /// <param name="updateModel"></param>
        /// <returns></returns>
        RecalculationModel GetRecalculationModelAsync(List<NodeUpdateModel> updatedNodes, NodeEditModel updateModel);

        /// <summary>
        /// GetRecalculationModelAsync
        /// </summary>
        /// <param name="childNodeId"></param>
        /// <param name="newParentId"></param>
        /// <param name="periodId"></param>
        /// <param name="referencePeriodId"></param>
        /// <param name="companyId"></param>
        /// <param name="companyType"></param>
        /// <returns></returns>
        Task<RecalculationModel> GetRecalculationModelAsync(int childNodeId, int newParentId, int periodId, int referencePeriodId, int companyId, CompanyType companyType);

        /// <summary>
        /// KeyValuePair is fully qualified because this file aliases KeyValuePair to
        /// Domino.ViewModels.KeyValuePair. Unlike the childNodeId/newParentId overload, this one
        /// also takes treeId.
        /// </summary>
        Task<RecalculationModel> GetRecalculationModelAsync(List<System.Collections.Generic.KeyValuePair<int, int>> nodesAndParents, int periodId, int referencePeriodId, int companyId, CompanyType companyType,int treeId);

        /// <summary>
        /// CompleteRecalculationModelByVarianceItem
        /// </summary>
        /// <param name="model"></param>
        /// <param name="varianceItem"></param>
        /// <param name="siblings"></param>
        /// <param name="updatedSiblings"></param>
        /// <param name="toDeleteFormula"></param>
        /// <returns></returns>
        Task CompleteRecalculationModelByVarianceItem(RecalculationModel model, AdjustmentItem varianceItem,
            List<AdjustmentItem> siblings, List<AdjustmentItemViewModel> updatedSiblings,
            bool? toDeleteFormula = null);

        /// <summary>
        /// Overload resolution picks this one when the second argument is a List&lt;Adjustment&gt;
        /// rather than an AdjustmentItem. Here toDeleteFormula is a required bool with no null
        /// state, unlike the optional bool? on the other overload.
        /// </summary>
        Task CompleteRecalculationModelByVarianceItem(RecalculationModel model, List<Adjustment> adjustments,
            List<AdjustmentItem> siblings, List<AdjustmentItem> updatedItems,
            bool toDeleteFormula);

        /// <summary>
        /// RecalculateVarianceAdjustmentItem
        /// </summary>
        /// <param name="targetItem"></param>
        /// <param name="adjustmentItems"></param>
        /// <param name="node"></param>
        void RecalculateVarianceAdjustmentItem(AdjustmentItem targetItem, List<AdjustmentItem> adjustmentItems, NodeViewModel node);

        /// <summary>
        /// BuildNodeFormulaModelFromVarianceAdjustmentItem
        /// </summary>
        /// <param name="adjustmentItem"></param>
        /// <param name="effectiveSiblings"></param>
        /// <returns></returns>
        Task<NodeFormulaModel> BuildNodeFormulaModelFromVarianceAdjustmentItem(AdjustmentItemAddModel adjustmentItem,
            List<AdjustmentItemViewModel> effectiveSiblings);

        /// <summary>
        /// BuildFormulaKeys
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="companyId"></param>
        /// <param name="companyType"></param>
        /// <param name="nodeIdList"></param>
        /// <returns></returns>
        Task<List<string>> BuildFormulaKeys(int periodId, int companyId, CompanyType companyType, List<int> nodeIdList);

        /// <summary>
        /// GetPathOfNodesAsync
        /// </summary>
        /// <param name="nodeIdList"></param>
        /// <param name="withRoot"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        Task<List<NodePathViewModel>> GetPathOfNodesAsync(List<int> nodeIdList, bool withRoot, int periodId);

    }
}
