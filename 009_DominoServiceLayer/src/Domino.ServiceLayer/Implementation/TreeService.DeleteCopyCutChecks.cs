/*
 * Checks tree-node delete, copy/paste and cut requests before they run. Each check returns an
 * ErrorMessage (a code plus key/value details naming the node, company, period or item) or null
 * when the operation may go ahead. Delete checks split consolidation-template nodes by whether
 * ConsolidateCompany is set, pull in their hierarchy children through SpGetHierarchy, and then ask
 * the database for leaf usages that block removal. Paste checks validate the target parent first
 * and then the consolidation nodes being copied. Cut reuses the paste-target check and adds
 * company-type checks against the consolidatedPeriods and mappingResults collections. Several
 * checks add ids to model.IdList and nodes to nodesToCopy, so callers see the expanded selection
 * afterwards.
 */
using Domino.DataLayer.Constants;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Constants;
using Domino.DataLayer.ProcedureInputs;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        #region Write Methods

        #region Nodes

        /// <summary>
        /// Runs its checks in a fixed order: the root-group rule, then the non-root group-children
        /// rule, then bound leaves. It returns the first error found, or null.
        /// </summary>
        private ErrorMessage ValidateNodeDelete(NodeDeleteModel model, List<NodeViewModel> nodesToDelete)
        {
            // A selection with no consolidation-template node needs none of the checks below.
            if (!nodesToDelete.Any(x => x.NodeTemplate == NodeTemplate.ConsolidationNode))
            {
                return null;
            }

            // Splits consolidation nodes by company. Example: A (no company) and B (company 5)
            // give orphanConsolidationNodes [A] and consolidationNodesIdList [B.Id].
            var orphanConsolidationNodes = nodesToDelete.Where(x => x.NodeTemplate == NodeTemplate.ConsolidationNode && !x.ConsolidateCompany.HasValue).ToList();
            var consolidationNodesIdList = nodesToDelete.Where(x => x.NodeTemplate == NodeTemplate.ConsolidationNode && x.ConsolidateCompany.HasValue).Select(x => x.Id).ToList();

            LeafUsage boundLeaf;

            var hierarchyIdList = new List<int>();

            var consolidationNodesToRemoveIdList = new List<int>();

            if (CollectionHelpers.HasItems(orphanConsolidationNodes))
            {
                // CollectHierarchyIds also appends missing children to model.IdList, so the delete
                // request grows to cover each collected subtree.
                hierarchyIdList = CollectHierarchyIds(model, orphanConsolidationNodes);

                // Company-bound nodes that are not children of a company-less node stay removal
                // candidates. Example: B.Id 7 and hierarchy [7, 9] leave this list empty.
                consolidationNodesToRemoveIdList = consolidationNodesIdList.Except(hierarchyIdList).ToList();

                // From here the list holds the company-bound ids plus every collected child id. It
                // may hold duplicates, and only the bound-leaf lookup below uses it.
                consolidationNodesIdList.AddRange(hierarchyIdList);
            }
            else
            {
                consolidationNodesToRemoveIdList.AddRange(consolidationNodesIdList);
            }

            // Account companies skip the remaining checks, but only after the hierarchy expansion
            // of model.IdList has already happened.
            if (model.CompanyType == CompanyType.Account)
            {
                return null;
            }

            if (model.IsRootGroup)
            {
                // In a root group this errors in two cases: the selection has consolidation nodes
                // but none without a company, or some company-bound node lies outside every
                // collected hierarchy.
                if (!CollectionHelpers.HasItems(orphanConsolidationNodes) || CollectionHelpers.HasItems(consolidationNodesToRemoveIdList))
                {
                    // Picks the node named in the message: the first consolidation node when none
                    // lacks a company, otherwise the first removal candidate.
                    var node = !CollectionHelpers.HasItems(orphanConsolidationNodes)
                        ? nodesToDelete.FirstOrDefault(x => x.NodeTemplate == NodeTemplate.ConsolidationNode)
                        : nodesToDelete.FirstOrDefault(x => consolidationNodesToRemoveIdList.Contains(x.Id));

                    return new ErrorMessage
                    {
                        Code = ErrorCodes.UnableToDeleteOrphanConsolidationNodeInRoot,
                        KeyValues =
                            {
                                new KeyValuePair
                                {
                                    Key = KeyValueName.NodeName,
                                    Value = $"{ node.DisplayName } ({ node.DisplayCode})"
                                }
                            }
                    };
                }
            }

            if (!model.IsRootGroup && CollectionHelpers.HasItems(consolidationNodesToRemoveIdList))
            {
                // Outside the root group, the group's child ids for the reference period are
                // fetched. A removal candidate found among them blocks the delete.
                var nodesIdList = companyService.GetGroupChildren<SelectItem>(model.CompanyId, model.ReferencePeriod).Select(x => x.Value).ToList();

                // Only the first matching candidate is reported, even if several match.
                var nonBoundConsolidationNodes = nodesToDelete.Where(x => consolidationNodesToRemoveIdList.Contains(x.Id)).ToList().FirstOrDefault(x => nodesIdList.Contains(x.Id));

                if (nonBoundConsolidationNodes != null)
                {
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.UnableToDeleteOrphanConsolidationNode,
                        KeyValues =
                            {
                                new KeyValuePair
                                {
                                    Key = KeyValueName.NodeName,
                                    Value = $"{ nonBoundConsolidationNodes.DisplayName } ({ nonBoundConsolidationNodes.DisplayCode})"
                                }
                            }
                    };
                }
            }

            // Leaf usages are looked up for the combined id list. Only the first usage goes into
            // the error, with its company, period and node.
            var boundLeaves = GetLeafUsages(model.PeriodId, consolidationNodesIdList);

            if (CollectionHelpers.HasItems(boundLeaves))
            {
                boundLeaf = CollectionHelpers.GetFirstItem(boundLeaves);

                return new ErrorMessage
                {
                    Code = ErrorCodes.UnableToDeleteBoundConsolidationNode,
                    KeyValues =
                        {
                            new KeyValuePair
                            {
                                Key = KeyValueName.CompanyName,
                                Value = boundLeaf.CompanyName
                            },
                            new KeyValuePair
                            {
                                Key = KeyValueName.PeriodName,
                                Value = boundLeaf.PeriodName
                            },
                            new KeyValuePair
                            {
                                Key = KeyValueName.NodeName,
                                Value = $"{ boundLeaf.NodeName } ({ boundLeaf.NodeCode})"
                            }
                        }
                };
            }

            return null;
        }

        /// <summary>
        /// For each node, fetches its NodeChildren hierarchy and adds to model.IdList only the
        /// children not already selected. It returns all fetched child ids. Example: IdList [1, 2]
        /// and children [2, 3] give an intersection [2], so 3 is added.
        /// </summary>
        private List<int> CollectHierarchyIds(NodeDeleteModel model, List<NodeViewModel> consolidationNodes)
        {
            List<int> childIdList, intersectIds;

            var allChildIdList = new List<int>();

            if (CollectionHelpers.HasItems(consolidationNodes))
            {
                foreach (var node in consolidationNodes)
                {
                    childIdList = unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpGetHierarchy,
                        new SpGetHierarchyInput
                        {
                            Entity = HierarchyEntity.Node,
                            Type = HierarchyType.NodeChildren,
                            Id = node.Id,
                            PeriodId = model.PeriodId
                        }).ToList();

                    allChildIdList.AddRange(childIdList);

                    intersectIds = model.IdList.Intersect(childIdList).ToList();

                    // Every child is already selected. An empty child list also lands here (0 ==
                    // 0), so nothing is added.
                    if (intersectIds.Count == childIdList.Count)
                    {
                        continue;
                    }

                    if (intersectIds.Count == 0)
                    {
                        // None of the children are selected, so the whole child list is appended.
                        model.IdList.AddRange(childIdList);
                    }
                    else if (intersectIds.Count <= childIdList.Count)
                    {
                        // Partial overlap: only the children missing from IdList are appended,
                        // which keeps IdList free of new duplicates from this node.
                        model.IdList.AddRange(childIdList.Except(intersectIds));
                    }
                }
            }

            return allChildIdList;
        }

        /// <summary>
        /// Get leaves for check
        /// </summary>
        private List<LeafUsage> FindLeafUsages(NodeDeleteModel model)
        {
            // Sends the whole IdList as an id table to SpCheckNodeBeforeDelete. JustFirst comes
            // from JustFirstError, so the procedure may return a single row.
            return unitOfWork.CallProcedure<LeafUsage>(SqlStoreProcedures.SpCheckNodeBeforeDelete,
                new SpCheckNodeBeforeDeleteInput
                {
                    TreeId = model.TreeId,
                    PeriodId = model.PeriodId,
                    CompanyId = model.CompanyId,
                    CompanyType = model.CompanyType,
                    JustFirst = model.JustFirstError,
                    Nodes = model.IdList.Select(x => new DbIdListModel(x)).ToList()
                }).ToList();
        }

        /// <summary>
        /// Turns each leaf-usage row into its own dependency error. The result is an empty list
        /// when nothing depends on the nodes.
        /// </summary>
        private List<ErrorMessage> BuildDependencyErrors(NodeDeleteModel model)
        {
            ErrorMessage error;

            var nodesToCheck = new List<ErrorMessage>();

            var leafUsages = FindLeafUsages(model);

            if (leafUsages != null && CollectionHelpers.HasItems(leafUsages))
            {
                foreach (var leafUsage in leafUsages)
                {
                    error = new ErrorMessage
                    {
                        Code = ErrorCodes.UnableToDeleteNodeDueToDependency
                    };

                    error.KeyValues.Add(new KeyValuePair { Key = KeyValueName.NodeName, Value = $"{leafUsage.NodeName} ({leafUsage.NodeCode})" });
                    error.KeyValues.Add(new KeyValuePair { Key = KeyValueName.CompanyName, Value = leafUsage.CompanyName });
                    error.KeyValues.Add(new KeyValuePair { Key = KeyValueName.ItemName, Value = leafUsage.ItemName });
                    // Unlike the other values, the period value is stored with a "Period:" prefix.
                    error.KeyValues.Add(new KeyValuePair { Key = KeyValueName.PeriodName, Value = $"Period:{leafUsage.PeriodName}" });

                    nodesToCheck.Add(error);
                }
            }

            return nodesToCheck;
        }

        /// <summary>
        /// Deletes the given nodes for one period with a single SpNodeCrud Delete call; the
        /// returned rows are discarded.
        /// </summary>
        public void RemoveGroupNodes(List<int> idList, int periodId)
        {
            unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud,
                   new SpNodeCrudInput
                   {
                       ActionType = NodeActionType.Delete,
                       PeriodId = periodId,
                       NodeIdList = idList.Select(x => new DbIdListModel(x)).ToList()
                   }).ToList();
        }

        /// <summary>
        /// Returns the selected ids that no leaf usage refers to, together with an error that lists
        /// every blocking node, or a null error when there are no usages. Example: IdList [1, 2, 3]
        /// with usages on node 2 gives [1, 3] and an error naming node 2.
        /// </summary>
        public Tuple<List<int>, ErrorMessage> CheckSystematicNodesToRemove(NodeDeleteModel model)
        {
            var leafUsages = FindLeafUsages(model);

            var boundNodesIdList = leafUsages.Select(x => x.NodeId).Distinct().ToList();

            var nodesCanDelete = model.IdList.Except(boundNodesIdList).ToList();

            if (leafUsages == null || !CollectionHelpers.HasItems(leafUsages))
            {
                return new Tuple<List<int>, ErrorMessage>(nodesCanDelete, null);
            }

            // There is one entry per usage row, so a node with several usages appears several
            // times in the comma-separated text.
            var invalidNodes = string.Join(",", leafUsages.Select(x => $"{x.NodeName} ({x.NodeCode})"));

            var error = new ErrorMessage
            {
                Code = ErrorCodes.UnableTiDeleteSystematicNodes
            };
            error.KeyValues.Add(new KeyValuePair { Key = KeyValueName.NodeName, Value = invalidNodes });

            return new Tuple<List<int>, ErrorMessage>(nodesCanDelete, error);
        }

        #endregion Nodes

        #region Paste

        public List<NodeViewModel> GetNodesToCopy(NodePasteModel model)
        {
            // Sorts shallower nodes first, then by Priority within a depth.
            return GetNodesByIdList(model.IdList, model.PeriodId, false, false).OrderBy(x => x.Depth).ThenBy(x => x.Priority).ToList();
        }

        /// <summary>
        /// The consolidation check runs only when the target check passes. That check may add nodes
        /// to nodesToCopy and ids to model.IdList.
        /// </summary>
        public ErrorMessage CheckNodesToCopy(NodePasteModel model, List<NodeViewModel> nodesToCopy)
        {
            var nodeError = ValidatePasteTarget(model, nodesToCopy);

            return nodeError ?? ValidateCopyConsolidation(model, nodesToCopy);
        }

        /// <summary>
        /// Rejects a missing parent, a leaf parent, and a parent that already holds any selected
        /// node. Only Coa trees go on to the consolidation-parent rule.
        /// </summary>
        private ErrorMessage ValidatePasteTarget(NodePasteModel model, List<NodeViewModel> nodesToCopy)
        {
            var newParent = GetNode(model.NewParentId, model.PeriodId);

            if (newParent == null)
            {
                return new ErrorMessage { Code = ErrorCodes.RecordNotFound };
            }

            if (newParent.NodeType == NodeType.Leaf)
            {
                return new ErrorMessage { Code = ErrorCodes.UnableToPasteOnLeaf };
            }

            if (nodesToCopy.Any(x => x.ParentId == model.NewParentId))
            {
                return new ErrorMessage { Code = ErrorCodes.UnableToPasteOnOldParent };
            }

            if (newParent.TreeType != TreeType.Coa)
            {
                return null;
            }

            // Copy and cut get different codes for a consolidation-template parent, chosen by
            // model.IsCopy.
            if (newParent.NodeTemplate == NodeTemplate.ConsolidationNode)
            {
                return new ErrorMessage
                {
                    Code = model.IsCopy
                        ? ErrorCodes.UnableToCopyToConsolidationNode
                        : ErrorCodes.UnableToPasteOnConsolidationNode
                };
            }

            return null;
        }

        /// <summary>
        /// Checks copied consolidation nodes that have no ConsolidateCompany against their
        /// NodeParent hierarchy. If the selection has only company-bound consolidation nodes, it
        /// errors by naming the first one.
        /// </summary>
        private ErrorMessage ValidateCopyConsolidation(NodePasteModel model, List<NodeViewModel> nodesToCopy)
        {
            ErrorMessage error;

            if (!nodesToCopy.Any(x => x.NodeTemplate == NodeTemplate.ConsolidationNode))
            {
                return null;
            }

            var ocToCopy = nodesToCopy.Where(x => x.NodeTemplate == NodeTemplate.ConsolidationNode && !x.ConsolidateCompany.HasValue).ToList();

            if (!CollectionHelpers.HasItems(ocToCopy))
            {
                var node = nodesToCopy.FirstOrDefault(x => x.NodeTemplate == NodeTemplate.ConsolidationNode);

                error = new ErrorMessage
                {
                    Code = ErrorCodes.UnableToCopyOrphanConsolidationNode,
                    KeyValues =
                            {
                                new KeyValuePair
                                {
                                    Key = KeyValueName.NodeName,
                                    Value = node.DisplayName
                                }
                            }
                };

                return error;
            }

            // This snapshot is taken before the loop, so nodes added in earlier iterations do not
            // count toward later intersections.
            var idList = nodesToCopy.Select(x => x.Id).ToList();

            foreach (var parent in ocToCopy)
            {
                var relatedCons = unitOfWork.CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetHierarchy,
                    new SpGetHierarchyInput
                    {
                        Entity = HierarchyEntity.Node,
                        Type = HierarchyType.NodeParent,
                        Id = parent.Id,
                        PeriodId = model.PeriodId
                    }).ToList();

                var relatedConsIdList = relatedCons.Select(x => x.Id).ToList();

                var intersectIds = idList.Intersect(relatedConsIdList).ToList();

                // The whole related hierarchy is already selected, including an empty one, so
                // nothing is needed.
                if (intersectIds.Count == relatedCons.Count)
                {
                    continue;
                }

                if (intersectIds.Count == 0)
                {
                    // Filtering against the live model.IdList avoids adding a node twice when an
                    // earlier iteration already added it.
                    relatedCons = relatedCons.Where(x => !model.IdList.Contains(x.Id)).ToList();
                    nodesToCopy.AddRange(relatedCons);
                    model.IdList.AddRange(relatedCons.Select(x => x.Id));
                }
                else if (intersectIds.Count <= relatedCons.Count && parent.CreatedByCategoryId == model.CompanyId)
                {
                    // Partial selection is refused only when the node was created by the
                    // requesting company (CreatedByCategoryId equals CompanyId). Otherwise the
                    // loop moves on without an error.
                    error = new ErrorMessage
                    {
                        Code = ErrorCodes.UnableToCopyConsolidationNodeWithoutChildren,
                        KeyValues =
                            {
                                new KeyValuePair
                                {
                                    Key = KeyValueName.NodeName,
                                    Value = parent.DisplayName
                                }
                            }
                    };

                    return error;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies a subtree depth-first. Each copied node takes the head of newIdentities (Value
        /// becomes the id, Text the code) and removes it, so identities must come in the same
        /// pre-order and be at least as many as the nodes. Example: root R with children C1, C2 and
        /// identities [a, b, c] maps R→a, C1→b, C2→c.
        /// </summary>
        private List<NodeViewModel> MapCopiedTree(NodeViewModel node, NodeViewModel newParent, List<NodeViewModel> nodesToCopy, List<SelectItem> newIdentities)
        {
            var copiedNodes = new List<NodeViewModel>();

            var copiedNode = mapper.Map<NodeViewModel>(node);

            copiedNode.ParentId = newParent.Id;
            // Depth is rebased on the new parent, so the copied subtree gets depths that fit its
            // new position.
            copiedNode.Depth = newParent.Depth + 1;
            copiedNode.Id = CollectionHelpers.GetFirstItem(newIdentities).Value;
            copiedNode.Code = CollectionHelpers.GetFirstItem(newIdentities).Text;
            // Name takes DisplayName when it is not null and falls back to Name.
            copiedNode.Name = node.DisplayName ?? node.Name;

            copiedNodes.Add(copiedNode);

            // The identity is removed only after both reads of the first item, so the next
            // recursive call gets the next one.
            newIdentities.RemoveAt(0);

            if (node.NodeType == NodeType.Leaf)
            {
                return copiedNodes;
            }

            // Children are found by their original ParentId among nodesToCopy, so unselected
            // children are not copied.
            var children = nodesToCopy.Where(x => x.ParentId == node.Id).ToList();

            if (!CollectionHelpers.HasItems(children))
            {
                return copiedNodes;
            }

            foreach (var child in children)
            {
                // The copied node is passed as the new parent, which links each child to its new
                // id and depth.
                var copiedChildren = MapCopiedTree(child, copiedNode, nodesToCopy, newIdentities);

                if (copiedChildren != null)
                {
                    copiedNodes.AddRange(copiedChildren);
                }
            }

            return copiedNodes;
        }

        #endregion Paste

        #region Cut

        /// <summary>
        /// Runs its checks in order: the paste target, the consolidation node in a Coa tree,
        /// mapping results for an Account company on Coa, then the consolidated period for a Holder
        /// company on Coa, Sub or Mapping trees.
        /// </summary>
        public ErrorMessage CheckBeforeCut(NodePasteModel model)
        {
            var node = GetNode(model.NodeId, model.PeriodId);

            var nodes = new List<NodeViewModel> { node };

            var nodeError = ValidatePasteTarget(model, nodes);

            if (nodeError != null)
            {
                return nodeError;
            }

            if (node.TreeType == TreeType.Coa)
            {
                var nodeCoaError = CheckConsolidationNodeCut(node);

                if (nodeCoaError != null)
                {
                    return nodeCoaError;
                }
            }

            if (model.CompanyType == CompanyType.Account && node.TreeType == TreeType.Coa)
            {
                // The tree root id is matched as TreeId in mappingResults. For Account companies
                // this result is final, and the Holder check is never reached.
                return CheckMappingResult(node.RootId.Value, model.PeriodId);
            }

            if (model.CompanyType == CompanyType.Holder && (node.TreeType == TreeType.Coa ||
                                  node.TreeType == TreeType.Sub || node.TreeType == TreeType.Mapping))
            {
                var groupPeriodError = CheckConsolidatedPeriod(model.PeriodId);

                if (groupPeriodError != null)
                {
                    return groupPeriodError;
                }
            }

            return null;
        }

        private ErrorMessage CheckConsolidatedPeriod(int periodId)
        {
            // Any consolidatedPeriods entry whose GroupPeriodId equals the period blocks the cut.
            return !IsConsolidatedPeriod(periodId) ? null : new ErrorMessage { Code = ErrorCodes.UnableToCutDueToConsolidatedPeriod };
        }

        /// <summary>
        /// Check period consolidate
        /// </summary>
        private bool IsConsolidatedPeriod(int periodId)
        {
            return consolidatedPeriods.Any(x => x.GroupPeriodId == periodId);
        }

        private bool HasMappingResult(int rootId, int periodId)
        {
            // A match needs both the same tree root and the same period.
            return mappingResults.Any(x => x.TreeId == rootId && x.PeriodId == periodId);
        }

        /// <summary>
        /// Check mapping result
        /// </summary>
        private ErrorMessage CheckMappingResult(int rootId, int periodId)
        {
            return !HasMappingResult(rootId, periodId) ? null : new ErrorMessage { Code = ErrorCodes.UnableToCutDueToMappingResult };
        }

        private ErrorMessage CheckConsolidationNodeCut(NodeViewModel node)
        {
            // Only a consolidation-template node with a company set is blocked; consolidation
            // nodes without a company pass.
            return node.NodeTemplate != NodeTemplate.ConsolidationNode || !node.ConsolidateCompany.HasValue ? null : new ErrorMessage { Code = ErrorCodes.UnableToCutConsolidationNode };
        }

        #endregion Cut

        #endregion Write Methods
    }
}
