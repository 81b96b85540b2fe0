/*
 * Reconciles a tree's current node layout with a reference layout, and records the result as
 * change logs and change-log states. BuildTreeChangeLog reads the reference and current nodes from
 * the sync model and loads the parents involved in one call. It flags operator parents, then moves
 * each node whose parent differs under its reference parent through CutNodeInDatabase. The code
 * and name helpers save the reference node's display text for nodes found in both lists. The other
 * methods query, filter and insert change-log and state rows through the unit of work, each
 * limited to one tree and period.
 */
using Domino.DataLayer.Constants;
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DomainClasses;
using Domino.Utility;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Dynamic;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Returns the ids of the moved nodes with a change log model mapped from the sync model;
        /// nodes in syncModel.CurrentNodes are changed in place, so callers see their new ParentId
        /// and Depth.
        /// </summary>
        private Tuple<List<int>, TreeChangeLogModel> BuildTreeChangeLog(TreeSyncModel syncModel, List<TreeChangeLogViewModel> changeLogs)
        {
            var changeLogModel = mapper.Map<TreeChangeLogModel>(syncModel);
            var pasteModel = mapper.Map<NodePasteModel>(syncModel);
            var movedNodeIds = new List<int>();
            var nodeIds = changeLogs.Select(p => p.NodeId).ToList();
            var referenceNodes = syncModel.ReferenceNodes.Where(p => nodeIds.Contains(p.Id)).ToList();
            // Parent ids come from the matched reference nodes, minus ids of nodes that are
            // themselves in that set, plus the current nodes' parents, so one lookup covers both
            // old and new parents; ParentId.Value throws for a matched node with no parent.
            var parentIds = referenceNodes.Select(p => p.ParentId.Value).Except(referenceNodes.Select(p => p.Id)).ToList();
            parentIds.AddRange(syncModel.CurrentNodes.Where(p => nodeIds.Contains(p.Id)).Select(p => p.ParentId.Value));
            var parentNodes = GetNodesByIdList(parentIds.Distinct().ToList(), syncModel.PeriodId, false, false);
            var operatorIds = new List<int>();
            foreach (var changeLog in changeLogs)
            {
                var referenceNode = syncModel.ReferenceNodes.FirstOrDefault(q => q.Id == changeLog.NodeId);
                var currentNode = syncModel.CurrentNodes.FirstOrDefault(q => q.Id == changeLog.NodeId);
                // A parent equal to syncModel.Id is the tree root, so this pass checks only
                // non-root reference parents for the operator type.
                if (referenceNode != null && currentNode != null && referenceNode.ParentId != currentNode.ParentId && referenceNode.ParentId != syncModel.Id)
                {
                    var parentNode = parentNodes.FirstOrDefault(q => q.Id == referenceNode.ParentId);
                    if (parentNode != null && parentNode.NodeType == NodeType.Operator)
                        operatorIds.Add(parentNode.Id);
                }
            }
            // When any operator parent was found, the log type becomes AssignOperator and the
            // whole id list is added as a single entry of ChangedObjects.
            if (operatorIds.Any())
            {
                // Each operator id goes in as the FirstItem of a connection for the deleted-node
                // check in the sync period.
                var connections = operatorIds.Select(p => new ValueConnection { FirstItem = p }).ToList();
                CheckDeletedNodes(connections, syncModel.PeriodId);
                changeLogModel.TreeLogType = TreeLogType.AssignOperator;
                changeLogModel.ChangedObjects.Add(operatorIds);
            }
            foreach (var changeLog in changeLogs)
            {
                var referenceNode = syncModel.ReferenceNodes.FirstOrDefault(q => q.Id == changeLog.NodeId);
                var currentNode = syncModel.CurrentNodes.FirstOrDefault(q => q.Id == changeLog.NodeId);
                // Unlike the first pass, root parents count here, and the root is stood for by
                // syncModel.Tree mapped to a node view model.
                if (referenceNode != null && currentNode != null && referenceNode.ParentId != currentNode.ParentId)
                {
                    var currentParent = currentNode.ParentId == syncModel.Id ? mapper.Map<NodeViewModel>(syncModel.Tree) : parentNodes.FirstOrDefault(q => q.Id == currentNode.ParentId);
                    var referenceParent = referenceNode.ParentId == syncModel.Id ? mapper.Map<NodeViewModel>(syncModel.Tree) : parentNodes.FirstOrDefault(q => q.Id == referenceNode.ParentId);
                    // A reference parent that was not loaded leaves the node where it is and keeps
                    // it out of the moved list.
                    if (referenceParent == null)
                        continue;
                    currentNode.ParentId = referenceNode.ParentId;
                    // Depth follows the new parent; for example, a reference parent at depth 2
                    // puts the node at depth 3.
                    currentNode.Depth = referenceParent.Depth + 1;
                    // The database cut takes the node, the period, then the old parent's id and
                    // the new parent's id.
                    CutNodeInDatabase(currentNode.Id, syncModel.PeriodId, currentParent.Id, referenceParent.Id);
                    RefreshPasteAncestors(pasteModel, currentNode, referenceParent, currentParent);
                    movedNodeIds.Add(currentNode.Id);
                }
            }
            var result = new Tuple<List<int>, TreeChangeLogModel>(movedNodeIds, changeLogModel);
            return result;
        }

        /// <summary>
        /// For each log whose node is in both lists, pairs the node id with the reference node's
        /// DisplayCode. All pairs are saved in one SaveNodeCommonInfo call with the flag true;
        /// BuildNameSelectItems does the same with DisplayName and false.
        /// </summary>
        private void BuildCodeSelectItems(List<TreeChangeLogViewModel> changeLogs, int periodId, List<NodeViewModel> referenceNodes, List<NodeViewModel> currentNodes)
        {
            var selectItems = new List<SelectItem>();
            foreach (var changeLog in changeLogs)
            {
                var referenceNode = referenceNodes.FirstOrDefault(p => p.Id == changeLog.NodeId);
                var currentNode = currentNodes.FirstOrDefault(p => p.Id == changeLog.NodeId);
                if (referenceNode != null && currentNode != null)
                {
                    var selectItem = new SelectItem { Value = referenceNode.Id, Text = referenceNode.DisplayCode };
                    selectItems.Add(selectItem);
                }
            }
            SaveNodeCommonInfo(selectItems, periodId, true);
        }

        private void BuildNameSelectItems(List<TreeChangeLogViewModel> changeLogs, int periodId, List<NodeViewModel> referenceNodes, List<NodeViewModel> currentNodes)
        {
            var selectItems = new List<SelectItem>();
            foreach (var changeLog in changeLogs)
            {
                var referenceNode = referenceNodes.FirstOrDefault(p => p.Id == changeLog.NodeId);
                var currentNode = currentNodes.FirstOrDefault(p => p.Id == changeLog.NodeId);
                if (referenceNode != null && currentNode != null)
                {
                    var selectItem = new SelectItem { Value = referenceNode.Id, Text = referenceNode.DisplayName };
                    selectItems.Add(selectItem);
                }
            }
            // The save is called even when no log matched, with an empty list.
            SaveNodeCommonInfo(selectItems, periodId, false);
        }

        private void InsertChangeLogStates(TreeSyncModel syncModel, List<TreeChangeLogViewModel> changeLogs)
        {
            // These are change-log ids, not node ids; CreateChangeLogStates stores each one as
            // LogId, and each new state starts as NotAnswered.
            var nodeIds = changeLogs.Select(p => p.Id).ToList();
            var states = CreateChangeLogStates(syncModel, nodeIds, TreeChangeAcceptance.NotAnswered);
            unitOfWork.InsertRange(states);
        }

        /// <summary>
        /// Loads the tree's logs for logPeriodId, then drops those whose TreeId appears among the
        /// tree's states in statePeriodId. Both queries are limited to treeId, so any state for the
        /// tree in statePeriodId empties the result, and with no state every log found is returned.
        /// </summary>
        private List<TreeChangeLog> FindChangeLogs(int treeId, int statePeriodId, int logPeriodId, List<int> nodeIds)
        {
            var changeLogs = FindChangeLogsForNodes(treeId, logPeriodId, nodeIds).ToList();
            var excludedIds = FindChangeLogStates(treeId, statePeriodId).Select(p => p.TreeId).ToList();
            return changeLogs.Where(p => !excludedIds.Contains(p.TreeId)).ToList();
        }

        private List<TreeChangeLogState> CreateChangeLogStates(TreeSyncModel syncModel, List<int> nodeIds, TreeChangeAcceptance acceptance)
        {
            var states = new List<TreeChangeLogState>();
            // Each state belongs to the sync model's tree and period, and records the company id
            // as CreatedByCategoryId.
            nodeIds.ForEach(p => states.Add(new TreeChangeLogState { LogId = p, TreeId = syncModel.Id, CreatedByCategoryId = syncModel.CompanyId, TreeChangeAcceptance = acceptance, PeriodId = syncModel.PeriodId }));
            // One created date is set across the whole list before it is returned for insertion.
            states.SetCreatedDate();
            return states;
        }

        private List<TreeChangeLog> FindChangeLogsForNodes(int treeId, int periodId, List<int> nodeIds)
        {
            // A null or empty id list means no node filter, so every log of the tree in the period
            // is returned.
            if (nodeIds != null && nodeIds.Any())
                return treeChangeLogs.Where(p => p.PeriodId == periodId && p.TreeId == treeId && nodeIds.Contains(p.NodeId)).ToList();
            return treeChangeLogs.Where(p => p.PeriodId == periodId && p.TreeId == treeId).ToList();
        }

        private List<TreeChangeLogState> FindChangeLogStates(int treeId, int periodId)
        {
            return treeChangeLogStates.Where(p => p.TreeId == treeId && p.PeriodId == periodId).ToList();
        }

        private void RunTreeProcedure(int treeId, int periodId, int companyId)
        {
            // The stored procedure receives the tree, period and company ids in a single input
            // object.
            unitOfWork.CallProcedure(SqlStoreProcedures.SpRemoveNodeFromTreeChangeLogState, new SpPeriodIdTreeIdCompanyIdInput { TreeId = treeId, PeriodId = periodId, CompanyId = companyId });
        }

        /// <summary>
        /// Builds one TreeChangeLog per view model, copying its NodeId and TreeLogType, with the
        /// shared period and tree and the companyId string stored as CreatedByUserId; the entries
        /// are then handed to unitOfWork.InsertRange.
        /// </summary>
        private void GetTreeChangeCounts(List<TreeChangeLogViewModel> changeLogs, int periodId, int treeId, string companyId)
        {
            var entries = new List<TreeChangeLog>();
            changeLogs.ForEach(p => entries.Add(new TreeChangeLog { CreatedByUserId = companyId, NodeId = p.NodeId, PeriodId = periodId, TreeId = treeId, TreeLogType = p.TreeLogType }));
            entries.SetCreatedDate();
            unitOfWork.InsertRange(entries);
        }
    }
}
