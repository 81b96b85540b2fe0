/*
 * Builds the group and company node update lists for a consolidation. Each method follows the same
 * order: find the adjustments and items the consolidation touches, switch their ineffective state,
 * reload them by id, then ask the adjustment service to recalculate them. The two group methods
 * re-read the process status between steps and return early with the list they have if it no
 * longer matches. They also record progress on the processing update through consolidation points.
 * CreateRollbackNodeUpdatesAsync and BuildGroupNodeUpdatesAsync pass false to the ineffective
 * state and true to recalculation, and the other two methods pass the reverse.
 */
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
  public partial class WorkflowService : IWorkflowService
  {
      /// <summary>
      /// Returns the group node updates for undoing a consolidation, judged by the periods before
      /// it. An empty list means nothing was found or the run was stopped.
      /// </summary>
      private async Task<List<SpGroupNodeUpdate>> CreateRollbackNodeUpdatesAsync(ConsolidationProcessModel consolidation, List<int> categoryIds, ProcessingUpdateModel processingUpdate, ProcessStatus expectedStatus)
      {
          var list = new List<SpGroupNodeUpdate>();

          // Sub-level adjustments are included when no periods exist before, or when every earlier
          // period is NotConsolidated. The creator's category is then appended to the caller's own
          // list, so reusing that list adds it again.
          var involveSub = consolidation.PeriodCountBefore == 0 || consolidation.PeriodsStepBefore.All(m => m.Step == ConsolidationStep.NotConsolidated);
          if (involveSub)
              categoryIds.Add(consolidation.CreatedByCategoryId);

          // if process status has been changed during process, abort process
          if (processService.GetProcessStatus(processingUpdate.Id) != expectedStatus)
              return list;

          // Only a Publish run narrows the lookup to published adjustments. Any other status
          // passes null.
          bool? publishedOnly = null;
          if (expectedStatus == ProcessStatus.Publish)
              publishedOnly = true;

          var ids = await adjustmentService.GetInvolvedAdjustmentsInConsolidationAsync(consolidation.GroupPeriodId, categoryIds, publishedOnly, involveSub);

          // When nothing is involved, the affect step is still marked done so progress can move
          // on, and no recalculation happens.
          if (ids == null)
          {
              SetConsolidationPointStatus(processingUpdate, ConsolidationPoint.AffectAdjustments, true);

              return list;
          }

          if (processService.GetProcessStatus(processingUpdate.Id) != expectedStatus)
              return list;

          // The ids are captured now because the entities are fetched again after their state
          // changes.
          var adjIds = ids.Item1.Select(m => m.Id).ToList();
          var adjItemIds = ids.Item2.Select(m => m.Id).ToList();

          #region ei dorosti

          await adjustmentService.SetIneffectiveStateAsync(ids.Item1, ids.Item2, false);

          // Marking recalculation as pending before the status check means a stop at this point
          // leaves RecalculatePeriodGroupLinks recorded as unfinished.
          SetConsolidationPointStatus(processingUpdate, ConsolidationPoint.AffectAdjustments, true);
          SetConsolidationPointStatus(processingUpdate, ConsolidationPoint.RecalculatePeriodGroupLinks, false);

          if (processService.GetProcessStatus(processingUpdate.Id) != expectedStatus)
              return list;
          // These are loaded after SetIneffectiveStateAsync, so recalculation works on entities
          // fetched after the state change.
          var adjsOut = adjustmentService.GetAdjustments(adjIds);
          var adjItemsOut = adjustmentItemService.GetAdjustmentItems(adjItemIds, false);

          list = await adjustmentService.RecalculateAdjustmentsInGroupAsync(consolidation.GroupPeriodId, consolidation.CreatedByCategoryId,
                                      consolidation.CreatedByUserId, adjsOut, adjItemsOut, true);

          SetConsolidationPointStatus(processingUpdate, ConsolidationPoint.RecalculatePeriodGroupLinks, true);
          #endregion dorosti

          return list;
      }

      /// <summary>
      /// This is the forward counterpart of the rollback method. It uses the periods after the
      /// consolidation, never filters to published adjustments, and checks the status only after
      /// the lookup.
      /// </summary>
      private async Task<List<SpGroupNodeUpdate>> CreateGroupNodeUpdatesAsync(ConsolidationProcessModel consolidation, List<int> categoryIds, ProcessingUpdateModel processingUpdate, ProcessStatus targetStatus)
      {
          var list = new List<SpGroupNodeUpdate>();

          var involveSub = consolidation.PeriodCountAfter == 0 || consolidation.PeriodsStepAfter.All(m => m.Step == ConsolidationStep.NotConsolidated);
          if (involveSub)
              categoryIds.Add(consolidation.CreatedByCategoryId);

          var ids = await adjustmentService.GetInvolvedAdjustmentsInConsolidationAsync(consolidation.GroupPeriodId, categoryIds, false, involveSub);

          if (ids == null)
          {
              // An empty lookup still completes the InActiveSignaturesAndFillZeroes point, so a
              // later step is not blocked.
              SetConsolidationPointStatus(processingUpdate, ConsolidationPoint.InActiveSignaturesAndFillZeroes, true);

              return list;
          }

          // if process status has been changed during process, abort process
          if (processService.GetProcessStatus(processingUpdate.Id) != targetStatus)
              return list;

          var adjIds = ids.Item1.Select(m => m.Id).ToList();
          var adjItemIds = ids.Item2.Select(m => m.Id).ToList();

          await adjustmentService.SetIneffectiveStateAsync(ids.Item1, ids.Item2, true);

          SetConsolidationPointStatus(processingUpdate, ConsolidationPoint.InActiveSignaturesAndFillZeroes, true);
          // RecalculateGroupAdjustments stays false until the recalculation returns, so an early
          // exit shows where work stopped.
          SetConsolidationPointStatus(processingUpdate, ConsolidationPoint.RecalculateGroupAdjustments, false);

          if (processService.GetProcessStatus(processingUpdate.Id) != targetStatus)
              return list;

          var adjsOut = adjustmentService.GetAdjustments(adjIds);
          var adjItemsOut = adjustmentItemService.GetAdjustmentItems(adjItemIds, false);

          list = await adjustmentService.RecalculateAdjustmentsInGroupAsync(consolidation.GroupPeriodId, consolidation.CreatedByCategoryId,
                                      consolidation.CreatedByUserId, adjsOut, adjItemsOut, false);

          SetConsolidationPointStatus(processingUpdate, ConsolidationPoint.RecalculateGroupAdjustments, true);

          return list;
      }

    #region MoveToProcessHub

    /// <summary>
    /// This is the company-tree version. It is scoped by period, tree and added sheets, and always
    /// includes sub-level adjustments. It has no status checks or progress points, so it runs to
    /// the end once started.
    /// </summary>
    private async Task<List<SpCompanyNodeUpdate>> BuildGroupNodeUpdatesAsync(MappingResultRequirements requirements)
    {
        var list = new List<SpCompanyNodeUpdate>();

        var ids = await adjustmentService.GetInvolvedAdjustmentsInConsolidationAsync(requirements.PeriodId,
                        requirements.Tree.Value, requirements.AddedSheets, true);
        // A null lookup gives an empty list, and no state is changed.
        if (ids == null)
           return list;
        #region dorosti
        await adjustmentService.SetIneffectiveStateAsync(ids.Item1, ids.Item2, false);
        var adjIds = ids.Item1.Select(m => m.Id).ToList();
        var adjItemIds = ids.Item2.Select(m => m.Id).ToList();

        var adjsOut = adjustmentService.GetAdjustments(adjIds);
        var adjItemsOut = adjustmentItemService.GetAdjustmentItems(adjItemIds, false);

        list = await adjustmentService.RecalculateAdjustmentsInCompanyAsync(requirements.PeriodId, requirements.Tree.Value,
            requirements.CreatedByCategoryId, requirements.CreatedByUserId, adjsOut, adjItemsOut, true);

        
        #endregion dorosti

        return list;
    }

    /// <summary>
    /// This mirrors BuildGroupNodeUpdatesAsync, but it excludes sub-level adjustments, sets the
    /// ineffective state to true and recalculates with false.
    /// </summary>
    private async Task<List<SpCompanyNodeUpdate>> BuildTreeNodeUpdatesAsync(MappingResultRequirements requirements)
    {
        var list = new List<SpCompanyNodeUpdate>();

        var ids = await adjustmentService.GetInvolvedAdjustmentsInConsolidationAsync(requirements.PeriodId,
                        requirements.Tree.Value, requirements.AddedSheets, false);
        if (ids == null)
           return list;
        await adjustmentService.SetIneffectiveStateAsync(ids.Item1, ids.Item2, true);
        var adjsOut = adjustmentService.GetAdjustments(ids.Item1.Select(m => m.Id).ToList());
        var adjItemsOut = adjustmentItemService.GetAdjustmentItems(ids.Item2.Select(m => m.Id).ToList(), false);

        list = await adjustmentService.RecalculateAdjustmentsInCompanyAsync(requirements.PeriodId, requirements.Tree.Value,
            requirements.CreatedByCategoryId, requirements.CreatedByUserId, adjsOut, adjItemsOut, false);

        return list;
    }
    #endregion

    }
}
