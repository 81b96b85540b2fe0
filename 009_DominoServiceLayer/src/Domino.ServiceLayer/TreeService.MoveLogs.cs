/*
 * Validates and applies a sync between a reference node list and a current node list, driven by
 * change logs grouped by log type. The two Validate methods collect error messages for moved nodes
 * and for repeated codes. BuildSyncResponse walks the log categories in a fixed order and fills
 * one TreeSyncResponse. For standard trees of group companies it adds affected node ids to
 * NodesToRemoveMappingTemplates. ProcessMoveLogs recomputes the depths of moved nodes from their
 * parents and hands them to ExecuteNodeCrud, returning that result together with a change log of
 * meter parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.Utility;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Checks each move log and reports an error when the node's reference parent can neither
        /// be loaded nor found in nodeToRemove. Parents of type Meter are gathered and checked
        /// together for a type change. A log is skipped when its node is missing from either list,
        /// when its parent did not change, or when its reference parent is model.Id.
        /// </summary>
        private List<ErrorMessage> ValidateMovedNodes(TreeSyncModel model, List<TreeChangeLogViewModel> changeLogs, List<int> nodeToRemove)
        {
            var errors = new List<ErrorMessage>();
            var movedNodeIdsInCommon = changeLogs.Select(log => log.NodeId).ToList();
            var list = model.ReferenceNodes.Where(node => movedNodeIdsInCommon.Any(id => id == node.Id)).ToList();
            // The parents of moved nodes, minus nodes that are moved themselves, with a null
            // ParentId read as 0. For example, moved nodes 5 (parent 2) and 7 (parent 5) give [2].
            // Except also removes duplicates.
            var parentIds = list.Select(node => node.ParentId.GetValueOrDefault()).Except(list.Select(node => node.Id)).ToList();

            // A parent that is itself a moved node is not loaded here, so its lookup below returns
            // null.
            var referenceNodeList = GetNodesByIdList(parentIds, model.PeriodId, false, false);

            var nodeWhichShouldBeRemoved = new List<int>();
            foreach (TreeChangeLogViewModel log in changeLogs)
            {
                NodeViewModel referenceNode =
                    model.ReferenceNodes.FirstOrDefault(node => node.Id == log.NodeId);

                NodeViewModel currentNode = model.CurrentNodes.FirstOrDefault(node => node.Id == log.NodeId);

                if (referenceNode == null || currentNode == null)
                    continue;

                if (referenceNode.ParentId == currentNode.ParentId)
                    continue;

                if (referenceNode.ParentId == model.Id)
                    continue;

                var parentNode = referenceNodeList.FirstOrDefault(node => node.Id == referenceNode.ParentId);
                // An unknown parent that is not scheduled for removal gives one error per node,
                // labelled "Name (Code)", and the loop moves on to the next log.
                if (parentNode == null && !nodeToRemove.Any(id => id == referenceNode.ParentId))
                {
                    var error = new ErrorMessage { Code = ErrorCodes.UnableToSyncMoveDueToMissedParent };
                    error.KeyValues.Add(new KeyValuePair()
                    {
                        Key = "NodeName",
                        Value = currentNode.DisplayName + " (" + currentNode.DisplayCode + ")"
                    });
                    errors.Add(error);
                    continue;
                }

                // A parent found only in nodeToRemove is also null here and needs no type check.
                if (parentNode == null || parentNode.NodeType != NodeType.Meter)
                    continue;

                // The same meter parent can be added once per moved child; the filter below yields
                // each loaded node once.
                nodeWhichShouldBeRemoved.Add(parentNode.Id);
            }

            if (nodeWhichShouldBeRemoved.Count == 0)
                return errors;

            var commonNodes = referenceNodeList.Where(node => nodeWhichShouldBeRemoved.Any(id => id == node.Id)).ToList();
            // All meter parents are validated in one call, so at most one type-change error is
            // added. Standard companies use the branch check and every other company type uses the
            // leaf check.
            var typeChangeError = model.CompanyType == CompanyType.Standard
                ? ValidateBranchTypeChange(commonNodes, model.Tree, model.PeriodId, model.CompanyId)
                : ValidateLeafTypeChange(commonNodes, model.Tree, model.PeriodId, model.CompanyId);
            if (typeChangeError != null)
                errors.Add(typeChangeError);
            return errors;

        }

        /// <summary>
        /// Only nodes that have a log and appear in both the reference and the current lists are
        /// checked for codes that repeat.
        /// </summary>
        private List<ErrorMessage> ValidateRepeatedCodes(TreeSyncModel model, List<TreeChangeLogViewModel> changeLogs)
        {
            var res = new List<ErrorMessage>();
            var changedNodeIds = changeLogs.Select(log => log.NodeId).ToList();
            var refNodes = model.ReferenceNodes.Where(node => changedNodeIds.Any(id => id == node.Id)).ToList();
            var currNodeIds = refNodes.Select(node => node.Id).Intersect(model.CurrentNodes.Select(node => node.Id)).ToList();

            var list = refNodes
                .Where(node => currNodeIds.Any(id => id == node.Id))
                .Select(x => new SelectItem { Value = x.Id, Text = x.DisplayCode })
                .ToList();
            // The item's Value carries the node id, so each returned item can be matched back to
            // its reference node.
            var repeatedItems = BuildCompanyNodeValues(list, model.PeriodId);

            if (CollectionHelpers.HasItems(repeatedItems))
            {
                foreach (SelectItem sele in repeatedItems)
                {
                    var node = refNodes.FirstOrDefault(refNode => refNode.Id == sele.Value);
                    var error = new ErrorMessage { Code = ErrorCodes.UnableToSyncCodeDueToRepeatedCode };
                    error.KeyValues.Add(new KeyValuePair()
                    {
                        Key = "NodeName",
                        Value = node.DisplayName + " (" + node.DisplayCode + ")"
                    });
                    res.Add(error);
                    // Each repeated item adds two messages, one naming the node and one generic
                    // message tied to "SetCodeError", so n items give 2n errors.
                    res.Add(new ErrorMessage { Code = ErrorCodes.RepeatedNodeCode, PropertyName = "SetCodeError" });
                }
            }

            return res;
        }

        /// <summary>
        /// Categories are handled in this order: create, tree change, move, multiple move, multiple
        /// type change, code, value info. A missing category or an empty one is skipped.
        /// </summary>
        private TreeSyncResponse BuildSyncResponse(TreeSyncModel model)
        {
            var treeSyncResponse = new TreeSyncResponse();

            if (model.LogCategories.TryGetValue(TreeLogType.NodeCreate, out var nodeCreateLogs) && CollectionHelpers.HasItems(nodeCreateLogs))
            {
                // The ids are computed for any tree, but the response gets them only for a
                // standard tree of a group company.
                List<int> nodesToRemoveMappingTemplates = BuildCompanyNodeValues(nodeCreateLogs, model.PeriodId);
                if (model.Tree.TreeType == TreeType.Standard && model.CompanyType == CompanyType.Group)
                {
                    treeSyncResponse.NodesToRemoveMappingTemplates.AddRange(nodesToRemoveMappingTemplates);
                }
            }


            if (model.LogCategories.TryGetValue(TreeLogType.TreeChange, out var conversionLogs) && CollectionHelpers.HasItems(conversionLogs))
            {
                // Tree-change logs add nothing to the response.
                AddValueConnections(conversionLogs, model.PeriodId, model.ReferenceNodes);
            }

            if (model.LogCategories.TryGetValue(TreeLogType.NodeMove, out var nodeMoveLogs) && CollectionHelpers.HasItems(nodeMoveLogs))
            {
                var nodeWhichShouldBeRemoved = ApplyNodeTypeChanges(nodeMoveLogs, model.PeriodId, model.ReferenceNodes, model.CurrentNodes);
                if (model.Tree.TreeType == TreeType.Standard && model.CompanyType == CompanyType.Group)
                {
                    treeSyncResponse.NodesToRemoveMappingTemplates.AddRange(nodeWhichShouldBeRemoved);
                }
            }

            if (model.LogCategories.TryGetValue(TreeLogType.MoveMultiple, out var moveMultipleLogs) && CollectionHelpers.HasItems(moveMultipleLogs))
            {
                // Item1 is the result of ExecuteNodeCrud; Item2 is the change log of meter parents
                // that lost a moved child.
                var tuple = ProcessMoveLogs(model, moveMultipleLogs);
                // Item2 has changed objects only when a moved node had a loaded meter parent, so a
                // move without one adds no log.
                if (CollectionHelpers.HasItems(tuple.Item2.ChangedObjects))
                {
                    treeSyncResponse.AddedLogs.Add(tuple.Item2);

                    if (model.Tree.TreeType == TreeType.Standard && model.CompanyType == CompanyType.Group)
                    {
                        var x = tuple.Item2.ObjectForNodeIdList();
                        treeSyncResponse.NodesToRemoveMappingTemplates.AddRange(x);
                    }
                }

                // Automatic mapping is set up only on mappable trees.
                if (tuple.Item1.Any() && model.Tree.IsMappable)
                    treeSyncResponse.NodesToAutoSetNodeMapping.AddRange(tuple.Item1);
            }

            if (model.LogCategories.TryGetValue(TreeLogType.MultipleNTC, out var multipleNtcLogs) && CollectionHelpers.HasItems(multipleNtcLogs))
            {
                // The result has the same tuple shape as ProcessMoveLogs, but here Item1 feeds
                // NodesToAutoChangeNodeMapping.
                var tuple = BuildTreeChangeLog(model, multipleNtcLogs);
                if (CollectionHelpers.HasItems(tuple.Item2.ChangedObjects))
                {
                    treeSyncResponse.AddedLogs.Add(tuple.Item2);

                    if (model.Tree.TreeType == TreeType.Standard && model.CompanyType == CompanyType.Group)
                    {
                        var x = tuple.Item2.ObjectForNodeIdList();
                        treeSyncResponse.NodesToRemoveMappingTemplates.AddRange(x);
                    }
                }

                if (tuple.Item1.Any() && model.Tree.IsMappable)
                    treeSyncResponse.NodesToAutoChangeNodeMapping.AddRange(tuple.Item1);
            }

            // Code and value-info logs add nothing to the response.
            if (model.LogCategories.TryGetValue(TreeLogType.Code, out var codeLogs) && CollectionHelpers.HasItems(codeLogs))
            {
                BuildCodeSelectItems(codeLogs, model.PeriodId, model.ReferenceNodes, model.CurrentNodes);
            }

            if (model.LogCategories.TryGetValue(TreeLogType.ValueInfo, out var valueLogs) && CollectionHelpers.HasItems(valueLogs))
            {
                BuildNameSelectItems(valueLogs, model.PeriodId, model.ReferenceNodes, model.CurrentNodes);
            }

            return treeSyncResponse;
        }

        /// <summary>
        /// Projects the logs to node ids and passes that same list to RemoveGroupNodes before
        /// returning it.
        /// </summary>
        private List<int> BuildCompanyNodeValues(List<TreeChangeLogViewModel> changeLogs, int periodId)
        {
            var nodeIds = changeLogs.Select(x => x.NodeId).ToList();
            RemoveGroupNodes(nodeIds, periodId);
            return nodeIds;
        }

        /// <summary>
        /// Pairs each logged node with its AccountType as an int. Logs without a reference node are
        /// dropped. The result of the overload call is discarded.
        /// </summary>
        private void AddValueConnections(List<TreeChangeLogViewModel> changeLogs, int periodId, List<NodeViewModel> referenceNodes)
        {
            var valueArray = new List<ValueConnection>();
            foreach (TreeChangeLogViewModel model in changeLogs)
            {
                NodeViewModel node = referenceNodes.FirstOrDefault(referenceNode => referenceNode.Id == model.NodeId);
                if (node == null)
                    continue;
                var obj = new ValueConnection()
                {
                    FirstItem = node.Id,
                    SecondItem = (int)node.AccountType
                };
                valueArray.Add(obj);
            }
            BuildCompanyNodeValues(valueArray, periodId);
        }

        /// <summary>
        /// Only nodes whose NodeType differs between the reference and the current list are
        /// handled. Each of them is paired with its reference type for CheckDeletedNodes. Only the
        /// ids of nodes that went from Group to Meter are returned.
        /// </summary>
        private List<int> ApplyNodeTypeChanges(List<TreeChangeLogViewModel> changeLogs, int periodId, List<NodeViewModel> referenceNodes, List<NodeViewModel> currentNodes)
        {
            var valueArray = new List<ValueConnection>();
            var nodeWhichShouldBeRemoved = new List<int>();
            foreach (TreeChangeLogViewModel model in changeLogs)
            {
                NodeViewModel refNode = referenceNodes.FirstOrDefault(node => node.Id == model.NodeId);
                NodeViewModel currNode = currentNodes.FirstOrDefault(node => node.Id == model.NodeId);

                if (refNode is null || currNode is null || refNode.NodeType == currNode.NodeType)
                    continue;

                if (refNode.NodeType == NodeType.Group && currNode.NodeType == NodeType.Meter)
                {
                    nodeWhichShouldBeRemoved.Add(refNode.Id);
                }

                var obj = new ValueConnection()
                {
                    FirstItem = refNode.Id,
                    SecondItem = (int)refNode.NodeType
                };
                valueArray.Add(obj);
            }
            CheckDeletedNodes(valueArray, periodId);
            return nodeWhichShouldBeRemoved;
        }


        private Tuple<List<int>, TreeChangeLogModel> ProcessMoveLogs(TreeSyncModel model, List<TreeChangeLogViewModel> logsModels)
        {
            TreeChangeLogModel changeLogModel = mapper.Map<TreeChangeLogModel>(model);
            var movedNodeIds = logsModels.Select(log => log.NodeId).ToList();
            // Ordering by the old depth puts a parent before its moved children, which the
            // nodeDbList lookup for moved parents depends on.
            var referenceNodes = model.ReferenceNodes.Where(node => movedNodeIds.Any(id => id == node.Id)).OrderBy(node => node.Depth).ToList();
            if (model.Tree.TreeType == TreeType.Standard)
            {
                if (referenceNodes.Any(node => !node.DisplayCode.IsNullOrEmpty()))
                {
                    TreeSetting setting = GetTreeSetting(model.PeriodId, TreeSettingType.AutoMultipleMove);
                    // A missing or unparsable setting counts as false, and nodes with a display
                    // code are then kept.
                    if (bool.TryParse(setting?.Setting, out var autoMultipleMove) && autoMultipleMove)
                    {
                        referenceNodes.RemoveAll(node => !node.DisplayCode.IsNullOrEmpty());
                    }
                }
            }

            // Only parents outside the moved set are loaded, and Distinct below keeps the id list
            // unique.
            var parentList = referenceNodes.Select(node => node.ParentId.GetValueOrDefault()).Except(referenceNodes.Select(node => node.Id)).ToList();
            var allNodes = GetNodesByIdList(parentList.Distinct().ToList(), model.PeriodId, false, false);
            var valueArray = new List<int>();
            var nodeDbList = new List<DbNode>();
            foreach (NodeViewModel node in referenceNodes)
            {
                // A node placed directly under model.Id becomes depth 1. The depth is written onto
                // the shared reference node object itself.
                if (node.ParentId == model.Id)
                {
                    node.Depth = 1;
                    nodeDbList.Add(mapper.Map<DbNode>(node));
                    continue;
                }

                NodeViewModel parent = allNodes.FirstOrDefault(candidate => candidate.Id == node.ParentId);
                // The new depth is the parent's depth plus one, for example 3 gives 4. A meter
                // parent is recorded once per moved child.
                if(parent != null)
                {
                    node.Depth = parent.Depth + 1;
                    nodeDbList.Add(mapper.Map<DbNode>(node));
                    if (parent.NodeType == NodeType.Meter)
                        valueArray.Add(parent.Id);
                }
                else
                {
                    // The parent is itself a moved node, so its new depth is taken from the entry
                    // already added to nodeDbList.
                    int parentDepth = nodeDbList.FirstOrDefault(dbNode => dbNode.Id == node.ParentId).Depth;
                    node.Depth = parentDepth + 1;
                    nodeDbList.Add(mapper.Map<DbNode>(node));
                }
            }
            if (CollectionHelpers.HasItems(valueArray))
            {
                List<ValueConnection> vcList = valueArray.Select(valueconnection => new ValueConnection()
                {
                    FirstItem = valueconnection,
                    SecondItem = (int)NodeType.Meter
                }).ToList();
                // The meter parent ids are checked as Meter connections and stored as a NodeMove
                // change log.
                CheckDeletedNodes(vcList, model.PeriodId);
                changeLogModel.TreeLogType = TreeLogType.NodeMove;
                changeLogModel.ChangedObjects.Add(valueArray);
            }

            return new Tuple<List<int>, TreeChangeLogModel>(ExecuteNodeCrud(nodeDbList, model.Id, model.PeriodId), changeLogModel);
        }
    }
}
