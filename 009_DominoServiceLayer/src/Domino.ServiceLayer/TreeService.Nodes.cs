/*
 * Node-level operations of the tree service: reading branches, inserting and copying node groups,
 * rebuilding refreshed nodes for the client, and preparing a tree sync. Most methods read nodes
 * through the SpGetNodes or SpNodeCrud procedures on unitOfWork and turn the rows into view models
 * with mapper. Flat node lists are shaped into branches with GenerateBranches or GenerateBranch.
 * Several methods call helpers such as GetNode, GetTree and GetFlatTreeNodes, so they share the
 * period-scoped data those helpers read.
 */
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// شاخه ها، درج، رونوشت و بازخوانی گره ها (اعضایی از ITreeService)
    /// </summary>
    public partial class TreeService : ITreeService
    {
        #region [ Branches ]

        public List<T> GetMasterBranches<T>(SearchTreeViewModel model)
        {
            // If HasItems reports no nodes, an empty list is returned and the mapper is skipped.
            var nodes = GeTFlatTreeNodes(model);
            if (!nodes.HasItems())
                return new List<T>();

            return mapper.Map<List<T>>(nodes.GenerateBranches());
        }

        public List<T> GetConsolidateBranch<T>(int parentId, int periodId, bool includePath = false, bool includeRootPath = true, bool buildStructure = true)
        {
            // The procedure also returns the parent row, and it is filtered out here, so the
            // result holds only what lies below parentId.
            var nodes = unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.ConsolidationBranch,
                    PeriodId = periodId,
                    SingleNode = parentId
                }).Where(n => n.Id != parentId).ToList();

            if (!nodes.HasItems())
                return new List<T>();

            // When neither paths nor a structure are wanted, the parent is never loaded and the
            // flat rows are returned as they are.
            if (!includePath && !buildStructure)
                return mapper.Map<List<T>>(nodes);

            var parent = GetNode(parentId, periodId);
            // If the parent can't be found in the period, the flat rows are returned and both the
            // path and the structure steps are skipped.
            if (parent == null)
                return mapper.Map<List<T>>(nodes);

            if (includePath)
            {
                // The parent's path is set first, so SetPathOfNodes can build each node's path
                // from it.
                parent.Path = GetPathOfNodes(new List<int> { parentId }, includeRootPath, periodId).FirstOrDefault()?.Path;
                nodes.SetPathOfNodes(parent);
            }

            if (!buildStructure)
                return mapper.Map<List<T>>(nodes);

            // Only the parent's children are mapped, so the parent itself is left out of the
            // returned tree.
            return mapper.Map<List<T>>(parent.GenerateBranch(nodes).Children);
        }

        public List<NodeShowModel> GetNodesWithSimilarName(NodeAutoCompleteModel model)
        {
            // The search is scoped to ParentId when it is positive, otherwise to TreeId; for
            // example, ParentId 0 with TreeId 12 searches under node 12.
            var nodes = unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.NodesWithSimilarName,
                    PeriodId = model.PeriodId,
                    SingleNode = model.ParentId > 0 ? model.ParentId : model.TreeId,
                    SearchKey = model.SearchKey
                }).ToList();

            return mapper.Map<List<NodeShowModel>>(nodes);
        }

        #endregion

        #region [ Insert and Copy ]

        public List<int> InsertNodes(List<NodeUpdateModel> nodesToInsert, int periodId, int treeId, List<NodeErrorMessage> errors)
        {
            if (!nodesToInsert.HasItems())
                return new List<int>();

            var nodes = new List<NodeUpdateModel>();
            // Each given node is followed by its whole subtree, so the procedure receives every
            // level in one flat list.
            nodesToInsert.ForEach(n =>
            {
                nodes.Add(n);
                nodes.AddRange(n.Descendents());
            });

            // Distinct drops repeated entries under the type's default equality before they become
            // DbNode rows.
            var dbNodes = mapper.Map<List<DbNode>>(nodes.Distinct().ToList());

            return unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud,
                new SpNodeCrudInput
                {
                    ActionType = NodeActionType.Insert,
                    PeriodId = periodId,
                    TreeId = treeId,
                    Nodes = dbNodes
                }).ToList();
        }

        public List<int> CopyNodeGroups(NodePasteModel model, List<NodeViewModel> selectedNodes)
        {
            // When the target is the tree itself, the tree record is mapped to a node, so the tree
            // root can act as the new parent.
            var newParent = model.NewParentId == model.TreeId
                ? mapper.Map<NodeViewModel>(GetTree<TreeViewModel>(model.TreeId, model.PeriodId))
                : GetNode(model.NewParentId, model.PeriodId);

            var selectedIds = selectedNodes.Select(n => n.Id).ToList();
            var nodesToCopy = new List<NodeViewModel>(selectedNodes);
            // Descendants that were also selected are skipped, so each node is in nodesToCopy only
            // once.
            nodesToCopy.AddRange(GetNodesDescendents(selectedIds, model.PeriodId, false, false)
                .Where(n => !selectedIds.Contains(n.Id)));

            var tree = GetTree(model.TreeId, model.PeriodId);
            var newIdentities = GenerateNodeCodes(nodesToCopy.Count, tree.Pattern);
            // Codes must be available for every copied node; if fewer are generated, nothing is
            // inserted and an empty list is returned.
            if (newIdentities.Count < nodesToCopy.Count)
                return new List<int>();

            var copiedNodes = new List<NodeViewModel>();
            // Only the top nodes of the selection are walked, meaning nodes whose parent is not
            // selected. For example, if A and its child B are both selected, only A starts a
            // branch, and B is copied inside A's subtree. A null ParentId counts as 0.
            foreach (var branch in selectedNodes.Where(n => !selectedIds.Contains(n.ParentId.GetValueOrDefault())))
            {
                copiedNodes.AddRange(MapCopiedTree(branch, newParent, nodesToCopy, newIdentities));
            }

            unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud,
                new SpNodeCrudInput
                {
                    ActionType = NodeActionType.Insert,
                    PeriodId = model.PeriodId,
                    TreeId = model.TreeId,
                    CompanyId = model.CompanyId,
                    UserId = model.UserId,
                    Nodes = mapper.Map<List<DbNode>>(copiedNodes)
                }).ToList();

            // The ids in copiedNodes, plus the target parent, are what the caller should refresh;
            // the procedure's own result is not used.
            var refreshedNodes = copiedNodes.Select(n => n.Id).ToList();
            refreshedNodes.Add(newParent.Id);
            return refreshedNodes;
        }

        #endregion

        #region [ Refresh ]

        public List<NodeRefreshModel> GetRefreshedNodes(GetRefreshedNodesModel model)
        {
            var nodes = LoadRefreshedNodes(model);

            // Formula codes are taken from the loaded nodes first, so the nodes they refer to can
            // be fetched for the period before the formulas are shown.
            nodes = nodes.PrepareNodeFormulasToDisplay(
                    GetNodesByCodeList(nodes.ExtractFormulaCodes(model.CompanyType), model.PeriodId),
                    model.CompanyType)
                .SetNodeValueToDisplay();

            return mapper.Map<List<NodeRefreshModel>>(nodes);
        }

        public NodeEditResponseModel BuildResponseModel(NodeEditModel model, List<int> refreshedNodes, List<NodeUpdateModel> nodes, List<NodeErrorMessage> errors)
        {
            // The errors are grouped before they are stored; a null list becomes an empty one in
            // the response.
            GroupNodeErrors(errors);

            var response = new NodeEditResponseModel
            {
                NodeErrors = errors ?? new List<NodeErrorMessage>()
            };

            // Models and TreeValue are filled only when there are refreshed ids; otherwise the
            // response carries only the errors.
            if (refreshedNodes.HasItems())
            {
                var refreshed = mapper.Map<List<NodeRefreshModel>>(GetRefreshedNodesForEdit(model, refreshedNodes));

                // گره های تازه را با شناسه سمت کاربر پیوند می دهد
                refreshed.ForEach(r => r.ClientId = nodes?.FirstOrDefault(n => n.Id == r.Id)?.ClientId);
                response.Models = refreshed;
                response.TreeValue = GetRefreshedTreeValue(model.TreeId, model.PeriodId);
            }

            return response;
        }

        #endregion

        #region [ Sync ]

        public void PrepareModelToSyncTree(TreeSyncModel model)
        {
            // GroupPeriodId becomes 0 when the period is not found or has no group period.
            model.GroupPeriodId = periodSet.Where(p => p.Id == model.PeriodId)
                .Select(p => p.GroupPeriod).FirstOrDefault().GetValueOrDefault();

            // A new tree is read from the group period, and an existing one from the company's own
            // period.
            model.Tree = GetTree<TreeViewModel>(model.Id, model.IsNewTree ? model.GroupPeriodId : model.PeriodId);
            model.ReferenceNodes = GetFlatTreeNodes(model.Id, model.GroupPeriodId, model.CompanyId, model.CompanyType);
            // A new tree starts with no current nodes, so every reference node shows up as a
            // difference.
            model.CurrentNodes = model.IsNewTree
                ? new List<NodeViewModel>()
                : GetFlatTreeNodes(model.Id, model.PeriodId, model.CompanyId, model.CompanyType);

            // CategorizeLogs works on Logs, so it has to run after Logs is assigned.
            model.Logs = mapper.Map<List<TreeChangeLogViewModel>>(FindChangeLogs(model.Id, model.PeriodId, model.GroupPeriodId, null));
            model.CategorizeLogs();
        }

        #endregion
    }
}
