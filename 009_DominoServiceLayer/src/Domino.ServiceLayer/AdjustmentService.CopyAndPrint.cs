/*
 * Covers several tasks for adjustment documents in one period. It finds the items a change of
 * effect would touch for a group of companies, and copies adjustments with their items into a
 * period. It also builds a read-only print model, checks for permanently confirmed adjustments,
 * and resets an item's amount from its account type. These members share adjustmentSet,
 * adjustmentItemSet and the unit of work _uow. CopyAdjustmentsInPeriod commits its own changes,
 * while UpdateItemBasedOnAccountType only marks the item changed and leaves committing to its
 * caller. Two small constant classes hold message placeholder keys and a title format.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// اسناد تعدیل: عضوهایی از IAdjustmentService و کمکی ها
    /// </summary>
    public partial class AdjustmentService
    {
        /// <summary>
        /// Builds the container in three steps: choose the adjustments, choose their items for the
        /// requested companies, then mark as affected the adjustments that match through their
        /// default company or through an item.
        /// </summary>
        public EffectedItemsContainer GetGroupEffectedItems(AdjustmentChangeEffect model)
        {
            var container = new EffectedItemsContainer();
            // A null CompanyIdList falls back to a one-element list holding CompanyId.
            var companyIds = model.CompanyIdList ?? new List<int> { model.CompanyId };

            // اسنادی که وضعیت اثرشان با درخواست فرق دارد (برای بی اثر کردن: اسناد مؤثر، و وارون)
            var adjustments = adjustmentSet.Where(a => a.PeriodId == model.PeriodId && a.Ineffective == model.Effective).ToList();
            // A TreeId of zero or less keeps adjustments from every tree.
            if (model.TreeId > 0)
                adjustments = adjustments.Where(a => a.TreeId == model.TreeId).ToList();
            // With no matching adjustment, the container is returned as newly constructed.
            if (!adjustments.Any())
                return container;

            var adjustmentIds = adjustments.Select(a => a.Id).ToList();
            // Items whose CompanyId is null never match, even when their adjustment does.
            var items = adjustmentItemSet.Where(i => adjustmentIds.Contains(i.AdjustmentId) && i.CompanyId.HasValue &&
                                                      companyIds.Contains(i.CompanyId.Value)).ToList();
            // An adjustment is affected by its DefaultCompanyId or by having a matched item. A
            // null default is compared as 0. With companies [5], adjustment A (default 5, no
            // items) and adjustment B (default 7, one item of company 5) are both affected.
            var effectedAdjustments = adjustments.Where(a => companyIds.Contains(a.DefaultCompanyId ?? 0) ||
                                                             items.Any(i => i.AdjustmentId == a.Id)).ToList();

            container.EffectedAdjustments = effectedAdjustments.Select(a => a.Id).ToList();
            container.AdjustmentItems = items.Select(i => i.Id).ToList();
            // First cannot fail here, because every item was selected by an id taken from
            // adjustments.
            container.ChangeModels = items.Select(i => GetBalanceChangeModel(adjustments.First(a => a.Id == i.AdjustmentId), i, model.CompanyType)).ToList();
            return container;
        }

        /// <summary>
        /// Creates one copy per source adjustment, adds it to adjustmentSet and commits once for
        /// all copies. Copies are numbered in the order of the source priorities, starting after
        /// the period's last priority. For example, last priority 10 and sources with priorities 3
        /// and 1 give the copy of priority 1 the value 11 and the copy of priority 3 the value 12.
        /// </summary>
        public List<AdjustmentViewModel> CopyAdjustmentsInPeriod(List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems, int periodId)
        {
            var priority = GetLastPriority(periodId);
            var copies = new List<Adjustment>();
            foreach (var adjustment in adjustments.OrderBy(a => a.Priority))
            {
                var copy = new Adjustment
                {
                    PeriodId = periodId,
                    TreeId = adjustment.TreeId,
                    Code = GenerateUniqueCode(periodId),
                    Priority = ++priority,
                    FolderId = adjustment.FolderId,
                    Title = adjustment.Title + Titles.CopyPostfix,
                    TreeType = adjustment.TreeType,
                    Description = adjustment.Description,
                    CreatedByUserId = adjustment.CreatedByUserId,
                    CreatedByCategoryId = adjustment.CreatedByCategoryId,
                    TimeCreated = DateTime.Now,
                    Tags = adjustment.Tags,
                    BalanceSheetId = adjustment.BalanceSheetId,
                    DefaultCompanyId = adjustment.DefaultCompanyId,
                    AdjustmentItems = adjustmentItems.Where(i => i.AdjustmentId == adjustment.Id).Select(i => CopyItem(i, periodId)).ToList()
                };
                copy.CompleteNewModel();
                adjustmentSet.Add(copy);
                copies.Add(copy);
            }

            // Nothing is saved until this single commit. The mapping to view models happens after
            // it.
            _uow.Commit();
            return _mapper.Map<List<AdjustmentViewModel>>(copies);
        }

        /// <summary>
        /// Copies an item into the given period and marks it effective again by setting Ineffective
        /// to false. AdjustmentAutoItem is copied into a new object, so the copy does not point at
        /// the source's auto-item row.
        /// </summary>
        private static AdjustmentItem CopyItem(AdjustmentItem item, int periodId)
        {
            return new AdjustmentItem
            {
                Code = item.Code,
                PeriodId = periodId,
                TreeId = item.TreeId,
                NodeId = item.NodeId,
                Priority = item.Priority,
                Creditor = item.Creditor,
                Debtor = item.Debtor,
                Description = item.Description,
                Ineffective = false,
                AdjustmentItemType = item.AdjustmentItemType,
                StateType = item.StateType,
                AccountType = item.AccountType,
                CompanyId = item.CompanyId,
                BalanceSheetId = item.BalanceSheetId,
                CreatedByUserId = item.CreatedByUserId,
                CreatedByCategoryId = item.CreatedByCategoryId,
                TimeCreated = DateTime.Now,
                AdjustmentAutoItem = item.AdjustmentAutoItem == null
                    ? null
                    : new AdjustmentAutoItem
                    {
                        IsConditional = item.AdjustmentAutoItem.IsConditional,
                        ConditionalOperator = item.AdjustmentAutoItem.ConditionalOperator,
                        LeftSidePhrase = item.AdjustmentAutoItem.LeftSidePhrase,
                        RightSidePhrase = item.AdjustmentAutoItem.RightSidePhrase,
                        BaseFormula = item.AdjustmentAutoItem.BaseFormula,
                        IfTrueFormula = item.AdjustmentAutoItem.IfTrueFormula,
                        IfFalseFormula = item.AdjustmentAutoItem.IfFalseFormula
                    }
            };
        }

        /// <summary>
        /// مدل چاپ سند تعدیل با اقلام، گره ها و کاربران ایجاد و تایید کننده
        /// </summary>
        private AdjustmentPrintModel GetAdjustmentPrint(int id, string periodTitle, string companyName)
        {
            // AsNoTracking reads are used because the print model only reads data. A missing id
            // returns null.
            var adjustment = adjustmentSet.AsNoTracking().FirstOrDefault(a => a.Id == id);
            if (adjustment == null)
                return null;

            var items = adjustmentItemSet.AsNoTracking().Where(i => i.AdjustmentId == id).OrderBy(i => i.Priority).ToList();
            // Distinct node ids mean each node is looked up once for names, codes and paths.
            var nodeIds = items.Select(i => i.NodeId).Distinct().ToList();
            var nodes = treeService.GetNodesByIdList(nodeIds, adjustment.PeriodId);
            var paths = treeService.GetPathOfNodes(nodeIds, false, adjustment.PeriodId);
            var createUser = users.FirstOrDefault(u => u.Id == adjustment.CreatedByUserId);
            // An empty or null ConfirmedByUserId skips the lookup, so ConfirmByUser becomes an
            // empty string.
            var confirmUser = string.IsNullOrEmpty(adjustment.ConfirmedByUserId) ? null : users.FirstOrDefault(u => u.Id == adjustment.ConfirmedByUserId);

            return new AdjustmentPrintModel
            {
                Id = adjustment.Id,
                Code = adjustment.Code,
                Title = adjustment.Title,
                Description = adjustment.Description,
                TimeCreated = adjustment.TimeCreated,
                PeriodTitle = periodTitle,
                CompanyTitle = companyName,
                PrintingDate = DateTime.Now,
                CreatedByUserId = adjustment.CreatedByUserId,
                ConfirmedByUserId = adjustment.ConfirmedByUserId,
                CreateByUser = $"{createUser?.FirstName} {createUser?.LastName}",
                ConfirmByUser = confirmUser == null ? string.Empty : $"{confirmUser.FirstName} {confirmUser.LastName}",
                Items = items.Select(i => new AdjustmentItemPrintModel
                {
                    Id = i.Id,
                    NodeId = i.NodeId,
                    Name = nodes.FirstOrDefault(n => n.Id == i.NodeId)?.Name,
                    Code = nodes.FirstOrDefault(n => n.Id == i.NodeId)?.Code,
                    Path = paths.FirstOrDefault(p => p.Id == i.NodeId)?.Path,
                    Priority = i.Priority,
                    Creditor = i.Creditor,
                    Debtor = i.Debtor,
                    Description = i.Description
                }).ToList()
            };
        }

        /// <summary>
        /// تغییر کدهای تراز با سند تعدیل قطعی شده دوره ممکن نیست
        /// </summary>
        public async Task<ErrorMessage> CheckAdjustmentChanges(int periodId)
        {
            // Returns an error as soon as any adjustment in the period is ConfirmedPermanent. A
            // null result means no such adjustment exists.
            var confirmed = await adjustmentSet.AnyAsync(a => a.PeriodId == periodId && a.ConfirmationState == ConfirmationState.ConfirmedPermanent);
            return confirmed ? new ErrorMessage(ErrorCodes.AdjustmentItemsCantChange) : null;
        }

        /// <summary>
        /// مبلغ قلم با ماهیت حساب گره (بدهکار/بستانکار) و ارز درخت دوباره نشانده می شود
        /// </summary>
        private void UpdateItemBasedOnAccountType(AdjustmentItem item, AccountType? accountType, CurrencyType? currencyType)
        {
            // A nonzero Debtor wins; otherwise Creditor is used. For example, Debtor 0 and
            // Creditor 250 give 250, which SetAmount then places again.
            var amount = item.Debtor != decimal.Zero ? item.Debtor : item.Creditor;
            // A null accountType keeps the item's current account type, and a null currencyType on
            // the next line means Local.
            item.AccountType = accountType ?? item.AccountType;
            item.SetAmount(amount, currencyType ?? CurrencyType.Local);
            // Only marks the item changed; saving is left to the caller's commit.
            _uow.MarkAsChanged(item);
        }
    }

    /// <summary>
    /// کلیدهای جایگزینی پیام های خطا (همان کلیدهای PlaceHolders)
    /// </summary>
    internal static class KeyValueKeys
    {
        /// <summary>
        /// Count and Period reuse the PlaceHolders keys, so messages built with them use the same
        /// placeholders.
        /// </summary>
        public const string Count = PlaceHolders.CountKey;
        public const string Period = PlaceHolders.PeriodKey;
        public const string FieldName = "fieldname";
        public const string Title = "title";
    }

    /// <summary>
    /// متن های پیام اسناد تعدیل
    /// </summary>
    internal static class Translation
    {
        /// <summary>
        /// Takes two arguments: {0} goes before the parentheses and {1} goes inside them after the
        /// word for code.
        /// </summary>
        public const string AdjustmentTitleWithCode = "{0} (کد {1})";
    }
}
