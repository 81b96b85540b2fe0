/*
 * Selects the adjustments and adjustment items of one period that are to be reported for a set of
 * companies. It loads the period's adjustments of tree type 0 in priority order, then their items
 * that belong to the given companies. The adjustment list is then narrowed to those that have
 * matching items or no default company, and the `includeChildren` and `ineffective` flags adjust
 * that rule.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using AutoMapper;
using Domino.CommonResource;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.Utility;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class AdjustmentService : BaseSqlStoredService, IAdjustmentService
    {
        private async  Task<Tuple<List<Adjustment>, List<AdjustmentItem>>> GetReportableAdjustmentsAsync(int periodId, List<int> companyIds, bool? ineffective, bool includeChildren)
        {
            // An adjustment without a default company passes this filter whatever its
            // `Ineffective` value; only adjustments with a default company must be in `companyIds`
            // and match the `ineffective` filter, where null matches both states.
            var query = adjustmentSet.Where(a => a.PeriodId == periodId && a.TreeType == 0
                     && (!a.DefaultCompanyId.HasValue || (companyIds.Contains(a.DefaultCompanyId.Value)
                      && (!ineffective.HasValue || a.Ineffective == ineffective))))
                                        .OrderBy(x => x.Priority);

            var AdjustmentList = await query.ToListAsync();

            // When no adjustment matches, the method returns null rather than an empty tuple.
            if (!CollectionHelpers.HasItems(AdjustmentList)) return null;

            var excludedIds = AdjustmentList.Select(c => (int)c.Id).ToList();

            var AdjustmentItems = await adjustmentItemSet.Include(c => c.AdjustmentAutoItem).Where(a => excludedIds.Contains(a.AdjustmentId)
            && companyIds.Contains(a.CompanyId.Value)
            && (!ineffective.HasValue || a.Ineffective == ineffective)).ToListAsync();

            var adjustmentIds = AdjustmentItems.Select(c => c.AdjustmentId).Distinct().ToList();

            // Example: A has no default company, B has one and matching items, and C has one but
            // no items. Here the ids are {B, A}. With `includeChildren` they become {B, A, C}.
            // With `ineffective` false and no children, A is removed and only {B} remains.
            adjustmentIds.AddRange((AdjustmentList.Where(a => !a.DefaultCompanyId.HasValue).Select(c => (int)c.Id)));

            if (includeChildren)
            {
                adjustmentIds.AddRange(AdjustmentList.Where(c => c.DefaultCompanyId.HasValue).Select(x => (int)x.Id));
                adjustmentIds = adjustmentIds.Distinct().ToList();
            }
            else if (!includeChildren && ineffective.HasValue && !ineffective.Value)
            {
                var ListReal = AdjustmentList.Where(c => !c.DefaultCompanyId.HasValue).Select(x => (int)x.Id).ToList();
                adjustmentIds = adjustmentIds.Except(ListReal).ToList();
            }

            // Filtering `AdjustmentList` keeps the priority order of the query. The items are
            // returned unfiltered, even for adjustments that were dropped.
            return new Tuple<List<Adjustment>, List<AdjustmentItem>>(AdjustmentList.Where(x => adjustmentIds.Contains((int)x.Id)).ToList(), AdjustmentItems);
        }
    }
}
