/*
 * Re-applies ownerships and mapping trees for periods whose consolidation step moved between their
 * InitialStep and their current Step. RollingBackMappingTree disables ownerships for periods that
 * dropped below CalculateOwnerships and enables them for periods that rose to it. When
 * PeriodCountAfter is zero it instead disables every ownership of the group period. Otherwise it
 * then updates indirect ownerships and commits. CreateSubTrees rebuilds mapping trees and then sub
 * trees for periods that left or entered NotConsolidated. Both re-read the process status before
 * each service call and stop as soon as it differs from the status passed in, and both record each
 * point as not done when it starts and done when it finishes.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using ExcelDataReader;
using Domino.Security;
using Domino.Utility.Extensions;
using static Domino.Utility.Extensions.ExecuteHandler;
using Domino.ChartHandler;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        #region Consolidation Process Service

        /// <summary>
        /// Rolling Back Ownerships For Locked And Approved Periods
        /// Updating Indirect Ownerships
        /// </summary>
        private async Task RollingBackMappingTree(ProcessingUpdateModel processInfo, ProcessStatus status,
            ConsolidationProcessModel model, List<Period> periodList)
        {
            // The status passed in is the expected one; any change, such as a cancellation, ends
            // the method here and at each later check, leaving the last started point recorded as
            // not done.
            if (processService.GetProcessStatus(processInfo.Id) != status) return;
            var lockedPeriodIds = GetLockedPeriodIds(model.PeriodList);
            var approvedPeriodIds = GetApprovedPeriodIds(model.PeriodList);
            // There is nothing to roll back unless some period crossed the CalculateOwnerships
            // boundary in one direction or the other.
            if (!CollectionHelpers.HasItems(approvedPeriodIds) && !CollectionHelpers.HasItems(lockedPeriodIds)) return;
            SetConsolidationPointStatus(processInfo, ConsolidationPoint.RollingBackMappingTree, false);
            // With no periods left, the whole ownership set of the group period is disabled rather
            // than adjusted per period; this path skips the indirect-ownership update and commit
            // below but still reaches the final GL-entries mark.
            if (model.PeriodCountAfter == 0)
            {
                if (processService.GetProcessStatus(processInfo.Id) != status) return;
                await ownershipService.DisableAllOwnershipsAsync(model.GroupPeriodId);
                SetConsolidationPointStatus(processInfo, ConsolidationPoint.RollingBackMappingTree, true);
            }
            else
            {
                if (CollectionHelpers.HasItems(lockedPeriodIds))
                {
                    // Holds the CreatedByCategoryId of each locked period rather than its id;
                    // locked ids with no match in periodList add nothing.
                    var newPeriodIdList = periodList.Where(p => lockedPeriodIds.Contains(p.Id)).Select(p => p.CreatedByCategoryId).ToList();
                    if (processService.GetProcessStatus(processInfo.Id) != status) return;
                    await ownershipService.DisabledOwnershipsAsync(model.GroupPeriodId, newPeriodIdList);
                    SetConsolidationPointStatus(processInfo, ConsolidationPoint.RollingBackMappingTree, false);
                }

                if (CollectionHelpers.HasItems(approvedPeriodIds))
                {
                    // Approved ids are matched against the CompanyPeriodId of the group's
                    // consolidated periods, and the matching CompanyId values are what
                    // EnableOwnershipAsync receives.
                    var consolidatedPeriodIdList = (await periodService.GetConsolidatedPeriodsAsync(model.GroupPeriodId))
                        .Where(p => approvedPeriodIds.Contains(p.CompanyPeriodId))
                        .Select(p => p.CompanyId)
                        .ToList();
                    if (processService.GetProcessStatus(processInfo.Id) != status) return;
                    await ownershipService.EnableOwnershipAsync(model.GroupPeriodId, consolidatedPeriodIdList);
                    SetConsolidationPointStatus(processInfo, ConsolidationPoint.RollingBackMappingTree, false);
                }

                // Closes the ownership point and opens the GL-entries point before indirect
                // ownerships are updated and all pending changes go out in one bulk commit.
                SetConsolidationPointStatus(processInfo, ConsolidationPoint.RollingBackMappingTree, true);
                SetConsolidationPointStatus(processInfo, ConsolidationPoint.RollingBackGlEntriesForMappingTree, false);
                if (processService.GetProcessStatus(processInfo.Id) != status) return;
                ownershipService.UpdateIndirectOwnerships(model.GroupPeriodId, model.CreatedByCategoryId, model.CreatedByUserId);
                await unitOfWork.BulkCommitAsync();
            }

            SetConsolidationPointStatus(processInfo, ConsolidationPoint.RollingBackGlEntriesForMappingTree, true);
        }

        /// <summary>
        /// Create Mapping Trees, Sub Trees And Transactions
        /// </summary>
        private async Task CreateSubTrees(ProcessingUpdateModel processInfo, ProcessStatus status,
            ConsolidationProcessModel model, List<Period> periodList)
        {
            if (processService.GetProcessStatus(processInfo.Id) != status) return;
            var openPeriodIds = GetOpenPeriodIds(model.PeriodList);
            var draftPeriodIds = GetDraftPeriodIds(model.PeriodList);
            if (!CollectionHelpers.HasItems(draftPeriodIds) && !CollectionHelpers.HasItems(openPeriodIds)) return;
            SetConsolidationPointStatus(processInfo, ConsolidationPoint.CreatingMappingTreeAndTransaction, false);
            // Both lists carry CreatedByCategoryId values: open periods go in as the new list,
            // draft periods as the not-new list.
            var newPeriodIdList = periodList.Where(p => openPeriodIds.Contains(p.Id)).Select(p => p.CreatedByCategoryId).ToList();
            var notNewPeriodIdList = periodList.Where(p => draftPeriodIds.Contains(p.Id)).Select(p => p.CreatedByCategoryId).ToList();
            if (processService.GetProcessStatus(processInfo.Id) != status) return;
            await periodService.UpdateMappingTreesIntegrationAsync(model.GroupPeriodId,
                model.CreatedByCategoryId, model.CreatedByUserId, newPeriodIdList, notNewPeriodIdList);
            SetConsolidationPointStatus(processInfo, ConsolidationPoint.CreatingMappingTreeAndTransaction, true);
            // Sub trees are built only after the mapping-tree point is marked done and the status
            // still matches.
            if (processService.GetProcessStatus(processInfo.Id) != status) return;
            SetConsolidationPointStatus(processInfo, ConsolidationPoint.CreatingSubTreeAndTransaction, false);
            await periodService.UpdateSubTreesIntegrationAsync(model.GroupPeriodId, model.CreatedByCategoryId);
            SetConsolidationPointStatus(processInfo, ConsolidationPoint.CreatingSubTreeAndTransaction, true);
        }

        #endregion
    }
}
