/*
 * Confirms adjustments only when their active, effective items balance, and can refresh worksheet
 * balances from the confirmed ones. For trees whose currency is foreign, the balance check is
 * skipped. Otherwise, debtor and creditor totals must be equal. ApplyAdjustmentStateChange calls
 * ConfirmAdjustmentItems, drops the failures, commits, and then, unless the company is a branch,
 * sends per-item amounts to the tree service. FindAdjustmentsWithVariance lists unconfirmed,
 * unbalanced adjustments on cost-price rial trees. The item-page helpers rewrite filter conditions
 * before filtering and then apply an amount type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Utility;

namespace Domino.ServiceLayer
{
	public partial class AdjustmentService : BaseSqlStoredService, IAdjustmentService
	{
		private void ApplyAdjustmentStateChange(List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems,
			AdjustmentChangeStateTypeModel changeStateTypeModel, List<TreeCurrencySelectItem> trees)
		{
			var confirmedAdjustments = adjustments.Where(x => x.ConfirmationState == ConfirmationState.Confirmed).ToList();

			if (!confirmedAdjustments.Any())
			{
				return;
			}

			// When no items are supplied, null is passed so ConfirmAdjustmentItems loads the items
			// from the store itself.
			var result = CollectionHelpers.HasItems(adjustmentItems)
				? ConfirmAdjustmentItems(confirmedAdjustments, trees, adjustmentItems)
				: ConfirmAdjustmentItems(confirmedAdjustments, trees, null);

			// Failed ids are removed from the caller's list as well as the local one, so failed
			// adjustments never reach the worksheet refresh below.
			result.Failed.ForEach(id => { adjustments.RemoveAll(x => x.Id == id); confirmedAdjustments.RemoveAll(x => x.Id == id); });
			// The commit runs even when some adjustments failed.
			_uow.Commit();

			// Branch companies stop here, after the commit, without refreshing the worksheet flow.
			if (changeStateTypeModel.CompanyType == CompanyType.Branch)
			{
				return;
			}

			// Changes are collected per tree, with adjustments in priority order and items in
			// priority order within each adjustment.
			var collection = confirmedAdjustments.GroupBy(x => x.TreeId).ToList();
			var balanceReportChangeModels = new List<BalanceReportChangeModel>();
			foreach (var item in collection)
			{
				var sortedAdjustments = item.OrderBy(x => x.Priority).ToList();
				foreach (var adjustment in sortedAdjustments)
				{
					adjustmentItems.Where(x => x.AdjustmentId == adjustment.Id).OrderBy(x => x.Priority).ToList().ForEach(x =>
					{
						// Amount is the signed net of the item: debtor 500 and creditor 200 give
						// 300, and the reverse gives -300.
						var balanceReportChangeModel = new BalanceReportChangeModel
						{
							TreeId = adjustment.TreeId,
							NodeId = x.NodeId,
							PeriodId = adjustment.PeriodId,
							Amount = x.Debtor - x.Creditor,
							CompanyId = changeStateTypeModel.CompanyId,
						};

						balanceReportChangeModels.Add(balanceReportChangeModel);
					});
				}
			}

			treeService.RefreshWorksheetFlow(balanceReportChangeModels, changeStateTypeModel.CompanyId, changeStateTypeModel.PeriodId, changeStateTypeModel.UserId, changeStateTypeModel.CompanyType);
		}

		private AdjustmentConfirmationResult ConfirmAdjustmentItems(List<Adjustment> adjustments, List<TreeCurrencySelectItem> trees,
			List<AdjustmentItem> adjustmentItems)
		{
			var adjustmentIds = adjustments.Select(x => x.Id).ToList();
			// Only a null list falls back to the store query. A non-null empty list gives no
			// items, so every adjustment fails.
			var itemIds = adjustmentItems?.Where(x => !x.Ineffective && ((int)x.StateType) == 1)
				.ToList();
			if (itemIds == null)
			{
				itemIds = adjustmentItemSet.Where(a =>
					adjustmentIds.Contains(a.AdjustmentId) && !a.Ineffective && ((int)a.StateType) == 1).ToList();
			}

			var result = new AdjustmentConfirmationResult();

			foreach (var adjustment in adjustments)
			{
				// If no tree matches, tree is null and the balance check still applies.
				var tree = trees.FirstOrDefault(x => x.Value == adjustment.TreeId);
				var items = itemIds.Where(x => x.AdjustmentId == adjustment.Id).ToList();

				// An adjustment with no qualifying items fails, even on a foreign-currency tree.
				if (!items.Any())
				{
					result.Failed.Add(adjustment.Id);
					continue;
				}

				if (tree != null && tree.CurrencyType == CurrencyType.Foreign)
				{
					result.Successful.Add(adjustment.Id);
					continue;
				}

				var debtorSum = items.Sum(x => x.Debtor);
				var creditorSum = items.Sum(x => x.Creditor);
				// Debtor 1000 with creditor 1000 succeeds, while 1000 against 900 fails.
				if (debtorSum - creditorSum == 0)
				{
					result.Successful.Add(adjustment.Id);
				}
				else
				{
					result.Failed.Add(adjustment.Id);
				}
			}

			return result;
		}

		public AdjustmentConfirmationResult ChangeAdjustmentConfirmationToConfirmed(List<Adjustment> adjustments,
			List<AdjustmentItem> adjustmentItems, string userId)
		{
			var result = new AdjustmentConfirmationResult();
			foreach (var adjustment in adjustments)
			{
				// The currency type is looked up per tree and period for each adjustment, one call
				// per adjustment.
				var currencyType = treeService.GetTreeCurrencyType(adjustment.TreeId, adjustment.PeriodId);
				var costPriceAmount = 0m;
				if (currencyType == CurrencyType.CostPriceRial)
				{
					var items = adjustmentItems.Where(x => x.AdjustmentId == adjustment.Id).ToList();
					costPriceAmount = CalculateAmountDifference(items);
				}

				// For any currency type other than CostPriceRial, costPriceAmount stays 0, so
				// those adjustments are confirmed as well.
				if (currencyType == CurrencyType.Foreign || costPriceAmount == 0)
				{
					adjustment.ConfirmationState = ConfirmationState.Confirmed;
					adjustment.ConfirmedByUserId = userId;
					_uow.MarkAsChanged(adjustment);
					result.Successful.Add(adjustment.Id);
				}
				else
				{
					result.Failed.Add(adjustment.Id);
				}
			}

			// Nothing is committed when every adjustment failed.
			if (result.Successful.Any())
			{
				_uow.Commit();
			}

			return result;
		}

		public List<string> FindAdjustmentsWithVariance(int periodId)
		{
			var result = new List<string>();
			// Only unconfirmed adjustments on cost-price rial trees are checked.
			var adjustments = GetUnconfirmedAdjustments(periodId);
			if (!adjustments.Any())
			{
				return result;
			}

			var adjustmentList = adjustments.Select(x => x.Id).ToList();
			var itemList = QueryItemsByPeriod(periodId, adjustmentList)
				.Where(i => (int) i.StateType == (int) StateType.Active && !i.Ineffective).ToList();

			foreach (var adjustment in adjustments)
			{
				var items = itemList.Where(x => x.AdjustmentId == adjustment.Id).ToList();
				// Adjustments without items are skipped, not reported, unlike
				// ConfirmAdjustmentItems, which marks them failed.
				if (!items.Any())
				{
					continue;
				}

				var debtorSum = items.Sum(x => x.Debtor);
				var creditorSum = items.Sum(x => x.Creditor);
				if (debtorSum - creditorSum != 0)
				{
					// A positive code is added to the title through the translated format string;
					// otherwise only the title is returned.
					result.Add(adjustment.Code > 0
						? string.Format(Translation.AdjustmentTitleWithCode, adjustment.Title, adjustment.Code)
						: adjustment.Title);
				}
			}

			return result;
		}

		private List<Adjustment> GetUnconfirmedAdjustments(int periodId)
		{
			var adjustments = GetPeriodAdjustmentsQuery(periodId).Where(x =>
					(int) x.StateType == (int) StateType.Active && !x.Ineffective &&
					x.ConfirmationState != ConfirmationState.Confirmed)
				.ToList();

			if (!adjustments.Any())
			{
				return new List<Adjustment>();
			}

			var treeIds = adjustments.Select(x => x.TreeId).Distinct().ToList();
			var treeList = treeService.GetTreesByIdList<TreeCurrencySelectItem>(treeIds, periodId);
			// Adjustments on trees that are not CostPriceRial, or that the tree service does not
			// return, are dropped.
			var trees = treeList.Where(x => x.CurrencyType == CurrencyType.CostPriceRial).Select(x => x.Value).ToList();

			return adjustments.Where(x => trees.Contains(x.TreeId)).ToList();
		}

		private AdjustmentItemPageModel GetAdjustmentItemPage(AdjustmentItemFilterModel model)
		{
			// The model is changed in place before filtering, so node and tag conditions are
			// already resolved to ids.
			ApplyFilterConditions(model);

			var pageModel = FilterAdjustmentItems(model);
			if (CollectionHelpers.HasItems(pageModel.List))
			{
				AssignNodePaths(pageModel.List, model.PeriodId);
				// Without an amount type, Rial is used, both for the list and for the page model.
				pageModel.List.ApplyAmountType(model.AmountType ?? AmountType.Rial);
			}

			pageModel.ApplyAmountType(model.AmountType ?? AmountType.Rial);
			return pageModel;
		}

		private void ApplyFilterConditions(AdjustmentItemFilterModel model)
		{
			model.ExtractCodeSearchConditions();
			// Node ids are replaced by the ids the tree service returns for the consolidation
			// company, only when a nonzero company and some nodes are given.
			if (model.ConsolidationCompany != null && model.ConsolidationCompany != default(int))
			{
				if (CollectionHelpers.HasItems(model.NodeIdList))
				{
					var items = treeService.GetConsolidateNodesDescendnets(model.NodeIdList, model.PeriodId, model.ConsolidationCompany.Value);
					model.NodeIdList = items.Select(x => x.Id).ToList();
				}
			}

			if (CollectionHelpers.HasItems(model.Tags))
			{
				// Tag values are turned into tag ids for the current company and company type.
				var tags = folderService.GetTags(model.Tags, ControllerName.Adjustment, model.CurrentCompanyId, model.CompanyType);
				model.TagIdList = tags.Select(x => x.Id).ToList();
			}
		}
	}
}
