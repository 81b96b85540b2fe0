/*
 * Entity for one line of an adjustment, posting creditor and debtor amounts to a tree node and
 * optionally linked to an AdjustmentAutoItem. The decimal SetAmount picks the side from the
 * current AccountType. The string SetAmount fills both sides according to the item type and then
 * derives AccountType from Creditor.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using Domino.DomainClasses.DomainClasses;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class AdjustmentItem : CreateInfoBase, IIntegralIdHolder, ILastEditInfo, IPriorityHolder, ISqlEntity
    {
        public int Id { get; set; }
        public int? Code { get; set; }
        public int AdjustmentId { get; set; }
        public int PeriodId { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public int Priority { get; set; }
        public decimal Creditor { get; set; }
        public decimal Debtor { get; set; }
        public string Description { get; set; }
        public bool Ineffective { get; set; }
        public AdjustmentItemType AdjustmentItemType { get; set; }
        public StateType StateType { get; set; }
        public AccountType AccountType { get; set; }
        public int? CompanyId { get; set; }
        public int? BalanceSheetId { get; set; }
        public string LastEditor { get; set; }
        public DateTime? LastEditTime { get; set; }
        //navigation properties
        [ForeignKey("AdjustmentId")]
        public virtual Adjustment Adjustment { get; set; }
        public virtual AdjustmentAutoItem AdjustmentAutoItem { get; set; }

        /// <summary>
        /// Puts the absolute value on the side named by AccountType and zeroes the other side.
        /// Local currency rounds to whole units and other currencies to 10 decimals. For example,
        /// -1234.56 on a Creditor item in local currency gives Creditor 1235 and Debtor 0.
        /// </summary>
        public void SetAmount(decimal? value, CurrencyType currencyType)
        {
            // A null amount clears both sides and leaves AccountType unchanged.
            if (value == null)
            {
                Creditor = decimal.Zero;
                Debtor = decimal.Zero;
                return;
            }
            switch (this.AccountType)
            {
                case AccountType.Creditor:
                    Creditor = currencyType == CurrencyType.Local ? decimal.Round(Math.Abs(value.Value), 0)
                       : decimal.Round(Math.Abs(value.Value), 10);
                    Debtor =0;
                    break;
                case AccountType.Debtor:
                    Debtor = currencyType == CurrencyType.Local ? decimal.Round(Math.Abs(value.Value), 0)
                       : decimal.Round(Math.Abs(value.Value), 10);
                    Creditor = 0;
                    break;
                // For any other AccountType, nothing is changed.
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores both parsed values with their signs, and a blank string counts as 0. Single-value
        /// items round to whole units only for Local currency, so a null currencyType keeps 10
        /// decimals. Formula items always round to whole units.
        /// </summary>
        public void SetAmount(string creditorValue, string debtorValue, CurrencyType? currencyType=null)
        {
            switch (this.AdjustmentItemType)
            {
                case AdjustmentItemType.SingleValue:
                    Creditor = string.IsNullOrWhiteSpace(creditorValue) ? 0
                        : currencyType == CurrencyType.Local ? decimal.Round(decimal.Parse(creditorValue), 0)
                        : decimal.Round(decimal.Parse(creditorValue), 10);
                    Debtor = string.IsNullOrWhiteSpace(debtorValue) ? 0
                        : currencyType == CurrencyType.Local ? decimal.Round(decimal.Parse(debtorValue), 0)
                        : decimal.Round(decimal.Parse(debtorValue), 10);
                    break;
                case AdjustmentItemType.Formula:
                    Creditor = string.IsNullOrWhiteSpace(creditorValue) ? 0 
                        : decimal.Round(decimal.Parse(creditorValue), 0);
                    Debtor = string.IsNullOrWhiteSpace(debtorValue) ? 0 
                        : decimal.Round(decimal.Parse(debtorValue), 0);
                    break;
                // Other item types keep their amounts, but AccountType is still recomputed below.
                default:
                    break;
            }
            SetAccountType();
        }
        private void SetAccountType()
        {
            // Any positive Creditor makes the item a creditor; a zero or negative Creditor makes
            // it a debtor whatever Debtor holds. For example, Creditor 0 and Debtor 0 gives
            // Debtor.
            AccountType = Creditor > decimal.Zero ? AccountType.Creditor : AccountType.Debtor;
        }

        public void UpdateFormulas(IAdjustmentAutoItemModel model)
        {
            // For items that are not Auto, the auto-item link is cleared and model is ignored.
            // Auto items pass model on to the existing AdjustmentAutoItem, which must not be null.
            if (AdjustmentItemType != AdjustmentItemType.Auto)
            {
                AdjustmentAutoItem = null;
                return;
            }
            AdjustmentAutoItem.UpdateConditions(model);
        }
    }
}
