using Domino.DataLayer.Constants;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ValueType = Domino.CommonResource.Enums.ValueType;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        private List<Tree> CheckDeletedNodes(List<int> idList, int periodId)
        {
            return trees.Where(p => p.PeriodId == periodId && idList.Contains(p.Id)).ToList();
        }

        private List<TreeViewModel> GetTreeList(TreeRootFilterModel model)
        {
            return unitOfWork.CallProcedure<TreeViewModel>(
                SqlStoreProcedures.SpGetTreeList,
                new SpGetTreeListInput
                {
                    PeriodId = model.PeriodId,
                    CompanyId = model.CompanyId,
                    JustInherited = model.JustInherited,
                    ValueTypes = model.ValueTypes.Select(p => new DbIdListModel {Id = (int) p}).ToList(),
                    AssignmentTypes = model.AssignmentTypes.Select(p => new DbIdListModel {Id = (int) p}).ToList(),
                    TreeTypes = model.TreeTypes.Select(p => new DbIdListModel {Id = (int) p}).ToList()
                }).ToList();
        }

        public bool IsMappingEnabled(int companyId, int periodId)
        {
            var mappingState = unitOfWork
                .CallProcedure<ValueConnection>(
                    SqlStoreProcedures.SpChecksOnTree,
                    new SpChecksOnTreeInput
                    {
                        CheckType = TreeCheckType.MappingState,
                        PeriodId = periodId,
                        CompanyId = companyId
                    })
                .FirstOrDefault(p => p.FirstItem == periodId);
            return mappingState != null && mappingState.SecondItem > 0;
        }

        public Dictionary<int, bool> GetMappingEnableState(int companyId, int periodId)
        {
            var states = unitOfWork
                .CallProcedure<ValueConnection>(
                    SqlStoreProcedures.SpChecksOnTree,
                    new SpChecksOnTreeInput
                    {
                        CheckType = TreeCheckType.MappingState,
                        PeriodId = periodId,
                        CompanyId = companyId
                    })
                .Distinct()
                .ToList();
            return states.ToDictionary(p => p.FirstItem, p => p.SecondItem > 0);
        }

        public bool HasGroupTreeVersionChanged(int treeId, int periodId)
        {
            return unitOfWork.CallProcedure<bool>(
                    SqlStoreProcedures.SpChecksOnTree,
                    new SpChecksOnTreeInput
                    {
                        CheckType = TreeCheckType.HasGroupTreeVersionChanged,
                        NodeId = treeId,
                        PeriodId = periodId
                    })
                .FirstOrDefault();
        }

        public TreeDiffModel GetTreeVersions(TreeDiffFilterModel model)
        {
            model.IsConflict = HasGroupTreeVersionChanged(model.TreeId, model.PeriodId);

            var (references, currents) = GetTreeDifferences(model);

            return new TreeDiffModel
            {
                ReferenceTree = references.GenerateBranches(),
                CurrentTree = currents.GenerateBranches()
            };
        }

        private Tuple<List<NodeCompareModel>, List<NodeCompareModel>> GetTreeDifferences(
            TreeDiffFilterModel model)
        {
            var referenceSearching = new SearchingModel
            {
                SearchKey = model.ReferenceSearchKey
            };

            var currentSearching = new SearchingModel
            {
                SearchKey = model.CurrentSearchKey
            };

            return unitOfWork.CallProcedure<NodeCompareModel, NodeCompareModel>(
                SqlStoreProcedures.SpGetTreeDifferences,
                new SpGetTreeDifferencesInput
                {
                    TreeId = model.TreeId,
                    PeriodId = model.PeriodId,
                    CompanyId = model.CompanyId,
                    UserId = model.UserId,
                    RefSearchKey = model.ReferenceSearchKey,
                    RefSearchType = model.ReferenceFilterType,
                    RefPatternSearch = referenceSearching.IsPatternSearch,
                    CurrentSearchKey = model.CurrentSearchKey,
                    CurrentSearchType = model.CurrentFilterType,
                    CurrentPatternSearch = currentSearching.IsPatternSearch,
                    Conflict = model.IsConflict
                }
            );
        }

        public bool IsNewTree(int treeId, int periodId)
        {
            return !trees.Any(p => p.Id == treeId && p.PeriodId == periodId);
        }

// Out of the build: written against node synchronization groups (NodeViewModel.SynchronizationGroupId), which no
// part's model holds, and nothing calls this overload.
#if NODE_SYNCHRONIZATION_GROUPS
        private List<int> ExecuteNodeCrud(List<int> nodeIds, int sourcePeriodId, int destinationPeriodId)
        {
            var invalidNodes = new List<int>();
            var synchronizationGroupIds =
                GetNodesByIdList(nodeIds, sourcePeriodId)
                    .Where(p => p.SynchronizationGroupId.HasValue)
                    .Select(p => p.Id)
                    .ToList();
            var destinationSynchronizationGroupIds =
                GetNodesByIdList(nodeIds, destinationPeriodId)
                    .Where(p => p.SynchronizationGroupId.HasValue)
                    .Select(p => p.Id)
                    .ToList();
            var notExistedNodesInDestination =
                synchronizationGroupIds.Except(destinationSynchronizationGroupIds).ToList();
            var notExistedNodesInSource =
                destinationSynchronizationGroupIds.Except(synchronizationGroupIds).ToList();
            if (notExistedNodesInDestination.HasItems())
                invalidNodes.AddRange(GetNodesDescendentIdList(notExistedNodesInDestination, sourcePeriodId));
            if (notExistedNodesInSource.HasItems())
                invalidNodes.AddRange(GetNodesDescendentIdList(notExistedNodesInSource, destinationPeriodId));
            return invalidNodes;
        }
#endif

        public ErrorMessage HandleNewTree(TreeSyncModel model)
        {
            if (model.AcceptAll)
            {
                if (!IsTreeNameUnique(model.PeriodId, 0, model.Tree.Name))
                {
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.TreeWithSameNameAlreadyExisted
                    };
                }

                ApplyChangeLogs(model);
            }

            if (model.RejectAll)
            {
                InsertAcceptedChangeLogs(model);
            }

            return null;
        }

        private bool HasAcceptedChangeLog(int nodeId, int periodId, int refPeriodId)
        {
            var actionLog = treeChangeLogs
                .FirstOrDefault(p =>
                    p.PeriodId == periodId &&
                    p.NodeId == nodeId &&
                    (int) p.TreeLogType == (int) TreeLogType.SynchronizationGroupIdChanged);

            if (actionLog == null)
                return false;

            var logState = treeChangeLogStates
                .FirstOrDefault(p =>
                    p.PeriodId == refPeriodId &&
                    p.LogId == actionLog.Id
                );

            return logState != null && logState.TreeChangeAcceptance == TreeChangeAcceptance.Rejected;
        }

        public List<ErrorMessage> ValidateTreeChangesToSync(TreeSyncModel model)
        {
            var errors = new List<ErrorMessage>();
            if (model.RejectAll || model.Rejected.HasItems())
            {
                return errors;
            }

            if (model.CompanyType == CompanyType.OperationCo && model.Tree.TreeType == TreeType.Profit &&
                HasMappingResult(model.Id, model.PeriodId))
            {
                errors.Add(new ErrorMessage {Code = ErrorCodes.UnableToSyncDueToMappingResult});
                return errors;
            }

            if (model.CompanyType == CompanyType.CorporateAdmin && IsConsolidatedPeriod(model.PeriodId))
            {
                errors.Add(new ErrorMessage {Code = ErrorCodes.UnableToSyncDueToConsolidation});
                return errors;
            }

            if (model.LogCategories.TryGetValue(TreeLogType.ParentIdChanged,
                    out var parentIdChangedLogs) && parentIdChangedLogs.HasItems())
            {
                var moveErrors = ValidateAddedNodes(model, parentIdChangedLogs);
                if (moveErrors != null)
                {
                    errors.AddRange(moveErrors);
                }
            }

            if (model.LogCategories.TryGetValue(TreeLogType.JsonContentChanged,
                    out var jsonContentChangedLogs) && jsonContentChangedLogs.HasItems())
            {
                var changeErrors = ValidateDeletedNodes(model, jsonContentChangedLogs);
                if (changeErrors != null)
                {
                    errors.AddRange(changeErrors);
                }
            }

            if (model.LogCategories.TryGetValue(TreeLogType.DescendentListChanged,
                    out var descendentListChangedLogs) && descendentListChangedLogs.HasItems())
            {
                var descendentErrors = ValidateMovedNodes(model
                    , descendentListChangedLogs
                    , parentIdChangedLogs?.Select(p => p.NodeId).ToList() ?? new List<int>());
                if (descendentErrors != null)
                {
                    errors.AddRange(descendentErrors);
                }
            }

            if (model.LogCategories.TryGetValue(TreeLogType.DeleteRole,
                    out var deleteLogs) && deleteLogs.HasItems())
            {
                var deleteError = ValidateNodeTypeChanges(model, deleteLogs);
                if (deleteError != null)
                {
                    errors.Add(deleteError);
                }
            }

            if (model.LogCategories.TryGetValue(TreeLogType.TreeValueChanged,
                    out var treeValueChangeLogs) && treeValueChangeLogs.HasItems())
            {
                var treeValueError = CollectNodeRemovalErrors(model, treeValueChangeLogs);
                if (treeValueError != null)
                {
                    errors.AddRange(treeValueError);
                }
            }

            if (model.LogCategories.TryGetValue(TreeLogType.MappingStateChanged,
                out var mappingStateChangeLogs) && mappingStateChangeLogs.HasItems())
            {
                var mappingStateErrors = ValidateRepeatedCodes(model, mappingStateChangeLogs);
                if (mappingStateErrors != null)
                {
                    errors.AddRange(mappingStateErrors);
                }
            }

            return errors;
        }

        public TreeSyncResponse SyncTree(TreeSyncModel model)
        {
            var response = new TreeSyncResponse();
            if (!model.IsConflict)
                return response;

            if (model.RejectAll || model.Rejected.HasItems())
            {
                InsertAcceptedChangeLogs(model);
                return response;
            }

            response = SyncTreeChanges(model);
            return response;
        }

        public List<ErrorMessage> ValidateTreeChangesToRestore(TreeSyncModel model)
        {
            var errors = new List<ErrorMessage>();
            if (model.IsConflict || !model.Accepted.HasItems())
            {
                return errors;
            }

            var removedNodes = new List<int>();
            var typeChangedNodes = new List<int>();
            var accountTypeChangedNodes = new List<int>();
            var parentIdChangedNodes = new List<int>();
            foreach (var referenceNode in model.ReferenceNodes)
            {
                var currentNode = model.CurrentNodes.FirstOrDefault(p => p.Id == referenceNode.Id);
                if (currentNode == null)
                {
                    removedNodes.Add(referenceNode.Id);
                    continue;
                }

                if (referenceNode.NodeType != currentNode.NodeType)
                {
                    typeChangedNodes.Add(referenceNode.Id);
                }

                if (referenceNode.AccountType != currentNode.AccountType)
                {
                    accountTypeChangedNodes.Add(referenceNode.Id);
                }

                if (referenceNode.ParentId != currentNode.ParentId)
                {
                    parentIdChangedNodes.Add(referenceNode.Id);
                }
            }

            if (removedNodes.HasItems())
            {
                var moveErrors = ValidateDeletedNodes(model, removedNodes);
                if (moveErrors.HasItems())
                    errors.AddRange(moveErrors);
            }

            if (typeChangedNodes.HasItems())
            {
                var changeCompanyErrors = ValidateSyncChanges(model, typeChangedNodes);
                if (changeCompanyErrors != null)
                    errors.Add(changeCompanyErrors);
            }

            if (accountTypeChangedNodes.HasItems())
            {
                var changeAccountTypeErrors = CollectNodeRemovalErrors(model, accountTypeChangedNodes);
                if (changeAccountTypeErrors.HasItems())
                    errors.AddRange(changeAccountTypeErrors);
            }

            if (parentIdChangedNodes.HasItems())
            {
                var moveErrors = ValidateMovedNodes(model, parentIdChangedNodes, removedNodes);
                if (moveErrors.HasItems())
                    errors.AddRange(moveErrors);
            }

            return errors;
        }
    }
}
