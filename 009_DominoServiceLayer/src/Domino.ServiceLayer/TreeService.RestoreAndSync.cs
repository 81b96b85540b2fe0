/*
 * Validates and applies the synchronisation of a tree's nodes against a reference set of nodes.
 * RestoreTree compares ReferenceNodes with CurrentNodes by Id and sorts the differences into four
 * lists. It then applies property resets, node type changes, additions and parent moves in that
 * order, and gathers logs and node lists for mapping follow-up into one TreeSyncResponse. The
 * Validate and Collect methods each check one kind of change log (deletes, adds, node type
 * changes, account type changes) and return ErrorMessage values. The remaining private methods
 * either record change log states or apply them and then refresh change counts, and only
 * Company-type companies get the refresh.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        #region Methods

        /// <summary>
        /// Builds a TreeSyncResponse from the accepted reference nodes, or returns it empty.
        /// </summary>
        public TreeSyncResponse RestoreTree(TreeSyncModel model)
        {
            var response = new TreeSyncResponse();

            // A conflicted model, or one with no accepted items, yields an empty response and
            // nothing is changed.
            if (model.IsConflict || !CollectionHelpers.HasItems(model.Accepted))
                return response;

            List<int> addList = new List<int>();
            List<int> replaceAddList = new List<int>();
            List<int> replaceRemoveList = new List<int>();
            List<int> resetPropertyList = new List<int>();

            #region Get Changed Id lists
            // One reference node can land in several lists. For example, a node whose NodeType and
            // ParentId both differ goes into replaceAddList and replaceRemoveList. Reference nodes
            // with no current match only go into addList, and current nodes absent from the
            // reference set are never visited.
            foreach (var refNode in model.ReferenceNodes)
            {
                var currentNode = model.CurrentNodes.FirstOrDefault(n => n.Id == refNode.Id);

                if (currentNode == null)
                {
                    addList.Add(refNode.Id);
                }
                else
                {
                    if (refNode.NodeType != currentNode.NodeType)
                        replaceAddList.Add(refNode.Id);

                    if (refNode.AccountType != currentNode.AccountType)
                        resetPropertyList.Add(refNode.Id);

                    if (refNode.ParentId != currentNode.ParentId)
                        replaceRemoveList.Add(refNode.Id);
                }
            }
            #endregion

            // Value connections are rebuilt only for nodes whose AccountType differs between the
            // reference and current copies.
            if (resetPropertyList.Any())
            {
                AddValueConnections(resetPropertyList, model.PeriodId, model.ReferenceNodes);
            }

            if (replaceAddList.Any())
            {
                // The returned nodes are forwarded for mapping template removal only in
                // ClosingBalance trees of Group companies. Otherwise the result is discarded.
                var nodesToRemove = ApplyNodeTypeChanges
                    (replaceAddList, model.PeriodId, model.ReferenceNodes, model.CurrentNodes);

                if (model.Tree.TreeType == TreeType.ClosingBalance &&
                    model.CompanyType == CompanyType.Group)
                    response.NodesToRemoveMappingTemplates.AddRange(nodesToRemove);
            }

            if (addList.Any())
            {
                // Item2 is a change log that is kept only if it has ChangedObjects. Item1 feeds
                // auto-set node mapping, and only when the tree is mappable.
                var logModel = PrepareTreeChange(model, addList);
                if (CollectionHelpers.HasItems(logModel.Item2.ChangedObjects))
                {
                    response.AddedLogs.Add(logModel.Item2);

                    if (model.Tree.TreeType == TreeType.ClosingBalance &&
                        model.CompanyType == CompanyType.Group)
                    {
                        // The node ids named by the log's changed objects are queued for mapping
                        // template removal, under the same ClosingBalance and Group condition.
                        var nodesToRemove = logModel.Item2.ObjectForNodeIdList();
                        response.NodesToRemoveMappingTemplates.AddRange(nodesToRemove);
                    }
                }

                if (logModel.Item1.Any() && model.Tree.IsMappable)
                    response.NodesToAutoSetNodeMapping.AddRange(logModel.Item1);
            }

            if (replaceRemoveList.Any())
            {
                // Parent moves go through SyncTreeNodes. Its Item1 feeds
                // NodesToAutoChangeNodeMapping rather than the auto-set list used for additions.
                var logModel = SyncTreeNodes(model, replaceRemoveList);
                if (CollectionHelpers.HasItems(logModel.Item2.ChangedObjects))
                {
                    response.AddedLogs.Add(logModel.Item2);

                    if (model.Tree.TreeType == TreeType.ClosingBalance &&
                        model.CompanyType == CompanyType.Group)
                    {
                        var nodesToRemove = logModel.Item2.ObjectForNodeIdList();
                        response.NodesToRemoveMappingTemplates.AddRange(nodesToRemove);
                    }
                }

                if (logModel.Item1.Any() && model.Tree.IsMappable)
                    response.NodesToAutoChangeNodeMapping.AddRange(logModel.Item1);
            }

            return response;
        }

        /// <summary>
        /// Records an Accepted state for every log in model.Logs and inserts them through the unit
        /// of work.
        /// </summary>
        private void InsertAcceptedChangeLogs(TreeSyncModel model)
        {
            var logIdList = model.Logs.Select(l => l.Id).ToList();
            var referenceStateList = CreateChangeLogStates(model, logIdList, TreeChangeAcceptance.Accepted);
            unitOfWork.InsertRange(referenceStateList);
        }

        /// <summary>
        /// Runs the tree procedure first, then stores the log states. Change counts are refreshed
        /// only when the company type is Company.
        /// </summary>
        private void ApplyChangeLogs(TreeSyncModel model)
        {
            RunTreeProcedure(model.Id, model.PeriodId, model.CompanyId);
            InsertChangeLogStates(model, model.Logs);
            if (model.CompanyType == CompanyType.Company)
                GetTreeChangeCounts(model.Logs, model.PeriodId, model.Id, model.UserId);
        }

        private TreeSyncResponse SyncTreeChanges(TreeSyncModel model)
        {
            var response = new TreeSyncResponse();
            // The response used is the one produced by BuildSyncResponse.
            response = BuildSyncResponse(model);

            // Each added log is written through LogTreeChange only when the tree is inheritable
            // and the company type is Company.
            if (CollectionHelpers.HasItems(response.AddedLogs) && model.Tree.IsInheritable && model.CompanyType == CompanyType.Company)
                response.AddedLogs.ForEach(r => LogTreeChange(r));

            InsertChangeLogStates(model, model.Logs);
            if (model.CompanyType == CompanyType.Company)
                GetTreeChangeCounts(model.Logs, model.PeriodId, model.Id, model.UserId);

            return response;
        }

        /// <summary>
        /// Checks whether deleting the nodes named in changeLogs is allowed. Orphan errors and
        /// dependency errors are accumulated, so both kinds can be returned together.
        /// </summary>
        private List<ErrorMessage> ValidateDeletedNodes(TreeSyncModel model, List<TreeChangeLogViewModel> changeLogs)
        {
            var deleteIds = changeLogs.Select(l => l.NodeId).ToList();
            // currentNodes is what the tree would hold after the deletion. For example, current
            // ids {1,2,3} with a delete of 3 leaves {1,2}.
            var currentNodes = model.CurrentNodes.Where(n => !deleteIds.Contains(n.Id)).OrderBy(n => n.Id).ToList();

            var response = new List<ErrorMessage>();

            #region Check Orphan

            if (model.Tree.TreeType == TreeType.ClosingBalance)
            {
                if (currentNodes.Any(n => n.ParentId == null))
                {
                    // If none of the remaining nodes has a parent, the first parentless one is
                    // reported. Any() guarantees it exists.
                    if (!currentNodes.Where(n => n.ParentId != null).ToList().Any())
                    {
                        var node = currentNodes.FirstOrDefault(n => n.ParentId == null);

                        var error = new ErrorMessage { Code = ErrorCodes.UnableToSyncDeleteDueToOrphanConsolidateNode };
                        error.KeyValues.Add(new KeyValuePair { Key = "Node", Value = node.DisplayName + "(کد: " + node.DisplayCode + ")" });
                        response.Add(error);
                    }
                    else
                    {
                        // An orphan is a parentless node that no remaining node names as its
                        // parent. Only the first one found is reported.
                        var orphanNode = currentNodes.Where(n => n.ParentId == null).ToList().FirstOrDefault(n => !currentNodes.Any(c => c.ParentId == n.Id));
                        if (orphanNode != null)
                        {
                            var error = new ErrorMessage { Code = ErrorCodes.UnableToSyncDeleteDueToOrphanConsolidateNode };
                            error.KeyValues.Add(new KeyValuePair { Key = "Node", Value = orphanNode.DisplayName + "(کد: " + orphanNode.DisplayCode + ")" });
                            response.Add(error);
                        }
                    }
                }
            }

            #endregion

            // Duplicate node ids in the logs are collapsed before the dependency check.
            var deleteModel = new NodeDeleteModel
            {
                CompanyId = model.CompanyId,
                CompanyType = model.CompanyType,
                PeriodId = model.PeriodId,
                TreeId = model.Id,
                IdList = changeLogs.Select(l => l.NodeId).Distinct().ToList(),
            };
            response.AddRange(BuildDependencyErrors(deleteModel));

            return response;
        }

        /// <summary>
        /// Returns the errors for nodes whose account type would change.
        /// </summary>
        private List<ErrorMessage> CollectNodeRemovalErrors(TreeSyncModel model, List<TreeChangeLogViewModel> changeLogs)
        {
            var ids = changeLogs.Select(l => l.NodeId).Distinct().ToList();
            var sourceTypes = model.ReferenceNodes.Where(n => ids.Contains(n.Id)).Select(n => new { n.Id, n.AccountType }).ToList();
            var destinationTypes = model.CurrentNodes.Where(n => ids.Contains(n.Id)).Select(n => new { n.Id, n.AccountType }).ToList();
            // Except compares the anonymous pairs by Id and AccountType together. If current {7,
            // A} faces reference {7, B}, id 7 is kept. A node found only in CurrentNodes is kept
            // as well.
            var otherIds = destinationTypes.Except(sourceTypes).Select(n => n.Id).ToList();

            var errors = CheckAccountTypeChangeErrors(otherIds, model.Id, model.PeriodId, model.CompanyType);

            // The per-node error groups are flattened into a single list.
            return errors.SelectMany(e => e.Errors).ToList();
        }

        /// <summary>
        /// Returns the first failing node type error, or null when every change passes. Nodes
        /// missing from either the reference or the current set are skipped.
        /// </summary>
        private ErrorMessage ValidateNodeTypeChanges(TreeSyncModel model, List<TreeChangeLogViewModel> changeLogs)
        {
            var validateNodeTypeNodeIds = new List<NodeViewModel>();
            var validateAccountTypeNodeIds = new List<NodeViewModel>();


            foreach (var log in changeLogs)
            {
                var sourceNode = model.ReferenceNodes.FirstOrDefault(n => n.Id == log.NodeId);
                var destinationNode = model.CurrentNodes.FirstOrDefault(n => n.Id == log.NodeId);

                if (sourceNode == null || destinationNode == null)
                    continue;

                if (sourceNode.NodeType != destinationNode.NodeType)
                {
                    // A current SingleHeader whose reference form is GroupHeader goes to account
                    // type validation. Every other NodeType difference goes to
                    // CheckAccountTypeChangeErrors.
                    if (sourceNode.NodeType == NodeType.GroupHeader &&
                        destinationNode.NodeType == NodeType.SingleHeader)
                    {
                        validateAccountTypeNodeIds.Add(destinationNode);
                    }
                    else
                    {
                        validateNodeTypeNodeIds.Add(destinationNode);
                    }
                }
            }

            if (validateNodeTypeNodeIds.Any())
            {
                var validateNodeResult = CheckAccountTypeChangeErrors(
                    validateNodeTypeNodeIds, model.Id, model.PeriodId, model.CompanyType);
                if (validateNodeResult != null)
                    return validateNodeResult;
            }

            if (validateAccountTypeNodeIds.Any())
            {
                // Company trees validate the change with ValidateBranchTypeChange, and all other
                // company types use ValidateLeafTypeChange.
                var validateAccountResult = model.CompanyType == CompanyType.Company
                    ? ValidateBranchTypeChange(validateAccountTypeNodeIds, model.Tree, model.PeriodId, model.CompanyId)
                    : ValidateLeafTypeChange(validateAccountTypeNodeIds, model.Tree, model.PeriodId, model.CompanyId);

                if (validateAccountResult != null)
                    return validateAccountResult;
            }

            return null;
        }

        /// <summary>
        /// Checks whether the nodes named in changeLogs can be added from the reference set. It
        /// checks for orphans, missing parents, parents that must become consolidating, and
        /// repeated codes.
        /// </summary>
        private List<ErrorMessage> ValidateAddedNodes(TreeSyncModel model, List<TreeChangeLogViewModel> changeLogs)
        {
            var ids = changeLogs.Select(l => l.NodeId).ToList();
            var sourceTypes = model.ReferenceNodes.Where(n => ids.Contains(n.Id)).OrderBy(n => n.Id).ToList();
            var response = new List<ErrorMessage>();
            // Only parents outside the added set need loading. A null ParentId becomes 0. For
            // example, added nodes 5 (parent 2) and 6 (parent 5) give parentIds {2}.
            var parentIds = sourceTypes.Select(n => n.ParentId.GetValueOrDefault()).Except(sourceTypes.Select(n => n.Id)).ToList();

            #region Check Orphan

            // This mirrors the orphan check in ValidateDeletedNodes, applied to the nodes being
            // added.
            if (model.Tree.TreeType == TreeType.ClosingBalance)
            {
                if (sourceTypes.Any(n => n.ParentId == null))
                {
                    if (!sourceTypes.Any(n => n.ParentId != null))
                    {
                        var node = sourceTypes.FirstOrDefault(n => n.ParentId == null);

                        var error = new ErrorMessage { Code = ErrorCodes.UnableToSyncAddDueToOrphanConsolidateNode };
                        error.KeyValues.Add(new KeyValuePair { Key = "Node", Value = node.DisplayName + "(کد: " + node.DisplayCode + ")" });
                        response.Add(error);
                    }
                    else
                    {
                        var orphanNode = sourceTypes.Where(n => n.ParentId == null).ToList().FirstOrDefault(n => !sourceTypes.Any(c => c.ParentId == n.Id));
                        if (orphanNode != null)
                        {
                            var error = new ErrorMessage { Code = ErrorCodes.UnableToSyncAddDueToOrphanConsolidateNode };
                            error.KeyValues.Add(new KeyValuePair { Key = "Node", Value = orphanNode.DisplayName + "(کد: " + orphanNode.DisplayCode + ")" });
                            response.Add(error);
                        }
                    }
                }
            }

            #endregion

            var currentParents = GetNodesByIdList(parentIds, model.PeriodId, false, false);

            var consolidateNodeIds = new List<int>();
            foreach (var node in sourceTypes)
            {
                // Nodes whose ParentId equals the tree's Id skip the parent checks.
                if (node.ParentId == model.Id)
                    continue;

                var currentParent = currentParents.FirstOrDefault(c => c.Id == node.ParentId);
                // The parent must exist either in the loaded current nodes or among the nodes
                // being added. A node whose ParentId is null matches neither, so it is reported
                // here too.
                if (currentParent == null && !sourceTypes.Any(r => r.Id == node.ParentId))
                {
                    var error = new ErrorMessage { Code = ErrorCodes.UnableToSyncAddDueToMissedParent };
                    error.KeyValues.Add(new KeyValuePair { Key = "Node", Value = node.DisplayName + "(کد: " + node.DisplayCode + ")" });
                    response.Add(error);
                }
                else
                {
                    // A loaded parent that is a SingleHeader must accept children, so its id is
                    // queued for type change validation. The same id may be queued more than once.
                    if (currentParent != null && currentParent.NodeType == NodeType.SingleHeader)
                        consolidateNodeIds.Add(currentParent.Id);
                }
            }

            if (consolidateNodeIds.Any())
            {
                // The Contains filter picks each qualifying parent from currentParents just once,
                // even when its id was queued repeatedly.
                var consolidateParentNodes = currentParents.Where(n => consolidateNodeIds.Contains(n.Id)).ToList();
                var hasError = model.CompanyType == CompanyType.Company
                    ? ValidateBranchTypeChange(consolidateParentNodes, model.Tree, model.PeriodId, model.CompanyId)
                    : ValidateLeafTypeChange(consolidateParentNodes, model.Tree, model.PeriodId, model.CompanyId);

                if (hasError != null)
                {
                    response.Add(hasError);
                    // A failed parent type validation ends the method here, so the repeated code
                    // check does not run.
                    return response;
                }
            }

            // Each added node's code is paired with its id, so that any conflict can be traced
            // back through its Value.
            var sourceSelects = sourceTypes.Select(n => new SelectItem { Text = n.Code, Value = n.Id }).ToList();

            var conflicts = BuildCompanyNodeValues(sourceSelects, model.PeriodId);

            if (CollectionHelpers.HasItems(conflicts))
            {
                foreach (var conflict in conflicts)
                {
                    // conflict.Value holds the node id given in sourceSelects, which locates the
                    // node for the error text.
                    var node = sourceTypes.FirstOrDefault(c => c.Id == conflict.Value);

                    var error = new ErrorMessage { Code = ErrorCodes.UnableToSyncAddDueToRepeatedCode };
                    error.KeyValues.Add(new KeyValuePair { Key = "Node", Value = node.DisplayName + "(کد: " + node.DisplayCode + ")" });
                    response.Add(error);
                }
            }

            return response;
        }

        #endregion
    }
}
