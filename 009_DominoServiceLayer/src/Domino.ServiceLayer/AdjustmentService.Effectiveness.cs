/*
 * Switches adjustments and their items between effective and ineffective, and re-runs
 * auto-adjustment items of a period's temporary balance adjustments. ChangeEffctiveness writes
 * query-level updates through _uow. When items are switched back on, it looks up each item's node
 * account type and tree currency and passes them to UpdateItemBasedOnAccountType.
 * RecalculateAutoAdjustmentFormulas loads the period's effective temporary balance adjustments and
 * works through them in groups, committing after each adjustment. It sends the collected balance
 * changes to the tree service and then calls ApplyAdjustmentStateChange.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class AdjustmentService: BaseSqlStoredService, IAdjustmentService
    {
        public void ChangeEffctiveness(EffectedItemsContainer container, AdjustmentChangeEffect model)
        {
            // Any change in effectiveness returns the adjustment to WaitingForConfirm and clears
            // ConfirmedByUserId to an empty string, so it must be confirmed again.
            _uow.UpdateFromQuery<Adjustment>(x => container.EffectedAdjustments.Contains(x.Id),
                x => new Adjustment()
                {
                    Ineffective = !model.Effective,
                    ConfirmationState = ConfirmationState.WaitingForConfirm,
                    ConfirmedByUserId = string.Empty
                });

            if (!model.Effective)
            {
                // Items are flagged only when disabling; the enabling branch does not write
                // Ineffective on items in this method.
                _uow.UpdateFromQuery<AdjustmentItem>(x => container.AdjustmentItems.Contains(x.Id), x => new AdjustmentItem()
                {
                    Ineffective = !model.Effective
                });

            }
            else
            {
                // Items are loaded as entities with AdjustmentAutoItem included, so
                // UpdateItemBasedOnAccountType can work on the auto-item data.
                var recalculteItemList = adjustmentItemSet.Include(x => x.AdjustmentAutoItem)
                    .Where(x => container.AdjustmentItems.Contains(x.Id)).ToList();

                var adjustmentIdList = recalculteItemList.Select(x => x.AdjustmentId).Distinct().ToList();
                var adjustmentTrees = adjustmentSet.Where(x => adjustmentIdList.Contains(x.Id))
                    .Select(x => new { x.Id, x.TreeId }).ToList();
                var assetId = adjustmentTrees.Select(x => x.TreeId).Distinct().ToList();
                // This gives the currency of each tree for the model's period, keyed by tree Id.
                var treesCurrency = treeService.GetTreesByIdList<TreeViewModel>(assetId, model.PeriodId).Select(x=>new
                {
                    x.Id,
                    x.CurrencyType
                }).ToList();


                var nodeIdList = recalculteItemList.Select(x => x.NodeId).Distinct().ToList();
                var nodeList = treeService.GetNodesByIdList(nodeIdList, model.PeriodId, false, false).
                    Select(x => new { x.Id, x.AccountType }).ToList();

                // Each lookup uses FirstOrDefault with ?., so a missing node or tree gives a null
                // account type or currency. For example, an item whose adjustment has no tree row
                // is passed a null currency.
                recalculteItemList.ForEach(x =>
                    UpdateItemBasedOnAccountType(x, nodeList.FirstOrDefault(s => s.Id == x.NodeId)?.AccountType,
                        treesCurrency.FirstOrDefault(s => s.Id == adjustmentTrees.FirstOrDefault(a => a.Id == x.AdjustmentId)?.TreeId)?.CurrencyType));
            }
            
            // A single commit flushes the writes of whichever branch ran.
            _uow.BulkCommit();
        }

        public BalanceReportChangeModel GetBalanceChangeModel(Adjustment adjustment, AdjustmentItem item,
            CompanyType companyType)
        {
            var model = _mapper.Map<BalanceReportChangeModel>(adjustment);
            model.NodeId = item.NodeId;
            model.CompanyType = companyType;
            // For BaseCompany, CompanyId is taken from the item only when the adjustment has no
            // DefaultCompanyId. In every other case the mapper's CompanyId stays.
            if (companyType == CompanyType.BaseCompany)
            {
                if (!adjustment.DefaultCompanyId.HasValue)
                    model.CompanyId = item.CompanyId;
            }
            return model;
        }

        public void RecalculateAutoAdjustmentFormulas(AdjustmentChangeStateTypeModel refreshModel)
        {
            // Only effective, temporary, balance-tree adjustments of the requested period are
            // candidates.
            var adjustmentList = adjustmentSet.Where(
                    x => x.PeriodId == refreshModel.PeriodId && !x.Ineffective
                         && x.StateType == StateType.Temporary && x.TreeType == TreeType.Balance)
                .ToList();

            // With no candidates, nothing is recalculated and ApplyAdjustmentStateChange is not
            // called.
            if (!CollectionHelpers.HasItems(adjustmentList))
                return;

            var adjustmentIdList = adjustmentList.Select(x => x.Id).ToList();
            var adjustmentItemList = adjustmentItemSet.Include(x => x.AdjustmentAutoItem)
                    .Where(x => adjustmentIdList.Contains(x.AdjustmentId) && !x.Ineffective
                                                                          && x.StateType == StateType.Temporary)
                .ToList();

            var assetId = adjustmentList.Select(x => x.TreeId).Distinct().ToList();
            var treeList = treeService.GetTreesByIdList<TreeCurrencySelectItem>(assetId, refreshModel.PeriodId)  ;

            // Only items with an AdjustmentAutoItem are recalculated. ApplyAdjustmentStateChange
            // still receives every loaded item.
            var recalculteItemList = adjustmentItemList.Where(x => x.AdjustmentAutoItem != null).ToList();
            ProcessAdjustmentGroups(adjustmentList, recalculteItemList, refreshModel);
            ApplyAdjustmentStateChange(adjustmentList, adjustmentItemList, refreshModel, treeList);
        }

        private void ProcessAdjustmentGroups(List<Adjustment> adjustmentList, List<AdjustmentItem> adjustmentItemList,
            AdjustmentChangeStateTypeModel refreshModel)
        {
            var periodId = refreshModel.PeriodId;
            // Adjustments are grouped by CreatedByCategoryId, and these keys are then used as node
            // ids to find each group's currency.
            var adjustmentsByCompany = adjustmentList.GroupBy(x => x.CreatedByCategoryId).ToList();
            var balanceChangeList = new List<BalanceReportChangeModel>();

            var nodeIdList = adjustmentsByCompany.Select(x => x.Key).Distinct().ToList();
            var currenctTypeList = treeService.GetNodesByIdList(nodeIdList, refreshModel.PeriodId, false, false)
                .Select(x => new { x.Id, AccountCurrency = x.CurrencyType }).ToList();

            var nodeIdItems = adjustmentItemList.Select(x => x.NodeId).Distinct().ToList();
            var nodeInfos = treeService.GetNodesByIdList(nodeIdItems, refreshModel.PeriodId, false, false);

            var nodeList = nodeInfos.Select(x => new { x.Id, x.AccountType }).ToList();

            foreach (var adjustment in adjustmentsByCompany)
            {
                // Ascending Priority sets the order in which adjustments within a group are
                // processed.
                var adjustmentInCompanyList = adjustment.OrderBy(x => x.Priority).ToList();
                // If no node matches the group key, the currency falls back to USD.
                var assetCurrency = currenctTypeList.FirstOrDefault(x => x.Id == adjustment.Key)?.AccountCurrency ?? CurrencyType.USD;
                foreach (var adjustmentItem in adjustmentInCompanyList)
                {
                    var adjustmentItemsByAdjustment = adjustmentItemList.Where(x=>x.AdjustmentId == adjustmentItem.Id).OrderBy(x => x.CompanyId).ToList();
                    adjustmentItemsByAdjustment.ForEach(x=> UpdateItemBasedOnAccountType(x, nodeList.FirstOrDefault(s => s.Id == x.NodeId)?.AccountType, assetCurrency));

                    // Committing after each adjustment flushes its items before the next
                    // adjustment in priority order is processed.
                    _uow.BulkCommit();


                    adjustmentItemsByAdjustment.ForEach(item =>
                        balanceChangeList.Add(GetBalanceChangeModel(adjustmentItem, item, CompanyType.BaseCompany)));

                }
            }

            // All collected changes go to the worksheet refresh in one call, after every group has
            // been committed.
            treeService.RefreshWorksheetFlow(balanceChangeList, refreshModel.CompanyId, periodId, refreshModel.UserId,
                refreshModel.CompanyType);
        }
    }
}
