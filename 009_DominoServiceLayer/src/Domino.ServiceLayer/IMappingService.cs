/*
 * Defines the contract for mapping work scoped to a period. It covers linking balance-sheet data
 * and tree nodes to nodes, applying and rolling back mapping rules, keeping histories and
 * templates, and copying these between periods. Many members take a period id together with a
 * tree, sheet or company id. Several members chain by type, where one returns exactly what another
 * accepts. Several actions also sit beside a check that takes the same model and returns an
 * ErrorMessage or MappingResultMessage. RemoveDuplicatedMappings is the only member returning a
 * Task; all others are synchronous.
 */
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public interface IMappingService
    {

        /// <summary>
        /// PrepareTreeForBalanceSheetMapping
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        MappingTreeRootModel PrepareTreeForBalanceSheetMapping(MappingTreeFilterModel model);

        /// <summary>
        /// CheckToPostBalanceSheetMapping
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        ErrorMessage CheckToPostBalanceSheetMapping(MappingDataAddModel model);

        /// <summary>
        /// AutoSetMapping
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        bool AutoSetMapping(MappingDataAddModel model);

        /// <summary>
        /// MapDataFilterBy
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        PageModel<BalanceDataTemp> MapDataFilterBy(MappingDataFilterModel model);

        /// <summary>
        /// MapCollectionData
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        List<BalanceDataTemp> MapCollectionData(MappingDataCollectionModel model);
        /// <summary>
        /// SetBalanceSheetMapping
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        MappingResponseModel SetBalanceSheetMapping(MappingDataAddModel model);

        /// <summary>
        /// SetMappingTemplate
        /// </summary>
        /// <param name="model"></param>
        void SetMappingTemplate(MappingDataAddModel model);

        /// <summary>
        /// AutoCompleteBalanceSheetMappings
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        bool AutoCompleteBalanceSheetMappings(MappingDataAddModel model);

        /// <summary>
        /// GetMappedDataToCancel
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        List<string> GetMappedDataToCancel(MappingDataDeleteModel model);

        /// <summary>
        /// IsCancellationAllowed
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        ErrorMessage IsCancellationAllowed(MappingDataDeleteModel model);

        /// <summary>
        /// CancelBalanceSheetMapping
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        bool CancelBalanceSheetMapping(MappingDataDeleteModel model);

        /// <summary>
        /// DeleteBalanceSheetMappings
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="balanceSheetId"></param>
        void DeleteBalanceSheetMappings(int periodId, int balanceSheetId);

        /// <summary>
        /// GetCanceledBalanceDataList
        /// </summary>
        /// <param name="balanceSheetId"></param>
        /// <param name="codes"></param>
        /// <returns></returns>
        List<BalanceDataTemp> GetCanceledBalanceDataList(int balanceSheetId, List<string> codes);

        /// <summary>
        /// RemoveMappingTemplate
        /// </summary>
        /// <param name="model"></param>
        void RemoveMappingTemplate(MappingDataDeleteModel model);

        /// <summary>
        /// Accepts a list of MappingResultEffectModel plus a period. GetTreesWithFiles returns a
        /// list of that same type for a period and company, so its output can be passed straight in
        /// here.
        /// </summary>
        MappingResultItems GetMappingResultItems(List<MappingResultEffectModel> model, int periodId);

        /// <summary>
        /// The returned Task has to be awaited or otherwise observed for a caller to know when
        /// removal has finished and to see any exception it raised. Tree, balance sheet and period
        /// together form the key.
        /// </summary>
        Task RemoveDuplicatedMappings(int treeId, int balanceSheetId, int periodId);

        /// <summary>
        /// Takes tree and sheet as SelectItem values instead of bare ids. It answers with the same
        /// MappingResultMessage type that the set, check and cancel members below return, so
        /// callers handle one result shape.
        /// </summary>
        MappingResultMessage MappingResultValidate(SelectItem tree, SelectItem sheet, int periodId);

        /// <summary>
        /// Set, check and cancel of a mapping result all take a single MappingResultRequirements,
        /// so one prepared model can drive each of the three calls.
        /// </summary>
        MappingResultMessage SetMappingResult(MappingResultRequirements model);

        MappingResultMessage CheckMappingResult(MappingResultRequirements model);

        MappingResultMessage CancelMappingResult(MappingResultRequirements model);

        void RemoveBalanceReports(int periodId, int treeId);

        /// <summary>
        /// Returns the same ResponseWithPriorityModel&lt;RuleViewModel&gt; type that
        /// IMappingRuleService.FillResponseModel fills, so a priority change reaches the caller in
        /// the shape used for rule lists.
        /// </summary>
        ResponseWithPriorityModel<RuleViewModel> IncreaseOrDecreasePriority(ChangePriorityModel model);

        RulePreviewOutputModel GetMappingRulePreview(RulePreviewModel model);

        ReturnModel<string> GetMappingRuleReports(ExcelGenerateModel model);

        ErrorMessage CheckBeforeApplyMappingRule(RuleApplyModel model);

        /// <summary>
        /// The RuleMatchGroup items inside this response match the list type
        /// SetApplyMappingRulesHistory accepts, together with the same RuleApplyModel.
        /// </summary>
        ResponseModel<RuleMatchGroup> ApplyMappingRules(RuleApplyModel model);

        List<MappingHistory> SetApplyMappingRulesHistory(List<RuleMatchGroup> ruleMatchGroups, RuleApplyModel model );

        /// <summary>
        /// The tuple pairs an ErrorMessage with a separate bool, so a caller has to read both parts
        /// rather than the message alone.
        /// </summary>
        Tuple<ErrorMessage, bool> CheckBeforeRollbackMappingRule(RuleApplyModel model);

        void RollbackMappingRules(RuleApplyModel model);

        List<int> GetGeneratedNodesForMapping(RuleApplyModel model);

        /// <summary>
        /// Shares its name with the overload below. This one is keyed by a RuleApplyModel and
        /// returns a List&lt;MappingHistory&gt;, while the other returns nothing.
        /// </summary>
        List<MappingHistory> DeleteApplyMappingRulesHistory(RuleApplyModel model);

        /// <summary>
        /// Reports back only through the out parameter isBuiltNode, which every implementation must
        /// assign before returning.
        /// </summary>
        void DeleteApplyMappingRulesHistory(MappingDataDeleteModel model, List<int> balanceIdList, out bool isBuiltNode);

        /// <summary>
        /// The result is lists of ints keyed by ApplyState, the exact type the second
        /// ResetMappingRulesLastApplyState overload takes.
        /// </summary>
        Dictionary<ApplyState, List<int>> GetLastApplyStateOfMappingRules(List<MappingHistory> mappingHistories);

        /// <summary>
        /// Applies one ApplyState to a whole id list, whereas the overload below accepts a
        /// different state for each group of ids.
        /// </summary>
        void ResetMappingRulesLastApplyState(int periodId, int treeId, int balanceSheetId, List<int> mappingRuleIdList, ApplyState applyState);

        void ResetMappingRulesLastApplyState(int periodId, int treeId, int balanceSheetId,
            Dictionary<ApplyState, List<int>> lastApplyStates);

        /// <summary>
        /// The period-copy members each take source and destination periods plus excludedNodes. The
        /// template copy further down takes no userId, unlike this one and CopyPeriodNodeMappings.
        /// </summary>
        void CopyPeriodMappingRules(int sourcePeriodId, int destinationPeriodId, string userId, List<int> excludedNodes);

        /// <summary>
        /// Returns two lists side by side, integers and string codes, in one call.
        /// </summary>
        Tuple<List<int>, List<string>> FindMappedCodesByRule(MappingDataDeleteModel model);

        BalanceDataPageModel SetMappingInfoForBalanceSheet(BalanceDataFilterModel model, List<BalanceDataMappingModel> balanceDataList);

        List<MappingTreeViewModel> GetRefreshedMappingNodes(List<int> nodeIdList, int periodId, int treeId, int balanceSheetId);



        MappingTreeRootModel PrepareSourceTreeForTreeMapping(MappingTreeFilterModel model);

        MappingTreeRootModel PrepareDestinationTreeForTreeMapping(MappingTreeFilterModel model);

        void FixIncompleteBranchMappings(int periodId, int treeId);

        void SetTreeMapping(MappingDataAddModel model);

        List<int> GetSourceNodesToCancelMapping(MappingDataDeleteModel model);

        void CancelTreeMapping(MappingDataDeleteModel model);

        List<MappingTreeViewModel> GetNodeMappingsToDisplay(int periodId, int treeId, int nodeId);

        /// <summary>
        /// showMapped must be given; keepMasters may be omitted and then counts as false.
        /// </summary>
        List<MappingTreeViewModel> GetRemainedSourceNodesToDisplay(int periodId, int treeId, List<int> mappedNodes, bool showMapped, bool keepMasters = false);

        ErrorMessage CheckToPostTreeMapping(MappingDataAddModel model);

        /// <summary>
        /// First link of a chain: the nodes returned here feed GetNodeMappingDestinationNodes as
        /// sourceLeaves, and both lists then go to SetAutoNodeMapping along with the same add
        /// model.
        /// </summary>
        List<NodeViewModel> GetNodeMappingSourceNodes(MappingDataAddModel model);

        List<NodeViewModel> GetNodeMappingDestinationNodes(MappingDataAddModel model, List<NodeViewModel> sourceLeaves);

        ErrorMessage SetAutoNodeMapping(List<NodeViewModel> sourceNodes, List<NodeViewModel> destinationNodes,
            MappingDataAddModel model);

        /// <summary>
        /// Builds histories from an add model without taking any store parameter. The resulting
        /// list is the type SetNodeMappingHistories accepts, so building and saving are two
        /// separate calls.
        /// </summary>
        List<NodeMappingHistory> BuildNodeMappingHistory(MappingDataAddModel model);

        void SetNodeMappingHistories(List<NodeMappingHistory> histories);

        void DeleteNodeMappingHistories(MappingDataDeleteModel model);

        ReturnModel<string> GetNodeMappingReport(int periodId, int treeId, int companyId, CompanyType companyType);

        List<MappingTreeViewModel> DecorateConsolidationNodes(List<MappingTreeViewModel> nodes, SearchTreeViewModel model);

        /// <summary>
        /// leavesUnderNode defaults to null, so callers may leave it out and implementations have
        /// to handle the null case.
        /// </summary>
        List<int> GetMappedNodesUnderDestinationNode(int periodId, int treeId, int companyId, int destinationNode,
            List<int> leavesUnderNode = null);

        void CopyPeriodNodeMappings(int sourcePeriodId, int destinationPeriodId, string userId, List<int> excludedNodes);

        MappingDataAddModel AutoSetNodeMappingBasedOnParentMapping(int treeId, int periodId, List<int> newNodes);

        /// <summary>
        /// The tuple holds a delete model and an add model, the types CancelTreeMapping and
        /// SetTreeMapping take respectively.
        /// </summary>
        Tuple<MappingDataDeleteModel, MappingDataAddModel> ChangeNodeMappingBasedOnParentMapping(int treeId, int periodId, List<int> nodeIdList);

        List<int> GetEffectedFilesForTree(int treeId, int periodId);

        /// <summary>
        /// Same tree and period keys as the member above; one gives the id list, this one only its
        /// count.
        /// </summary>
        int CountEffectedFilesForTree(int treeId, int periodId);

        List<Mapping> GetMappingsOnNode(int treeId, int balanceSheetId, int periodId, int nodeId);

        List<Mapping> GetAllMappingsOnNodes(int treeId, int periodId, int balanceSheetId, List<int> nodeIdList);

        ErrorMessage FindTreesWithoutMappingResult(int periodId, int companyId);

        List<MappedFileModel> GetMappedFilesInPeriod(int periodId);

        List<int> GetTreesWithEffectedFile(int periodId);

        PageModel<MappingRuleViewModel> GetSubstituteNodes(MappingRuleFilterModel model);

        ErrorMessage SubstitudeNodeValidation(MappingRuleAddModel model);

        ResponseModel<MappingRuleViewModel> AddSubstituteNode(MappingRuleAddModel model);

        ResponseModel<MappingRuleViewModel> EditSubstituteNode(MappingRuleAddModel model);

        void DeleteSubstituteNodes(List<int> idList);

        void DeleteNodeTemplates(int treeId, List<int> nodeIdList, int periodId);

        void CopyPeriodMappingTemplate(int sourcePeriodId, int destinationPeriodId, List<int> excludedNodes);

        /// <summary>
        /// Returns nothing for the given period, sheet and tree. RecalculateMappingResult below
        /// needs a CompanyType as well and reports through an ErrorMessage.
        /// </summary>
        void ResetMappingResultToZero(int periodId, int sheetId, int treeId);

        ErrorMessage RecalculateMappingResult(int periodId, int sheetId, int treeId, CompanyType companyType);

        ErrorMessage CheckBalancesheetEffected(int balanceSheetId);

        /// <summary>
        /// Same keys as the member below; one answers with a single bool, the other with a list of
        /// strings.
        /// </summary>
        bool IsAnyMappingOnTreeBranch(int periodId,int treeId, List<int> nodeIdList);

        List<string> GetMappingOnTreeBranch(int periodId, int treeId, List<int> nodeIdList);

        bool HasEffectedFile(int periodId);

        void FillMappedFilesForTrees(int periodId, List<TreeWithDependentsSelectItem> trees);

        List<MappingResultEffectModel> GetTreesWithFiles(int periodId, int companyId);

        /// <summary>
        /// Checks a list of string codes against one period and sheet, returning one ErrorMessage
        /// for the whole list rather than one per code.
        /// </summary>
        ErrorMessage CheckMappingTemplates(List<string> codes, int periodId, int sheetId);
    }
}
