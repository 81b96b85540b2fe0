using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public interface ITreeService
    {
        /// <summary>
        /// Save all node formulas to re-save in new DataBase structure.
        /// </summary>
        void ReformatNodeFormulas();

        /// <summary>
        /// Check the tree model before update.
        /// </summary>
        /// <param name="model">Model of the tree to update.</param>
        /// <returns>A list of errors.</returns>
        List<ErrorMessage> CheckBeforeUpdateTree(TreeViewModel model, int periodId);
        
        /// <summary>
        /// Check Existance of Node's Code by periodId
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool IsNodeCodeUnique(int periodId, int id, string value);

        /// <summary>
        /// Validate the tree model before create.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        List<ErrorMessage> ValidateModelBeforeCreate(TreeAddModel model);

        /// <summary>
        /// Get trees list 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        PageModel<TreeViewModel> GetTreeListToShow(TreeFilterModel model);

        /// <summary>
        /// Check Existance of Tree's Name by periodId
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool IsTreeNameUnique(int periodId, int id, string value);

        /// <summary>
        /// Create a new tree by the model.
        /// </summary>
        /// <param name="model">Model for tree to create.</param>
        /// <returns>Response model of tree create.</returns>
        ResponseModel<TreeViewModel> TreeCreate(TreeAddModel model, int periodId);

        /// <summary>
        /// Modify a tree by the model.
        /// </summary>
        /// <param name="model">Model for tree to update.</param>
        /// <returns>Response model of tree update.</returns>
        ResponseModel<TreeViewModel> TreeUpdate(TreeViewModel model, int periodId, int companyId, string userId);

        /// <summary>
        /// Complete the main updating of tree entity if the publish flag is true.
        /// </summary>
        /// <param name="updatedTree">Model for tree to update.</param>
        void TreeUpdatePublish(TreeViewModel updatedTree, int periodId);

        /// <summary>
        /// Check whether the tree can be deleted.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        ErrorMessage CheckBeforeDeleteTree(int id, int periodId, bool companyIsOwner, int companyId, CompanyType companyType);

        /// <summary>
        /// Delete an existing tree by id.
        /// </summary>
        /// <param name="treeId">Id of the tree to remove.</param>
        void TreeDelete(int treeId, int periodId, bool shouldDeleteForDescendents, bool companyIsOwner, int companyId, string userId);

        /// <summary>
        /// Get a tree by Id.
        /// </summary>
        /// <param name="id">Id of an tree to view.</param>
        /// <returns>A tree.</returns>
        T GetTree<T>(int id, int periodId);

        /// <summary>
        /// Get the type of a tree.
        /// </summary>
        /// <param name="id">Id of an tree to view.</param>
        /// <returns>Type of an tree.</returns>
        TreeType GetTreeType(int id, int periodId);

        /// <summary>
        /// Get currency type of tree (Income, Balance, Whole or Other).
        /// </summary>
        /// <param name="id">Id of a tree to view.</param>
        /// <returns>currency type of a tree.</returns>
        CurrencyType GetTreeCurrencyType(int id, int periodId);

        /// <summary>
        /// Get trees by Id.
        /// </summary>
        /// <param name="idList">Id list of trees to view.</param>
        /// <param name="periodId">Period whose trees to filter.</param>
        /// <returns>A tree list.</returns>
        List<T> GetTreesByIdList<T>(List<int> idList, int periodId);


        /// <summary>
        /// Get available trees root based on model (tree's type, flow account type, ...).
        /// </summary>
        /// <param name="model">Filter model for filtering trees.</param>
        /// <returns>A tree list.</returns>
        List<T> AvailableTreeRoots<T>(TreeRootFilterModel model) where T : class;

        /// <summary>
        /// Get fiscal group trees defined for a company.
        /// </summary>
        /// <param name="companyId">Id of the company, which include the trees.</param>
        /// <param name="periodId">Period whose fiscal group trees to filter.</param>
        /// <returns>A tree list joined with its group tree.</returns>
        List<TreeTinyViewModel> GetMappingFiscalTrees(int companyId, int periodId);

        /// <summary>
        /// Get and calculate the levels of each not-virtual tree of the company.
        /// </summary>
        /// <param name="companyId">The owner of the trees.</param>
        /// <param name="periodId">The period the trees are belonged to.</param>
        /// <returns></returns>
        List<TreeWithLevelModel> GetMappingTreeLevels(int companyId, int periodId);

        /// <summary>
        /// Informs wether the mapping button should be shown or not.
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        bool IsMappingEnabled(int companyId, int periodId);

        /// <summary>
        /// Informs wether the mapping is enabled for the mathcing trees or not.
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        Dictionary<int, bool> GetMappingEnableState(int companyId, int periodId);

        /// <summary>
        /// Create tree's exist state in user's settings.
        /// </summary>
        /// <param name="model"></param>
        void SetTreeChangeLog(TreeChangeLogModel model);

        /// <summary>
        /// Compare fiscal group tree in different time during last action on period and its group tree
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        TreeDiffModel GetTreeVersions(TreeDiffFilterModel model);

        /// <summary>
        /// Check this tree is not newly created in the period and the user didn't use 
        /// the sync functionality for the first time.
        /// </summary>
        /// <param name="treeId"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        bool IsNewTree(int treeId, int periodId);

        /// <summary>
        /// Check if this sync is the first time in current period and then prepare the system for syncing.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        ErrorMessage HandleNewTree(TreeSyncModel model);

        /// <summary>
        /// Make all changes of the corresponding version comparison data ready to sync. 
        /// This update is base on fiscal or group tree.
        /// </summary>
        /// <param name="model"></param>
        void PrepareModelToSyncTree(TreeSyncModel model);

        /// <summary>
        /// Validate being new tree and check all changes are valid to sync.
        /// </summary>
        /// <param name="model">All changes models prepared to add, edit or delete used for syncing.</param>
        /// <returns></returns>
        List<ErrorMessage> ValidateTreeChangesToSync(TreeSyncModel model);

        /// <summary>
        /// Update tree node and other tree associations to fiscal tree version and its nodes version.
        /// </summary>
        /// <param name="model"></param>
        TreeSyncResponse SyncTree(TreeSyncModel model);

        /// <summary>
        /// Check all varients are valid to restore tree.
        /// </summary>
        /// <param name="model">All changes models prepared to add, edit or delete used for syncing.</param>
        /// <returns></returns>
        List<ErrorMessage> ValidateTreeChangesToRestore(TreeSyncModel model);

        /// <summary>
        /// Restore selected nodes that are not equal to the group node 
        /// </summary>
        /// <param name="model"></param>
        TreeSyncResponse RestoreTree(TreeSyncModel model);

        /// <summary>
        /// Check wether there are some tree version which are empty are inherited
        /// from group tree or are different from the previous period.
        /// </summary>
        /// <param name="treeId"></param>
        /// <param name="periodId"></param>
        bool HasGroupTreeVersionChanged(int treeId, int periodId);

        /// <summary>
        /// Copy all trees from period shared with group.
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="companyId"></param>
        /// <param name="userId"></param>
        void CopyPeriodReferenceTrees(int periodId, int companyId, string userId);

        /// <summary>
        /// Copy all company trees created by it in period.
        /// </summary>
        /// <param name="sourcePeriodId"></param>
        /// <param name="destinationPeriodId"></param>
        /// <param name="companyId"></param>
        /// <param name="userId"></param>
        void CopyPrivateTrees(int sourcePeriodId, int destinationPeriodId, int companyId, string userId);

        /// <summary>
        /// Copy all company trees inherited from group in which this company is subscribed.
        /// </summary>
        /// <param name="sourcePeriodId"></param>
        /// <param name="destinationPeriodId"></param>
        /// <param name="companyId"></param>
        /// <param name="userId"></param>
        void CopyInheritedTrees(int sourcePeriodId, int destinationPeriodId, int companyId, string userId);

        /// <summary>
        /// Get all trees and nodes user has selected to exclude from the copy process
        /// </summary>
        /// <param name="sourcePeriodId"></param>
        /// <param name="destinationPeriodId"></param>
        /// <returns></returns>
        Tuple<List<int>, List<SelectItem>> GetCopyExclusions(int sourcePeriodId, int destinationPeriodId);

        /// <summary>
        /// Seperate formulas, which should be copied from Destination Period, based on the userSelection
        /// </summary>
        /// <param name="formulaModels"></param>
        /// <param name="excludedNodes"></param>
        /// <param name="companyType"></param>
        /// <returns></returns>
        Tuple<List<int>, List<SelectItem>> GetFormulasWithExcludedNodes(List<NodeFormulaModel> formulaModels, List<SelectItem> excludedNodes, CompanyType companyType);
    
        /// <summary>
        /// Get tree nodes based on filters and pageing.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        NodePageModel NodeFilterBy(NodeFilterModel model);

        /// <summary>
        /// Get all tree nodes based on filters and paging.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        List<NodeViewModel> GeTFlatTreeNodes(SearchTreeViewModel model);

        /// <summary>
        /// Get all tree nodes.
        /// </summary>
        /// <param name="treeId"></param>
        /// <returns></returns>
        List<NodeViewModel> GetFlatTreeNodes(int treeId, int periodId, int companyId, CompanyType companyType, bool fillChildren = false);

        /// <summary>
        /// Get Tree root or children.
        /// </summary>
        /// <param name="model">Search conditions.</param>
        /// <returns>A tree list</returns>
        List<T> GetMasterBranches<T>(SearchTreeViewModel model);

        /// <summary>
        /// Get a node by id
        /// </summary>
        /// <param name="id">Id of the node.</param>
        /// <returns>A node model.</returns>
        NodeViewModel GetNode(int id, int periodId);

        /// <summary>
        /// Get a node by code
        /// </summary>
        /// <param name="code">Code of the node.</param>
        /// <returns>A node model.</returns>
        NodeViewModel GetNode(string code, int periodId);

        /// <summary>
        /// Get tree nodes by a list of ids.
        /// </summary>
        /// <param name="idList">Id of the node list.</param>
        /// <param name="toDisplay">Whether the node should be shown in tooltip.</param>
        /// <returns>A tree node list.</returns>
        List<NodeViewModel> GetNodesByIdList(List<int> idList, int periodId, bool withValue = false, bool toDisplay = false);

        /// <summary>
        /// Get tree nodes by a list of codes.
        /// </summary>
        /// <param name="codeList">Code of the node list.</param>
        /// <returns>A tree node list.</returns>
        List<NodeViewModel> GetNodesByCodeList(List<string> codeList, int periodId);

        /// <summary>
        /// Get the direct parent of node
        /// </summary>
        /// <param name="childId"></param>
        /// <param name="periodId"></param>
        /// <param name="withPath"></param>
        /// <param name="pathWithRoot"></param>
        /// <returns></returns>
        NodeViewModel GetParentOfNode(int childId, int periodId, bool withPath = false, bool pathWithRoot = false);

        /// <summary>
        /// Get all children of parent node.
        /// </summary>
        /// <param name="parentId">Id of the parent node.</param>
        /// <param name="justLeaves">Whether we only want leave children or not?</param>
        /// <returns>An id list.</returns>
        List<int> GetNodeChildrenIdList(int parentId, int periodId, bool justLeaves = false);

        /// <summary>
        /// Get all tree nodes to the bottom level.
        /// </summary>
        /// <param name="nodeId">Parent node Id.</param>
        /// <param name="justLeaves">Whether to get all nodes in the branch or just the leaf nodes.</param>
        /// <returns>A node list.</returns>
        List<NodeViewModel> GetNodeDescendents(int nodeId, int periodId, bool justLeaves = false);

        /// <summary>
        /// Get all tree nodes to the bottom level.
        /// </summary>
        /// <param name="nodeId">Parent node Id.</param>
        /// <param name="justLeaves">Whether to get all nodes in the branch or just the leaf nodes.</param>
        /// <returns>A node Id list.</returns>
        List<int> GetNodeDescendentIdList(int nodeId, int periodId, bool justLeaves = false);

        /// <summary>
        /// Get all tree nodes to the bottom level.
        /// </summary>
        /// <param name="branches">List of parent node Ids.</param>
        /// <param name="toDisplay">Whether the node should be shown in tooltip.</param>
        /// <returns>A node list.</returns>
        List<NodeViewModel> GetNodesDescendents(List<int> branches, int periodId, bool withValue, bool toDisplay);

        /// <summary>
        /// Get all tree nodes to the bottom level.
        /// </summary>
        /// <param name="branches">List of parent node Ids.</param>
        /// <param name="justLeaves">Whether to get all nodes in the branch or just the leaf nodes.</param>
        /// <returns>A node Id list.</returns>
        List<int> GetNodesDescendentIdList(List<int> branches, int periodId, bool justLeaves = false);
        /// <summary>
        /// Get the next to type list.
        /// </summary>
        /// <param name="model">Node type and input type list.</param>
        /// <returns>Nodes with simillar name and type with input list.</returns>
        List<NodeShowModel> GetNodesWithSimilarName(NodeAutoCompleteModel model);

        /// <summary>
        /// Complete hierarchy from root of a node and Get all tree nodes to the bottom level.
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="periodId"></param>
        /// <param name="includePath"></param>
        /// <param name="includeRootPath"></param>
        /// <param name="buildStructure"></param>
        /// <returns></returns>
        List<T> GetConsolidateBranch<T>(int parentId, int periodId, bool includePath = false, bool includeRootPath = true, bool buildStructure = true);

        /// <summary>
        /// Get list of selected nodes and their descendents for eachcompany
        /// </summary>
        /// <param name="nodeIdList"></param>
        /// <param name="periodId"></param>
        /// <param name="consolidatedCompany"></param>
        /// <returns></returns>
        List<NodeCompanyBind> GetConsolidateNodesDescendnets(List<int> nodeIdList, int periodId, int consolidatedCompany);

        /// <summary>
        /// Get path of list of node for important remark
        /// </summary>
        /// <param name="nodeIdList"></param>
        /// <param name="withRoot"></param>
        /// <returns></returns>
        List<NodePathViewModel> GetPathOfNodes(List<int> nodeIdList, bool withRoot, int periodId);
        /// <summary>
        /// Task-returning form of GetPathOfNodes with the same parameters in the same order.
        /// periodId comes last here, after withRoot, not straight after the ids as in most members.
        /// Keep both signatures in step so a call can move between them unchanged.
        /// </summary>
        Task<List<NodePathViewModel>> GetPathOfNodesAsync(List<int> nodeIdList, bool withRoot, int periodId);
        /// <summary>
        /// Calculate formula of nodes and Refresh their nodes values in all trees in which there doesn't exist any consolidated company
        /// </summary>
        /// <param name="valueUpdates"></param>
        void RefreshNodeValues(List<SelectItem> valueUpdates, int periodId, int companyId, CompanyType companyType, int treeId);

        /// <summary>
        /// Refresh group node of nodes on passed tree and project on the others trees
        /// </summary>
        /// <param name="nodeIdList"></param>
        /// <param name="treeId"></param>
        /// <param name="periodId"></param>
        void CalculateGroupNodeAncestors(List<int> nodeIdList, int treeId, int periodId);

        /// <summary>
        /// Copy all nodes values from source to destination period with some filters.
        /// </summary>
        /// <param name="destinationPeriodId"></param>
        /// <param name="companyId"></param>
        /// <param name="removeDestValues">Whether to remove values of the destination period.</param>
        void CopyNodeValues(int sourcePeriodId, int destinationPeriodId, int companyId, bool removeDestValues);

        /// <summary>
        /// Copy all nodes formulas from source to destination period with some filters.
        /// </summary>
        /// <param name="destinationPeriodId"></param>
        /// <param name="removeDestFormulas">Whether to remove formulas of the destination period.</param>
        /// <param name="excludedFormulas"></param>
        void CopyNodeFormulas(int sourcePeriodId, int destinationPeriodId, bool removeDestFormulas, List<SelectItem> excludedFormulas);

        /// <summary>
        /// Initialize the info to update for this call.
        /// </summary>
        /// <returns></returns>
        void ExtractInfoToUpdate(NodeEditModel model);

        /// <summary>
        /// Complete the remained properties to update the node before database submission.
        /// </summary>
        List<NodeUpdateModel> CompleteNodesToUpdate(NodeEditModel model);

        /// <summary>
        /// Validate the node before database submission.
        /// </summary>
        /// <param name="nodes">Node list for validation.</param>
        /// <returns>Error list of nodes are invalid</returns>
        List<NodeErrorMessage> ValidateNodesToUpdate(NodeEditModel model, List<NodeUpdateModel> nodes);

        /// <summary>
        /// Insert nodes on database.
        /// </summary>
        /// <param name="nodesToInsert">Node list for insert.</param>
        /// <param name="treeId">The tree Containing the nodes.</param>
        /// <param name="errors">List of made errors.</param>
        /// <returns>Inserted node ids</returns>
        List<int> InsertNodes(List<NodeUpdateModel> nodesToInsert, int periodId, int treeId, List<NodeErrorMessage> errors);

        /// <summary>
        /// Edit nodes on database.
        /// </summary>
        /// <param name="nodes">Node list for update.</param>
        /// <param name="model">Save and/or update info for nodes.</param>
        /// <param name="errors">List of made errors.</param>
        /// <returns>Updated node ids</returns>
        List<int> UpdateNodes(List<NodeUpdateModel> nodes, NodeEditModel model, 
            List<NodeErrorMessage> errors);

        /// <summary>
        /// Edit node value on database.
        /// </summary>
        /// <param name="nodes">Node list for update.</param>
        /// <param name="model">Save and/or update info for nodes.</param>
        /// <param name="errors">List of made errors.</param>
        /// <returns>Updated node ids</returns>
        List<int> UpdateNodeValues(List<NodeUpdateModel> nodes, NodeEditModel model, List<NodeErrorMessage> errors);

        /// <summary>
        /// Edit node formula on database.
        /// </summary>
        /// <param name="nodes">Node list for update.</param>
        /// <param name="model">Save and/or update info for nodes.</param>
        /// <param name="errors">List of made errors.</param>
        /// <returns>Updated node ids</returns>
        List<int> UpdateNodeFormula(List<NodeUpdateModel> nodes, NodeEditModel model, List<NodeErrorMessage> errors);

        /// <summary>
        /// validation before change type
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="periodId"></param>
        ErrorMessage CheckBeforeChangeNodeType(int nodeId, int periodId, CompanyType companyType, int companyId);

        /// <summary>
        /// Change the type of a node.
        /// </summary>
        /// <param name="nodeId">Id of the node to update.</param>
        /// <returns>A list of updated node ids.</returns>
        List<int> ChangeNodeType(int nodeId, NodeType nodeType, int periodId);

        /// <summary>
        /// Check user selection for nodes to remove is valid or not.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="candidateNodes"></param>
        ErrorMessage CheckNodesToDelete(NodeDeleteModel model, List<NodeViewModel> candidateNodes);

        /// <summary>
        /// Delete all systematicly generated nodes, which are connected to selected node for delete
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Tuple<List<int>, ErrorMessage> CheckSystematicNodesToRemove(NodeDeleteModel model);

        /// <summary>
        /// Remove empty group nodes
        /// </summary>
        /// <param name="idList"></param>
        /// <param name="periodId"></param>
        void RemoveGroupNodes(List<int> idList, int periodId);

        /// <summary>
        /// Get of the nodes to copy.
        /// </summary>
        /// <param name="model">Model of nodes to copy.</param>
        /// <returns>A node list.</returns>
        List<NodeViewModel> GetNodesToCopy(NodePasteModel model);

        /// <summary>
        /// Check user pasted nodes are valid or not.
        /// </summary>
        /// <param name="nodesToCopy"></param>
        /// <returns></returns>
        ErrorMessage CheckNodesToCopy(NodePasteModel model, List<NodeViewModel> nodesToCopy);

        /// <summary>
        /// Copy all of the nodes under a tree which are including some specified nodes.
        /// </summary>
        /// <param name="model">Model for nodes to copy.</param>
        /// <param name="selectedNodes"></param>
        /// <returns>Id list of all nodes to paste.</returns>
        List<int> CopyNodeGroups(NodePasteModel model, List<NodeViewModel> selectedNodes);

        /// <summary>
        /// refresh Data of updated node data and it's scope
        /// </summary>
        /// <param name="model"></param>
        /// <returns>Id List of Updated Nodes</returns>
        List<NodeRefreshModel> GetRefreshedNodes(GetRefreshedNodesModel model);

        /// <summary>
        /// Constructing Response model and fill it's required properties.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="refreshedNodes"></param>
        /// <param name="nodes"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        NodeEditResponseModel BuildResponseModel(NodeEditModel model, List<int> refreshedNodes, List<NodeUpdateModel> nodes, List<NodeErrorMessage> errors);

        /// <summary>
        /// Get major of tree value
        /// if it's not refreshed do it
        /// </summary>
        /// <param name="treeId"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        string GetRefreshedTreeValue(int treeId, int periodId);

        /// <summary>
        /// Export the tree to an Excel file.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        ReturnModel<string> GetTreeExcel(TreeExcelInfo model);

        /// <summary>
        /// Complete some property of nodes info in import
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        void CompeleteImportNodeValueModel(TreeExcelImportModel model);

        /// <summary>
        /// Validate date in context and extend validation of the uploaded file 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        ErrorMessage ValidationBeforeImportNodeValues(TreeExcelImportModel model);

        /// <summary>
        /// Read node values from uploaded file of user and prepare them to insert to database.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Tuple<List<NodeExcelRow>, ErrorMessage> MakeNodeValuesReadyToImport(TreeExcelImportModel model);

        /// <summary>
        /// save Extracted values in database
        /// just for isEditable nodes
        /// </summary>
        /// <param name="model"></param>
        /// <param name="nodes"></param>
        void ImportNodeValues(TreeExcelImportModel model, List<NodeExcelRow> nodes);

        /// <summary>
        /// Get Ancestors of the nodes
        /// </summary>
        /// <param name="descendents"></param>
        /// <param name="periodId"></param>
        /// <param name="toDisplay">Whether the node should be shown in tooltip.</param>
        /// <returns></returns>
        List<NodeViewModel> GetAncestorsWithChildren(List<int> descendents, int periodId, bool toDisplay);

        /// <summary>
        /// Get node Ancestors by PeriodId
        /// </summary>
        /// <param name="descendents"></param>
        /// <param name="periodId"></param>
        /// <param name="toDisplay">Whether the node should be shown in tooltip.</param>
        /// <returns>node list</returns>
        List<NodeViewModel> GetNodeAncestors(List<int> descendents, int periodId, bool toDisplay);

        /// <summary>
        /// Check whether the node has children 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="periodId"></param>
        /// <returns>bool</returns>
        bool NodeIsParent(int id, int periodId);

        /// <summary>
        /// Gets the trees in the period with incomplete balance mapping.
        /// </summary>
        /// <param name="periodId"></param>
        /// <returns></returns>
        List<SelectItem> GetTreesWithIncompleteMapping(int periodId);

        /// <summary>
        /// Get nodes which are not existed in the period with same code as the nodes of current period.
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="currentPeriodId"></param>
        /// <param name="currentNodes"></param>
        /// <returns></returns>
        List<CommonSelectItem<string>> GetNotExistedNodesInPeriod(int periodId, int currentPeriodId, List<string> currentNodes);

        /// <summary>
        /// Create and insert leaves for automatic balance sheet mapping.
        /// </summary>
        /// <param name="missingNodes"></param>
        void CreateLeavesForAutoMapping(List<Tuple<RuleBalanceDataGroup, NodeViewModel>> missingNodes, int periodId);

        /// <summary>
        /// Check node changes are valid and there are not any node with NoType.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        ErrorMessage CheckBeforeCut(NodePasteModel model);

        /// <summary>
        /// Cut all nodes in model from their place and relocate them under new parent. 
        /// </summary>
        /// <param name="model"></param>
        /// <returns>List of all cut node ids</returns>
        List<int> CutNodes(NodePasteModel model);

        /// <summary>
        /// Complete processInput with treeIds and nodeIds which exist for formulas with balance or cashflow account type
        /// </summary>
        /// <param name="model"></param>
        /// <param name="processUpdateModel"></param>
        void GetNodeDependencies(NodeDeleteModel model, ProcessingUpdateModel processUpdateModel);

        /// <summary>
        /// Get nodes and Trees of formula and complete required model for description
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="companyType"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        List<FormulaTooltipModel> GetNodeFormulaDescription(string formula, CompanyType companyType, int periodId, int referencePeriod);

        /// <summary>
        /// The only member taking a list of ConsolidatedPeriod domain objects rather than view
        /// models. Because no using for that namespace appears in this file, the DomainClasses
        /// prefix is needed. It resolves to Domino.DomainClasses by searching outward from
        /// Domino.ServiceLayer.
        /// </summary>
        NodeValuePageModel GetNodeValueParts(NodeValueFilterModel filterModel, List<DomainClasses.ConsolidatedPeriod> periods);


        /// <summary>
        /// Based on new value added for balance code nodes some cashflow nodes value must heve changes in other periods
        /// </summary>
        /// <param name="nodeIdList"></param>
        Dictionary<int, List<int>> RefreshCashFlowNodeValueInOtherPeriods(List<int> nodeIdList, int treeId, int periodId, int companyId, CompanyType companyType);

        /// <summary>
        /// Recalculate cash-flow node value of all periods
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="treeId"></param>
        void RefreshCashFlowNodeValue(int periodId, int treeId, List<int> nodeIdList);


        /// <summary>
        /// Recalculate and Return value of all cashflow nodes of a periods, which the user have access
        /// </summary>
        /// <param name="periodId"></param>
        List<ValueConnection> RecalculateAllCashFlowNodes(int periodId);

        /// <summary>
        /// Get list of node codes and their respective values
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        Dictionary<string, string> GetNodesValueByCodes(List<KeyValuePair<string, string>> codes, int periodId, CompanyType companyType, bool accountingValue = false, int consolidatedPeriod = 0,bool signed= false);

        /// <summary>
        /// Returns nothing. Any value computed here can reach the caller only through the
        /// NodeCalculationOption objects passed in or through stored state, so the caller must keep
        /// its own reference to that list.
        /// </summary>
        void GetNodeValuesForReportTemplate(List<NodeCalculationOption> calculationModels, CompanyType currentCompanyType);

        /// <summary>
        /// Arguments run treeId, nodeId, periodId, while RefreshCashFlowNodeValue takes periodId,
        /// treeId. All are int, so a swapped order compiles and silently asks for the wrong data.
        /// </summary>
        LeafMappingDataModel GetCashFlowNodeValue(int treeId, int nodeId, int periodId);

        /// <summary>
        /// Calculate and return value of formula assigned to company
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        decimal? CalculateCompanyFormula(string formula, int periodId, AccountType destAccountType = AccountType.Account_Definite);

        /// <summary>
        /// Calculate value of an auto-calculated adjustment item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="periodId"></param>
        /// <param name="destinationAccountType"></param>
        /// <returns></returns>
        decimal CalculateAutoAdjustmentItemValue(AutoItemValueRequirement item, int periodId, AccountType destinationAccountType);

        /// <summary>
        /// Collect trees, companies, periods and refrenced node codes which refrenced in the custom formula for specified adjustment item
        /// </summary>
        /// <param name="adjustmentItemId"></param>
        /// <param name="companyType"></param>
        /// <param name="referencePeriod"></param>
        /// <returns></returns>
        AutoItemValueRequirement GetRequirements(int adjustmentItemId, CompanyType companyType, int referencePeriod, DomainClasses.AdjustmentItem item = null);

        /// <summary>
        /// Synchronous form of RefreshMappingNodeFlowsAsync, taking the identical
        /// WorksheetUpdateModel.
        /// </summary>
        void RefreshMappingNodeFlows(WorksheetUpdateModel model);

        /// <summary>
        /// Task-returning form of RefreshMappingNodeFlows. A change to either signature needs the
        /// same change to the other to keep them interchangeable.
        /// </summary>
        Task RefreshMappingNodeFlowsAsync(WorksheetUpdateModel model);

        /// <summary>
        /// companyId comes before periodId here, while TreeUpdate and CopyPeriodReferenceTrees put
        /// periodId first. Both are int, so swapping them compiles.
        /// </summary>
        void RefreshWorksheetFlow(List<BalanceReportChangeModel> changeModels, int companyId, int periodId, string userId, CompanyType companyType);

        /// <summary>
        /// Complete and return the settings of trees
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="sourcePeriodId"></param>
        /// <param name="shouldUpdate"></param>
        void InitializeTreeSetting(int periodId, int sourcePeriodId, bool shouldUpdate = false);

        /// <summary>
        /// Overload of InitializeTreeSetting(int, int, bool). An int never converts implicitly to
        /// bool, so the two never clash. InitializeTreeSetting(5, 3) binds to the other overload
        /// with shouldUpdate false, while InitializeTreeSetting(5, true, 3) binds here.
        /// </summary>
        void InitializeTreeSetting(int periodId, bool isRootGroup, int referencePeriod);

        /// <summary>
        /// Copy setting of all trees of a period from another draft period.
        /// </summary>
        /// <param name="destinationPeriodId"></param>
        /// <param name="sourcePeriodId"></param>
        void CopyTreeSettings(int destinationPeriodId, int sourcePeriodId);

        /// <summary>
        /// Return tree settings of company in the period for report-filter.
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="companyId"></param>
        /// <param name="isRootGroup"></param>
        /// <returns></returns>
        Task<TreeSettingModel> GetTreeSettingsAsync(int periodId, int companyId, bool isRootGroup, int referencePerid);

        /// <summary>
        /// Check the validity and prepare model to edit the trees settings.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task PrepareTreeSettingsToEditAsync(TreeSettingPutModel model);
        /// <summary>
        /// Shares the TreeSettingPutModel with PrepareTreeSettingsToEditAsync and
        /// PutTreeSettingAsync. Prepare returns a bare Task, so whatever it sets up can reach this
        /// validation only through that shared model or stored state. The result is a
        /// CommonResponse, not the ErrorMessage list PutTreeSettingAsync returns.
        /// </summary>
        Task<CommonResponse> ValidateTreeSettingsToEditAsync(TreeSettingPutModel model);

        /// <summary>
        /// Update the changes of group trees settings across company periods.
        /// </summary>
        /// <param name="model"></param>
        Task<List<ErrorMessage>> PutTreeSettingAsync(TreeSettingPutModel model);

        /// <summary>
        /// Validate user input before applying reset mode in the consolidated branch per companies
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        ErrorMessage ValidateConsolidationBranchToReset(ConsolidationNodeResetModel model);

        /// <summary>
        /// Reformula nodes in the selected consoldation branches besauce of applying revert mode 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<ErrorMessage> ResetConsolidationBranchesToSetting(ConsolidationNodeResetModel model);

        /// <summary>
        /// Create excel file which has all companies usage in consolidate branches in comparing to the previous
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="companyIdList"></param>
        /// <param name="referencePeriod"></param>
        /// <returns></returns>
        Task<ReturnModel<string>> GetConsolidatedNodesUsageExcel(int periodId, List<int> companyIdList, int referencePeriod);
    }
}
