/*
 * Loads a period's adjustments and their items for confirmation, optionally filtered by the
 * ineffective flag, and bulk-marks a period's main-tree adjustments and items as ineffective and
 * confirmed. Items are fetched by the ids of the adjustments just loaded.
 */
using AutoMapper.QueryableExtensions;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.FileIO;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class AdjustmentService : BaseSqlStoredService, IAdjustmentService
    {
        public async Task<Tuple<List<Adjustment>, List<AdjustmentItem>>> GetAdjustmentAndItemForConfirmation(int periodId, int treeId, List<int> balanceSheetIds, bool? ineffective)
        {
            // A null ineffective drops that filter and matches both flags; results come back in
            // ascending Priority order.
            List<Adjustment> adjustments = await adjustmentSet.Where(i => i.PeriodId == periodId && i.TreeId == treeId && balanceSheetIds.Contains(i.BalanceSheetId.Value) && (!ineffective.HasValue || i.Ineffective == ineffective)).OrderBy(i => i.Priority).ToListAsync();
            // Returns null rather than empty lists when nothing matches, so callers must check for
            // null.
            if (!CollectionHelpers.HasItems(adjustments))
                return null;

            List<int> adjustmentIds = adjustments.Select(x => x.Id).ToList();
            // The same ineffective filter applies to items, so an item whose flag differs from its
            // adjustment's is left out.
            List<AdjustmentItem> adjustmentItems = await adjustmentItemSet.Include(i => i.AdjustmentAutoItem).Where(i => adjustmentIds.Contains(i.AdjustmentId) && (!ineffective.HasValue || i.Ineffective == ineffective)).ToListAsync();

            return new Tuple<List<Adjustment>, List<AdjustmentItem>>(adjustments, adjustmentItems);
        }

        public async Task UpdateAdjustmentIneffectiveForConfirmation(int periodId)
        {
            // Bulk update in the database, which also clears ConfirmedByUserId to an empty string.
            await _uow.UpdateFromQueryAsync<Adjustment>(x => x.PeriodId == periodId && x.TreeType == TreeType.Main, x => new Adjustment
            {
                Ineffective = true,
                ConfirmationState = ConfirmationState.Confirmed,
                ConfirmedByUserId = string.Empty
            });
            // Items are selected through their adjustment's period and tree type, the same set as
            // the update above.
            await _uow.UpdateFromQueryAsync<AdjustmentItem>(x => x.Adjustment.PeriodId == periodId && x.Adjustment.TreeType == TreeType.Main, x => new AdjustmentItem { Ineffective = true });
        }
    }
}
