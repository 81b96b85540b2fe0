/*
 * Recomputes adjustment results after a previous period is copied, and reverts a failed group
 * consolidation. RecalculateFormulasAfterCopyPreviousPeriodV2 collects the adjustments involved in
 * the destination period's consolidation, recalculates them, and records the affected trees, group
 * node updates and formula keys in the copy model. ConsolidationRunner holds the failure state.
 * Its RunAsync reverts the consolidation, then rebuilds trees and formulas, but only when the
 * failure came after the Started or None point. Each normal exit of RunAsync sets progress to
 * zero, appends any stored error and marks FailurePoint.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.FileIO;
using Domino.FileStorage;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        #region Consolidation


        /// <summary>
        /// Writes only into copyInfo.RecalculationModel, adding tree models, group node updates and
        /// final-value keys for every recalculated adjustment item.
        /// </summary>
        private async Task RecalculateFormulasAfterCopyPreviousPeriodV2(PeriodCopyModel copyInfo)

        {
            // DestinationPeriodId must have a value here, or reading Value throws.
            var destinationPeriodId1 = copyInfo.DestinationPeriodId.Value;
            var consolidatedPeriods = await periodService.GetConsolidatedPeriodsAsync(destinationPeriodId1);

            var groupConsolidatedPeriodIds = consolidatedPeriods.Select(t => t.CompanyId).ToList();

            // The copying company is added to the consolidated companies, so its own adjustments
            // are included in the lookup.
            groupConsolidatedPeriodIds.Add(copyInfo.CompanyId);
            var adjs =
            await adjustmentService.GetInvolvedAdjustmentsInConsolidationAsync(destinationPeriodId1, groupConsolidatedPeriodIds,
                true, true);

            // A null result leaves the recalculation model unchanged.
            if (adjs != null)
            {
                // Loaded once so that node codes can be resolved for the modified keys below.
                var nodes = await nodeService.GetAllNodesOfPeriodAsync(destinationPeriodId1, false);
                var adjustmentIds = adjs.Item1.Select(t => t.Id).ToList();
                var adjustmentItemIds = adjs.Item2.Select(t => t.Id).ToList();
                // The ineffective flag is written before the adjustments and items are reloaded by
                // id, so the recalculation works on the updated records.
                await adjustmentService.SetIneffectiveStateAsync(adjs.Item1, adjs.Item2, false);
                var adjustments = adjustmentService.GetAdjustments(adjustmentIds);
                var adjustmentItems = adjustmentItemService.GetAdjustmentItems(adjustmentItemIds, false);
                await adjustmentService.RecalculateAdjustmentsInGroupAsync
               (
                destinationPeriodId1,
                copyInfo.CompanyId,
                copyInfo.UserId,
                adjustments,
                adjustmentItems,
                true
                );

                // One pass per tree. A tree already present in the model is reused, so updates
                // from other steps accumulate in it.
                foreach (var item in adjustmentItems.GroupBy(t => t.TreeId).ToList())
                {
                    var treeRcModel = copyInfo.RecalculationModel.TreeRecalculationModels.FirstOrDefault(t => t.TreeId == item.Key);
                    if (treeRcModel == null)
                    {
                        // Trees not yet tracked are registered as UnConsolidatedTranslated.
                        treeRcModel = new TreeRecalculationModel
                        {
                            TreeId = item.Key,
                            TreeType = TreeType.UnConsolidatedTranslated
                        };
                        copyInfo.RecalculationModel.TreeRecalculationModels.Add(treeRcModel);
                    }
                    // A missing CompanyId becomes 0 in the group node update.
                    treeRcModel.GroupNodeUpdates.AddRange(item.Select(t => new SpGroupNodeUpdate
                    {
                        NodeId = t.NodeId,
                        CompanyId = t.CompanyId ?? 0
                    }));

                    foreach (var adjItem in item)
                    {
                        // Items whose node is not among the period's nodes still produce group
                        // node updates but get no modified key.
                        var node = nodes.FirstOrDefault(t => t.Id == adjItem.NodeId);
                        if (node != null)
                        {
                            // Node code A100 and company 5 give the key "A100_5_FinalValue".
                            copyInfo.RecalculationModel.FinalModifiedKeys
                                .Add($"{node.Code}_{adjItem.CompanyId}_{FormulaValueSource.FinalValue}");
                        }

                    }

                }

            }

        }

        /// <summary>
        /// The caller fills in the fields, then calls RunAsync for a revert or Rollback to report
        /// that rollback failed.
        /// </summary>
        private sealed class ConsolidationRunner
        {
            public ConsolidationPoint Point;
            public WorkflowService Service;
            public ConsolidationProcessModel ProcessModel;
            public ProcessingUpdateModel ProgressModel;
            public ErrorMessage Error;
            /// <summary>
            /// Marked once RunAsync finishes, on every return path.
            /// </summary>
            public ConsolidationPoint FailurePoint;

            internal async Task RunAsync()
            {
                var usedValues = new List<KeyValuePair>();
                // Used values feed only the formula rebuild, which runs only for later failure
                // points.
                if (Point != ConsolidationPoint.Started && Point != ConsolidationPoint.None)
                {
                    usedValues = await Service.nodeService.GetUsedValuesInFormulasAsync(ProcessModel.GroupPeriodId, CompanyType.Group);
                }

                // The state and count taken before and after the revert let the caller compare
                // which consolidated periods changed.
                ProcessModel.PeriodsStepBefore = await Service.periodService.GetConsolidatedPeriodsStateAsync(ProcessModel.GroupPeriodId);
                ProcessModel.PeriodCountBefore = ProcessModel.PeriodsStepBefore.Count;

                await Service.ExecuteConsolidationAsync(ProcessModel, ProgressModel, ProcessStatus.Reverting);

                ProcessModel.PeriodsStepAfter = await Service.periodService.GetConsolidatedPeriodsStateAsync(ProcessModel.GroupPeriodId);
                ProcessModel.PeriodCountAfter = ProcessModel.PeriodsStepAfter.Count;

                // A failure at Started or None needs only the revert, with no tree or formula
                // rebuild.
                if (Point == ConsolidationPoint.Started || Point == ConsolidationPoint.None)
                {
                    ProgressModel.Percent = 0;
                    if (Error != null)
                    {
                        ((CommonResponse)ProgressModel.Output).Errors.Add(Error);
                    }
                    Service.SetConsolidationPointStatus(ProgressModel, FailurePoint, true);
                    return;
                }

                var periodIds = ProcessModel.PeriodList.Select(t => t.PeriodId).ToList();
                var periods = await Service.periodService.GetPeriodListAsync(periodIds);

                // The order matters: subtrees and mapping trees are restored before the group
                // recalculation, whose node updates drive the formula build.
                await Service.CreateSubTrees(ProgressModel, ProcessStatus.Reverting, ProcessModel, periods);
                await Service.RollingBackMappingTree(ProgressModel, ProcessStatus.Reverting, ProcessModel, periods);
                var groupNodeUpdates = await Service.RecalculateGroupAsync(ProgressModel, ProcessStatus.Reverting, ProcessModel, periods);

                var nodeFormulas = await Service.BuildNodeFormulasAsync(ProcessModel, ProgressModel, usedValues, groupNodeUpdates, ProcessStatus.Reverting);
                // A null result means formula building failed. FormulaCalculationFailed is marked
                // as well as the original failure point.
                if (nodeFormulas == null)
                {
                    ProgressModel.Percent = 0;
                    if (Error != null)
                    {
                        ((CommonResponse)ProgressModel.Output).Errors.Add(Error);
                    }
                    Service.SetConsolidationPointStatus(ProgressModel, ConsolidationPoint.FormulaCalculationFailed, true);
                    Service.SetConsolidationPointStatus(ProgressModel, FailurePoint, true);
                    return;
                }

                // The revert ends by saving the rebuilt formulas, and then the status is reported.
                await Service.SaveNodeFormulasAsync(ProcessModel, ProgressModel, nodeFormulas, ProcessStatus.Reverting);

                ProgressModel.Percent = 0;
                if (Error != null)
                {
                    ((CommonResponse)ProgressModel.Output).Errors.Add(Error);
                }
                Service.SetConsolidationPointStatus(ProgressModel, FailurePoint, true);
            }

            /// <summary>
            /// Runs synchronously. It adds a rollback error to the output and marks RollbackFailed
            /// with the flag false, unlike the true used in RunAsync.
            /// </summary>
            internal Task Rollback()
            {
                ((CommonResponse)ProgressModel.Output).Errors.Add(new ErrorMessage
                {
                    Code = ErrorCodes.ProblemOccuredInRollbackConsolidation
                });
                Service.SetConsolidationPointStatus(ProgressModel, ConsolidationPoint.RollbackFailed, false);
                return Task.CompletedTask;
            }
        }

        #endregion
    }
}
