/*
 * Gathers, switches off and recalculates adjustments for consolidation, through the class's _uow
 * stored-procedure calls and its adjustmentSet and adjustmentItemSet queries. Tree ids from
 * treeService.GetMappingFiscalTrees narrow which adjustments count. Each read runs as two steps:
 * it first picks adjustments by period, tree, StateType and Ineffective flag, then picks the items
 * of those adjustments under matching rules. The Tuple returned by
 * GetInvolvedAdjustmentsInConsolidationAsync holds two lists, and those lists fit the adjustments
 * and adjustmentItems parameters of SetIneffectiveStateAsync and the two Recalculate methods.
 * Those methods pass only the Id values to their procedures.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.Security;

namespace Domino.ServiceLayer
{
    public partial class AdjustmentService : BaseSqlStoredService, IAdjustmentService
    {
        public List<CopyRecordsConnection<int>> CopyAdjustments(int sourcePeriodId, int destinationPeriodId, string userId, List<int> excludedItems, List<CopyRecordsConnection<int>> folders = null)
        {
            // A null folders becomes an empty list, so the Select below runs and the procedure
            // gets an empty folder mapping instead of failing.
            folders = folders ?? new List<CopyRecordsConnection<int>>();

            // Folders travel as old/new record id pairs, and excluded items as an id list. The
            // procedure's result rows come back typed as CopyRecordsConnection<int>.
            var res = _uow.CallProcedure<CopyRecordsConnection<int>>("SpCopyPeriodAdjustments", new SpCopyPeriodAdjustmentsInput
            {
                SourcePeriodId = sourcePeriodId,
                DestinationPeriodId = destinationPeriodId,
                UserId = userId,
                Folders = folders.Select(itm => new DbConnectionModel
                {
                    OldRecordId = itm.OldRecordId,
                    NewRecordId = itm.NewRecordId
                }).ToList(),
                ExcludedAdjustmentItems = excludedItems.Select(itm => new DbIdListModel { ItemId = itm }).ToList()
            });

            // The procedure's result is materialized here, so the caller gets a List and not a
            // deferred sequence.
            return res.ToList();
        }

        public List<WorksheetUpdateModel> GetDeleteCalculationInfoForGroup(int periodId, int companyId)
        {
            var worksheetInfoList = new List<WorksheetUpdateModel>();

            // Only adjustments on this company's mapped fiscal trees for the period are kept. The
            // next query also drops StateType 0 and ineffective adjustments.
            var groupTreeIds = treeService.GetMappingFiscalTrees(companyId, periodId).Select(itm => itm.Id).ToList();

            // ReSharper disable once ComplexConditionExpression
            var adjustments = adjustmentSet.Where(item => item.PeriodId == periodId && groupTreeIds.Contains(item.TreeId) &&
                                                          // ReSharper disable once PossibleInvalidOperationException
                                                         (int)item.StateType != 0 && !item.Ineffective).ToList();

            // With no matching adjustments there is nothing to undo, so the empty list is returned
            // without querying items.
            if (!adjustments.Any())
                return worksheetInfoList;

            // Items must belong to a kept adjustment, have StateType 1 and not be ineffective.
            var adjustmentIds = adjustments.Select(itm => itm.Id).ToList();

            // ReSharper disable once ComplexConditionExpression
            var adjustmentItemList = adjustmentItemSet.Where(item => adjustmentIds.Contains(item.AdjustmentId) &&
                                                                    // ReSharper disable once PossibleInvalidOperationException
                                                                    (int)item.StateType == 1 && !item.Ineffective).ToList();

            if (!adjustmentItemList.Any())
                return worksheetInfoList;

            // One WorksheetUpdateModel is built per tree. A tree whose adjustments have no
            // matching items still gets an entry, with an empty GroupNodeUpdates list.
            foreach (var adjustmentList in adjustments.GroupBy(item => item.TreeId).ToList())
            {
                var adjList = adjustmentList.Select(itm => itm.Id).ToList();
                var items = adjustmentItemList.Where(itm => adjList.Contains(itm.AdjustmentId)).ToList();

                // Each node update carries Debtor minus Creditor. For example, debtor 500 and
                // creditor 200 give 300. The creating user is taken from the tree's first
                // adjustment.
                worksheetInfoList.Add(new WorksheetUpdateModel
                {
                    PeriodId = periodId,
                    CreatedByCategoryId = companyId,
                    // ReSharper disable once PossibleMultipleEnumeration
                    CreatedByUserId = adjustmentList.FirstOrDefault()?.CreatedByUserId,
                    CompanyType = CompanyType.Owner,
                    TreeId = adjustmentList.Key,
                    // ReSharper disable once PossibleMultipleEnumeration
                    GroupNodeUpdates = items.Select(itm => new SpGroupNodeUpdate
                    {
                        NodeId = itm.NodeId,
                        BalanceSheetId = itm.BalanceSheetId,
                        SubsidiaryGroupId = itm.CompanyId,
                        Value = itm.Debtor - itm.Creditor
                    }).ToList()
                });
            }

            return worksheetInfoList;
        }

        public async Task<Tuple<List<Adjustment>, List<AdjustmentItem>>> GetInvolvedAdjustmentsInConsolidationAsync(
            int periodId,
            List<int> companyIdList,
            bool? ineffectiveState,
            bool effectInterGroup)
        {
            // Tree ids for all companies go into one list. Duplicates do no harm because it is
            // only used with Contains.
            var treeIdsList = new List<int>();
            foreach (var companyId in companyIdList)
                treeIdsList.AddRange(treeService.GetMappingFiscalTrees(companyId, periodId).Select(itm => itm.Id));

            // Besides period, creator and tree, StateType 0 is always excluded. A second state is
            // also excluded: 4 when effectInterGroup is false, and 1 when it is true. Ineffective
            // must equal ineffectiveState, and null counts as false.
            var adjustmentList = adjustmentSet.Where(itm =>
                // ReSharper disable once ComplexConditionExpression
                itm.PeriodId == periodId && companyIdList.Contains(itm.CreatedByCategoryId) && treeIdsList.Contains(itm.TreeId) &&
                // ReSharper disable once PossibleInvalidOperationException
                // ReSharper disable once RedundantCast
                ((int)itm.StateType != 0) && (int)itm.StateType != (!effectInterGroup ? 4 : 1) &&
                                  itm.Ineffective == (ineffectiveState ?? false))
                    .ToList();

            // Callers get two empty lists rather than null when nothing matches.
            if (!adjustmentList.Any())
                return new Tuple<List<Adjustment>, List<AdjustmentItem>>(new List<Adjustment>(), new List<AdjustmentItem>());

            var adjustmentIdList = adjustmentList.Select(itm => itm.Id).ToList();

            // Items face the same StateType and Ineffective rules as their adjustments, so an item
            // can be left out even when its adjustment is in.
            var adjustmentItemList = adjustmentItemSet.Where(item =>
                // ReSharper disable once ComplexConditionExpression
                adjustmentIdList.Contains(item.AdjustmentId) &&
                // ReSharper disable once RedundantCast
                ((int)item.StateType != 0) && (int)item.StateType != (!effectInterGroup ? 4 : 1) &&
                                          item.Ineffective == (ineffectiveState ?? false))
                    .ToList();

            return new Tuple<List<Adjustment>, List<AdjustmentItem>>(adjustmentList, adjustmentItemList);
        }

        public async Task<Tuple<List<Adjustment>, List<AdjustmentItem>>> GetInvolvedAdjustmentsInConsolidationAsync(
            int periodId,
            int treeId,
            List<int> balanceSheets,
            bool? ineffectiveState)
        {
            // This overload looks at one tree and keeps only StateType 1 adjustments whose
            // Ineffective flag equals ineffectiveState, with null treated as false.
            var adjustmentList = adjustmentSet.Where(itm =>
                    itm.PeriodId == periodId && itm.TreeId == treeId &&
                    // ReSharper disable once RedundantCast
                    ((int)itm.StateType != 0) && (int)itm.StateType == 1 &&
                    itm.Ineffective == (ineffectiveState ?? false))
                .ToList();

            if (!adjustmentList.Any())
                return new Tuple<List<Adjustment>, List<AdjustmentItem>>(new List<Adjustment>(), new List<AdjustmentItem>());

            var adjustmentIdList = adjustmentList.Select(itm => itm.Id).ToList();

            // Items with no BalanceSheetId, or with one outside balanceSheets, are dropped.
            // Whatever ineffectiveState is, the == 1 test leaves only StateType 1 items.
            var adjustmentItemList = adjustmentItemSet.Where(item =>
                adjustmentIdList.Contains(item.AdjustmentId) &&
                item.BalanceSheetId.HasValue && balanceSheets.Contains(item.BalanceSheetId.Value) &&
                // ReSharper disable once RedundantCast
                // ReSharper disable once SimplifyConditionalTernaryExpression
                (ineffectiveState ?? false ? true : (int)item.StateType != 0) && (int)item.StateType == 1 &&
                item.Ineffective == (ineffectiveState ?? false))
                .ToList();

            // The result is wrapped in an already completed task, so this method does its database
            // reads synchronously before returning.
            return await Task.FromResult(new Tuple<List<Adjustment>, List<AdjustmentItem>>(adjustmentList, adjustmentItemList));
        }

        public async Task IneffectiveAllAdjustmentsAsync(int groupPeriodId)
        {
            // Only the period id is sent. TreeId stays at its default in the input.
            await _uow.CallProcedureAsync("SpIneffectiveAllAdjustments", new SpIneffectiveAllAdjustmentsInput
            {
                PeriodId = groupPeriodId
            });
        }

        public async Task IneffectiveAllAdjustmentsAsync(int companyPeriodId, int treeId)
        {
            // This overload adds a tree id to the same procedure input.
            await _uow.CallProcedureAsync("SpIneffectiveAllAdjustments", new SpIneffectiveAllAdjustmentsInput
            {
                PeriodId = companyPeriodId,
                TreeId = treeId
            });
        }

        /// <summary>
        /// One procedure call sets the same ineffectiveState on every listed adjustment and item.
        /// Only their Id values are sent.
        /// </summary>
        public async Task SetIneffectiveStateAsync(
            List<Adjustment> adjustments,
            List<AdjustmentItem> adjustmentItems,
            bool ineffectiveState)
        {
            const string spName = "SpSetAdjustmentIneffectiveState";
            var input = new SpSetAdjustmentIneffectiveStateInput
            {
                IneffectiveState = ineffectiveState,
                AdjustmentIdList = adjustments.Select(item => new DbIdListModel { ItemId = item.Id }).ToList(),
                AdjustmentItemIdList = adjustmentItems.Select(itm => new DbIdListModel { ItemId = itm.Id }).ToList()
            };

            await _uow.CallProcedureAsync(spName, input);
        }

        public async Task<List<SpGroupNodeUpdate>> RecalculateAdjustmentsInGroupAsync(int periodId, int groupId, string userId,
            List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems, bool justEffective)
        {
            // Runs the group-level procedure for the given adjustments and items. JustEffective is
            // passed through unchanged, and the rows come back as group node updates.
            var res = await _uow.CallProcedureAsync<SpGroupNodeUpdate>("SpMappingAndCalculateAdjustmentByPeriodGroup", new SpMappingAdjustmentGroupInput
            {
                GroupId = groupId,
                PeriodId = periodId,
                EffectedAdjustments = adjustments.Select(item => new DbIdListModel { ItemId = item.Id }).ToList(),
                EffectedAdjustmentItems = adjustmentItems.Select(itm => new DbIdListModel { ItemId = itm.Id }).ToList(),
                UserId = userId,
                JustEffective = justEffective
            });

            return res.ToList();
        }

        public async Task<List<SpCompanyNodeUpdate>> RecalculateAdjustmentsInCompanyAsync(int periodId, int treeId, int companyId,
            string userId, List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems, bool justEffective)
        {
            // Runs the company-level counterpart for one tree and company. Its rows come back as
            // company node updates and are materialized before returning.
            var res = await _uow.CallProcedureAsync<SpCompanyNodeUpdate>("SpMappingAndCalculateAdjustmentByPeriodTree", new SpMappingAdjustmentCompanyInput
            {
                TreeId = treeId,
                PeriodId = periodId,
                CompanyId = companyId,
                EffectedAdjustments = adjustments.Select(item => new DbIdListModel { ItemId = item.Id }).ToList(),
                EffectedAdjustmentItems = adjustmentItems.Select(itm => new DbIdListModel { ItemId = itm.Id }).ToList(),
                UserId = userId,
                JustEffective = justEffective
            });

            return res.ToList();
        }
    }
}
