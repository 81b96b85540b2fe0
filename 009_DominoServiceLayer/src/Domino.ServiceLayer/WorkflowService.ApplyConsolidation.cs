/*
 * Runs the apply and recalculation stages of a consolidation job, using state shared on the flow
 * instance (Model, ProcessingUpdate, HasData, UsedInFormulaIds) and calling back into the owning
 * WorkflowService through Owner. ApplyConsolidationAsync stores UsedInFormulaIds, which
 * ApplyConsolidationRecalculationAsync later passes to BuildNodeFormulasAsync, so the apply stage
 * must run first. After each step, ContinueProcessing decides whether to go on; on false, most
 * steps roll back, passing a ConsolidationPoint that marks where the job stopped. Any exception
 * cancels the process, adds an error code to the output and rolls back.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        private sealed partial class ConsolidationFlow
        {
            public async Task ApplyConsolidationAsync()
            {
                try
                {
                    // Moves the process progress on by 3 before any work starts.
                    Owner.processService.SetIncrementValue(ProcessingUpdate.Id, 3);
                    // The AP point stays marked false while the "before" state and the formula ids
                    // are read, and is set to true once both are loaded.
                    Owner.SetConsolidationPointStatus(ProcessingUpdate, ConsolidationPoint.ConsolidationAP, false);
                    // Snapshots the consolidated period states before consolidating, so they can
                    // be compared with PeriodsStepAfter.
                    Model.PeriodsStepBefore = await Owner.periodService.GetConsolidatedPeriodsStateAsync(Model.GroupPeriodId);
                    Model.PeriodCountBefore = Model.PeriodsStepBefore.Count;
                    // Kept on the flow instance for the recalculation stage's
                    // BuildNodeFormulasAsync call.
                    UsedInFormulaIds = await Owner.nodeService.GetUsedValuesInFormulasAsync(Model.GroupPeriodId, CompanyType.Group);
                    Owner.SetConsolidationPointStatus(ProcessingUpdate, ConsolidationPoint.ConsolidationAP, true);

                    //Begin Consolidation
                    HasData = Owner.ContinueProcessing(ProcessingUpdate);
                    // This stop comes before anything has been consolidated, so it returns without
                    // a rollback.
                    if (!HasData)
                        return;
                    await Owner.ExecuteConsolidationAsync(Model, ProcessingUpdate, ProcessStatus.INPROGRESS);
                    //End Consolidation

                    //Get Consolidation Period List
                    Owner.SetConsolidationPointStatus(ProcessingUpdate, ConsolidationPoint.ConsolidationAP, false);
                    // Takes the same snapshot again after consolidating; the before and after
                    // counts are both stored on Model.
                    Model.PeriodsStepAfter = await Owner.periodService.GetConsolidatedPeriodsStateAsync(Model.GroupPeriodId);
                    Model.PeriodCountAfter = Model.PeriodsStepAfter.Count;

                    HasData = Owner.ContinueProcessing(ProcessingUpdate);
                    if (!HasData)
                    {
                        // This stop comes after ExecuteConsolidationAsync has run, so its changes
                        // are rolled back from point BC.
                        await Owner.RollbackConsolidationProcessAsync(Model, ProcessingUpdate, ConsolidationPoint.ConsolidationBC);
                    }
                    //End
                }
                catch (Exception)
                {
                    // The process is cancelled before the error is recorded and the rollback runs.
                    Owner.processService.Cancel(ProcessingUpdate.Id);
                    ((CommonResponse)ProcessingUpdate.Output).Errors.Add(new ErrorMessage
                    {
                        Code = ErrorCodes.ProblemOccuredInApplyingConsolidation
                    });
                    await Owner.RollbackConsolidationProcessAsync(Model, ProcessingUpdate, ConsolidationPoint.ConsolidationBC);
                }
            }

            public async Task ApplyConsolidationRecalculationAsync()
            {
                try
                {
                    //Get periodList
                    var periodIds = Model.PeriodList.Select(x => x.PeriodId).ToList();
                    // The loaded periods are reused by the next four steps, so they are fetched
                    // only once.
                    var periodList = await Owner.periodService.GetPeriodListAsync(periodIds);
                    Owner.SetConsolidationPointStatus(ProcessingUpdate, ConsolidationPoint.ConsolidationAP, true);

                    await Owner.CreateSubTrees(ProcessingUpdate, ProcessStatus.INPROGRESS, Model, periodList);
                    HasData = Owner.ContinueProcessing(ProcessingUpdate);
                    if (!HasData)
                    {
                        // Each stop rolls back from the point of the step just done: KM after
                        // creating subtrees, KQ after the mapping tree, KG after regrouping.
                        await Owner.RollbackConsolidationProcessAsync(Model, ProcessingUpdate, ConsolidationPoint.ConsolidationKM);
                        return;
                    }

                    await Owner.RollingBackMappingTree(ProcessingUpdate, ProcessStatus.INPROGRESS, Model, periodList);
                    HasData = Owner.ContinueProcessing(ProcessingUpdate);
                    if (!HasData)
                    {
                        await Owner.RollbackConsolidationProcessAsync(Model, ProcessingUpdate, ConsolidationPoint.ConsolidationKQ);
                        return;
                    }

                    var groupNodeUpdateOperations = await Owner.RecalculateGroupAsync(ProcessingUpdate, ProcessStatus.INPROGRESS, Model, periodList);
                    HasData = Owner.ContinueProcessing(ProcessingUpdate);
                    if (!HasData)
                    {
                        await Owner.RollbackConsolidationProcessAsync(Model, ProcessingUpdate, ConsolidationPoint.ConsolidationKG);
                        return;
                    }

                    Owner.SetConsolidationPointStatus(ProcessingUpdate, ConsolidationPoint.ConsolidationKi, false);
                    // Uses the UsedInFormulaIds from ApplyConsolidationAsync and the update
                    // operations from RecalculateGroupAsync.
                    var nodeFormulaDic = await Owner.BuildNodeFormulasAsync(Model, ProcessingUpdate, UsedInFormulaIds, groupNodeUpdateOperations, ProcessStatus.INPROGRESS);
                    HasData = Owner.ContinueProcessing(ProcessingUpdate);
                    if (!HasData)
                    {
                        // Uses the same KG point as the stop after RecalculateGroupAsync.
                        await Owner.RollbackConsolidationProcessAsync(Model, ProcessingUpdate, ConsolidationPoint.ConsolidationKG);
                        return;
                    }

                    // A null result means there are no formulas to save, so the job is marked
                    // complete at 100 percent, Ki is set to true, and the save step is skipped.
                    if (nodeFormulaDic == null)
                    {
                        ProcessingUpdate.Percent = 100;
                        Owner.SetConsolidationPointStatus(ProcessingUpdate, ConsolidationPoint.ConsolidationKi, true);
                        return;
                    }

                    await Owner.SaveNodeFormulasAsync(Model, ProcessingUpdate, nodeFormulaDic, ProcessStatus.INPROGRESS);
                    HasData = Owner.ContinueProcessing(ProcessingUpdate);
                    if (!HasData)
                    {
                        // This is the last step, so no return is needed after its rollback.
                        await Owner.RollbackConsolidationProcessAsync(Model, ProcessingUpdate, ConsolidationPoint.ConsolidationKK);
                    }
                }
                catch (Exception)
                {
                    Owner.processService.Cancel(ProcessingUpdate.Id);
                    ((CommonResponse)ProcessingUpdate.Output).Errors.Add(new ErrorMessage
                    {
                        Code = ErrorCodes.ProblemOccuredInApplyingConsolidation
                    });
                    // Rolls back from KK whichever step threw, unlike the stops in the try block,
                    // which use a point for each step.
                    await Owner.RollbackConsolidationProcessAsync(Model, ProcessingUpdate, ConsolidationPoint.ConsolidationKK);
                }
            }
        }
    }
}
