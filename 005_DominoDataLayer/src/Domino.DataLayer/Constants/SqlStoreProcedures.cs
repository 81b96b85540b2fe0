/*
 * Gathers the schema-qualified names of the dbo stored procedures the data layer calls, grouped in
 * regions for trees, tree checks, worksheets, node data, cache feeds, adjustments, periods,
 * formulas, dynamic tables, workbooks and mappings. Each value is the exact bracketed name, so it
 * can be passed wherever a procedure name is taken, for example as the procedureName argument of
 * the IUnitOfWork CallProcedure overloads. Because these are const, the compiler copies each
 * string into every assembly that uses it, so changing a value here needs those callers rebuilt.
 */
namespace Domino.DataLayer.Constants
{
    public static class SqlStoreProcedures
    {
        #region [ Tree ]

        public const string SpGenerateNewIdCode = "[dbo].[SP_GenerateNewIdCode]";
        public const string SpCreateTreeTable = "[dbo].[SP_CreateTreeTable]";
        /// <summary>
        /// Prefix casing varies between Sp_ and SP_ across this class, so any ordinal string
        /// comparison against these values must match the casing exactly as written.
        /// </summary>
        public const string SpNodeCrud = "[dbo].[Sp_NodeCrud]";
        public const string SpGetHierarchy = "[dbo].[SP_GetHierarchy]";
        public const string SpGetNodes = "[dbo].[Sp_GetNodes]";
        public const string SpGetCompleteTree = "[dbo].[Sp_GetCompleteTree]";
        /// <summary>
        /// Constant names do not always mirror procedure names: this one calls SP_GetPathNodes, and
        /// SpGetTreeList below calls SP_FilterTreeRoots, so trace a call into the database by the
        /// string value, not by the constant name.
        /// </summary>
        public const string SpGetNodePath = "[dbo].[SP_GetPathNodes]";
        public const string SpGetRefreshedNodes = "[dbo].[SP_GetRefreshedNodes]";
        public const string SpGetConsolidatedNodesDescendent = "[dbo].[SP_GetConsolidatedNodesDescendent]";
        public const string SpGetTreeList = "[dbo].[SP_FilterTreeRoots]";
        public const string SpGetTreeDifferences = "[dbo].[SP_GetTreeDifferences]";
        public const string SpGetTreeChangeCount = "[dbo].[SP_GetTreeChangeCount]";
        public const string SpRemoveNodeFromTreeChangeLogState = "[dbo].[SP_RemoveNodeFromTreeChangeLogState]";
        public const string SpGetPeriodNodeCodes = "[dbo].[SP_GetPeriodNodeCodes]";

        #endregion

        #region [ Validation Checks on Tree ]

        /// <summary>
        /// Several checks here resolve to procedures named by possibility rather than by timing,
        /// e.g. SpCheckNodeBeforeDelete calls SP_CheckNodeDeletePossibility.
        /// </summary>
        public const string SpChecksOnTree = "[dbo].[Sp_ChecksOnTree]";
        public const string SpCheckNodeDependencies = "[dbo].[SP_CheckNodeDependencies]";
        public const string SpCheckNodeBeforeDelete = "[dbo].[SP_CheckNodeDeletePossibility]";
        public const string SpCheckTreeBeforeDelete = "[dbo].[SP_CheckTreeDeletePossibility]";
        public const string SpCheckConsolidatedNodeBeforeDelete = "[dbo].[SP_CheckConsolidationCompanyDeletePossibility]";
        public const string SpCheckNodeBeforeAccountTypeChange = "[dbo].[SP_CheckNodeAccountTypeChangePossibility]";
        /// <summary>
        /// Despite the Get in the constant name, the target procedure is
        /// SP_ReportConsolidatedNodesDependencies.
        /// </summary>
        public const string SpGetConsolidatedNodesDependencies = "[dbo].[SP_ReportConsolidatedNodesDependencies]";
        public const string SpGetNodesUpdateChain = "[dbo].[SP_FindGroupNodesUpdateChain]";
        public const string SpGetOwnershipUpdateChain = "[dbo].[SP_GetUpdateChainAfterOwnershipChange]";
        public const string SpGetMappingResultUpdateChain = "[dbo].[SP_GetUpdateChainAfterMappingResultChange]";
        /// <summary>
        /// This region also holds procedures that integrate, update and recalculate, not only
        /// checks, such as the node value update and the cash-flow recalculation below.
        /// </summary>
        public const string SpIntegrateSubTrees = "[dbo].[SP_IntegrateSubTrees]";
        public const string SpIntegrateMappingTrees = "[dbo].[SP_IntegrateMappingTrees]";
        public const string SpUpdateNodeValues = "[dbo].[SP_UpdateNodeValues]";
        public const string SpCalculateNodesAncestors = "[dbo].[SP_CalculateNodeGroupAncestors]";
        public const string SpRefreshCashFlowNodeValues = "[dbo].[SP_RefreshCashFlowNodeValues]";
        public const string SpRecalculateCashFlowTrees = "[dbo].[SP_RecalculateCashFlowTrees]";

        #endregion

        #region [ Worksheet ]

        public const string SpCutNode = "[dbo].[SP_CutNode]";
        /// <summary>
        /// Worksheet queries resolve to level- and destination-based procedures:
        /// SpGetWorksheetNodes calls SP_GetNodesOnLevel and SpFilterWorksheetNodes calls
        /// SP_GetNodesByDestinationNodeId.
        /// </summary>
        public const string SpGetWorksheetNodes = "[dbo].[SP_GetNodesOnLevel]";
        public const string SpFilterWorksheetNodes = "[dbo].[SP_GetNodesByDestinationNodeId]";
        public const string SpRefreshCompanyWorksheetFlow = "[dbo].[SP_RefreshCompanyWorksheetFlow]";
        public const string SpRefreshGroupWorksheetFlow = "[dbo].[SP_RefreshGroupWorksheetFlow]";

        #endregion

        #region [ Data ]

        public const string SpGetNodeValues = "[dbo].[SP_GetNodeValues]";
        public const string SpGetNodeValuesForFormula = "[dbo].[SP_GetNodeValuesForFormulas]";
        public const string SpGetNodeValuesForReportTemplate = "[dbo].[SP_GetNodeValuesForReportTemplate]";
        public const string SpGetNodeValuesAndOwnerships = "[dbo].[SP_GetCurrentValueOfNodesAndOwnerships]";
        public const string SpGetFormulasInPeriod = "[dbo].[SP_GetFormulasInPeriod]";
        public const string SpGetOwnerships = "[dbo].[SP_GetOwnershipsToCheck]";

        #endregion

        #region [ NoSql Stores Procedures ]

        /// <summary>
        /// These are dbo SQL Server procedures like the rest; only the region label mentions NoSql,
        /// and their names say they return data for caching formulas, node values, worksheets and
        /// nodes.
        /// </summary>
        public const string SpGetFormulasToCache = "[dbo].[SP_GetDataForCacheFormulas]";
        public const string SpGetNodeValuesToCache = "[dbo].[SP_GetDataToCacheNodeValues]";
        public const string SpGetWorksheetValuesToCache = "[dbo].[SP_GetDataToCacheWorksheet]";
        public const string SpGetNodesToCache = "[dbo].[SP_GetDataForCacheNodes]";

        #endregion

        #region [ Adjustment ]

        public const string SpAdjustmentsFiltering = "[dbo].[SP_AdjustmentsFiltering]";
        public const string SpAdjustmentItemFiltering = "[dbo].[SP_AdjustmentItemFiltering]";

        #endregion

        #region [ Period ]

        /// <summary>
        /// Copy procedures for a period's trees, mappings, values, formulas, templates,
        /// adjustments, folders, balance sheets and exclusions are listed here; the order of the
        /// constants sets no call order.
        /// </summary>
        public const string SpCopyNewTree = "[dbo].[SP_CopyNewTree]";
        public const string SpCopyReferencePeriodTrees = "[dbo].[SP_CopyPeriodReferenceTrees]";
        public const string SpCopyPeriodMappingTemplate = "[dbo].[SP_CopyPeriodMappingTemplate]";
        public const string SpCopyPeriodNodeMappings = "[dbo].[SP_CopyPeriodNodeMappings]";
        public const string SpCopyPeriodMappingRules = "[dbo].[SP_CopyPeriodMappingRules]";
        public const string SpCopyPeriodPrivateTrees = "[dbo].[SP_CopyPeriodPrivateTrees]";
        public const string SpCopyPeriodInheritedTrees = "[dbo].[SP_CopyPeriodInheritedTrees]";
        public const string SpCopyPeriodNodeValues = "[dbo].[SP_CopyPeriodNodeValues]";
        public const string SpCopyPeriodNodeFormulas = "[dbo].[SP_CopyPeriodNodeFormulas]";
        public const string SpCopyPeriodReportTemplates = "[dbo].[SP_CopyPeriodReportTemplates]";
        public const string SpCopyPeriodAdjustments = "[dbo].[SP_CopyPeriodAdjustments]";
        public const string SpCopyPeriodFolders = "[dbo].[SP_CopyPeriodFolders]";
        public const string SpCopyPeriodBalanceSheets = "[dbo].[SP_CopyPeriodBalanceSheets]";
        public const string SpCopyPeriodExcludedTreeAndNodes = "[dbo].[SP_CopyPeriodExcludedTreeAndNodes]";
        /// <summary>
        /// The constant speaks of removing nodes, while the target procedure,
        /// SP_RemoveUnavailableNodeUsagesInPeriod, speaks of node usages.
        /// </summary>
        public const string SpRemoveUnavailableNodesAfterCopyPeriod = "[dbo].[SP_RemoveUnavailableNodeUsagesInPeriod]";
        /// <summary>
        /// SpPeriodDelete targets SP_PeriodSoftDelete, whose name marks the delete as soft.
        /// </summary>
        public const string SpPeriodDelete = "[dbo].[SP_PeriodSoftDelete]";
        public const string SpDeleteCompanyInformation = "[dbo].[SP_DeleteCompanyInformation]";

        #endregion

        #region [ Formula ]

        /// <summary>
        /// This constant names the wrapper procedure SP_CheckNodeFormulaForLoopWrapper rather than
        /// the loop check itself.
        /// </summary>
        public const string SpCheckFormulasForLoop = "[dbo].[SP_CheckNodeFormulaForLoopWrapper]";
        public const string SpCheckLoopInAddedFormula = "[dbo].[SP_CheckLoopInAddedFormula]";

        #endregion

        #region [ Dynamic Table ]

        public const string SpCheckDynamicTableUsage = "[dbo].[SP_CheckDynamicTableUsage]";

        #endregion

        #region [ Workbook ]

        public const string SpGetPeriodSummary = "[dbo].[SP_GetPeriodSummary]";
        public const string SpGetOwnershipPercentages = "[dbo].[SP_GetOwnershipPercentages]";

        #endregion

        #region [ Mapping ]

        /// <summary>
        /// SpGetMappingBalanceData drops the Get in its target, SP_MappingBalanceData, and
        /// SpGetMappingTreesLevel calls SP_GetMappingTreeLevelList.
        /// </summary>
        public const string SpGetMappingBalanceData = "[dbo].[SP_MappingBalanceData]";
        public const string SpGetMappingTreesLevel = "[dbo].[SP_GetMappingTreeLevelList]";
        public const string SpGetMappedFilesInPeriod = "[dbo].[SP_GetMappedFilesInPeriod]";
        public const string SpGetMappings = "[dbo].[SP_GetMappings]";
        public const string SpGetListOfEntities = "[dbo].[SP_GetListOfEntities]";
        public const string SpRemoveDuplicatedMappings = "[dbo].[SP_RemoveDuplicatedMappings]";
        public const string SpCheckCompanyDependencies = "[dbo].[SP_CheckCompanyDependencies]";
        #endregion
    }
}
