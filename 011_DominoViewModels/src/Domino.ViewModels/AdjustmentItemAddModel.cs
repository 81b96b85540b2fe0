/*
 * Input model for adding an adjustment item that also normalizes its formula and amount fields.
 * The formula properties have no storage of their own. They read and write through the
 * AdjustmentAutoItem object built in the constructor, so JSON carries flat formula fields while
 * that object stays out of JSON. CheckCondition tidies the formula fields. The SetAmount overloads
 * turn a number, or the posted Creditor and Debtor texts, into unsigned amounts and then derive
 * AccountType.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Domino.ViewModels
{
    [Validator(typeof(AdjustmentItemAddValidator))]
    public class AdjustmentItemAddModel : ICreatedByInfo, ITimeCreated, IConditionalFormulaHolder, INameHolder
    {
        /// <summary>
        /// The auto item must exist before any formula setter runs, because the setters write into
        /// it without a null check. Deserialization depends on this constructor having built it.
        /// </summary>
        public AdjustmentItemAddModel()
        {
            AdjustmentAutoItem = new AdjustmentAutoItemModel();
            InvalidCodes = new List<string>();
        }
        public int Id { get; set; }
        public AdjustmentItemType AdjustmentItemType { get; set; }
        public int AdjustmentId { get; set; }
        public int? Code { get; set; }
        public int Priority { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public string Description { get; set; }
        public AccountType AccountType { get; set; }
        public int? CompanyId { get; set; }
        public string Creditor { get; set; }
        public string Debtor { get; set; }
        public AmountType AmountType { get; set; }
        public CurrencyType CurrencyType { get; set; }
        /// <summary>
        /// JsonIgnore keeps this field and the other marked creator, period, company and grouping
        /// fields out of JSON in both directions, so code has to fill them.
        /// </summary>
        [JsonIgnore]
        public string CreatedByUserId { get; set; }
        [JsonIgnore]
        public int CreatedByCategoryId { get; set; }
        [JsonIgnore]
        public DateTime TimeCreated { get; set; }
        [JsonIgnore]
        public int PeriodId { get; set; }
        [JsonIgnore]
        public int ReferencePeriod { get; set; }
        [JsonIgnore]
        public int? BalanceSheetId { get; set; }
        [JsonIgnore]
        public CompanyType CompanyType { get; set; }
        [JsonIgnore]
        public AdjustmentAutoItemModel AdjustmentAutoItem { get; set; }
        [JsonIgnore]
        public string Name { get; set; }
        [JsonIgnore]
        public int GroupId { get; set; }
        /// <summary>
        /// The getters fall back to false, None or string.Empty when the auto item or its value is
        /// null, so readers never get null here. The setters throw if AdjustmentAutoItem has been
        /// set to null.
        /// </summary>
        public bool IsConditional
        {
            get => AdjustmentAutoItem?.IsConditional == true;
            set
            {
                AdjustmentAutoItem.IsConditional = value;
            }
        }
        public ConditionalOperator ConditionalOperator
        {
            get => AdjustmentAutoItem?.ConditionalOperator ?? ConditionalOperator.None;
            set
            {
                AdjustmentAutoItem.ConditionalOperator = value;
            }
        }
        public string LeftSidePhrase
        {
            get => AdjustmentAutoItem?.LeftSidePhrase ?? string.Empty;
            set
            {
                AdjustmentAutoItem.LeftSidePhrase = value;
            }
        }
        public string RightSidePhrase
        {
            get => AdjustmentAutoItem?.RightSidePhrase ?? string.Empty;
            set
            {
                AdjustmentAutoItem.RightSidePhrase = value;
            }
        }
        public string BaseFormula
        {
            get => AdjustmentAutoItem?.BaseFormula ?? string.Empty;
            set
            {
                AdjustmentAutoItem.BaseFormula = value;
            }
        }
        public string IfTrueFormula
        {
            get => AdjustmentAutoItem?.IfTrueFormula ?? string.Empty;
            set
            {
                AdjustmentAutoItem.IfTrueFormula = value;
            }
        }
        public string IfFalseFormula
        {
            get => AdjustmentAutoItem?.IfFalseFormula ?? string.Empty;
            set
            {
                AdjustmentAutoItem.IfFalseFormula = value;
            }
        }
        [JsonIgnore]
        public List<string> InvalidCodes { get; set; }

        /// <summary>
        /// Only Formula items are touched. A conditional item drops its base formula and strips
        /// every whitespace character from the four conditional parts, so "a + b" becomes "a+b". A
        /// plain item keeps only its base formula, stripped the same way, resets the operator to
        /// None and empties the other parts. Because the getters never return null, Regex.Replace
        /// always receives a string.
        /// </summary>
        public void CheckCondition()
        {
            if (AdjustmentItemType != AdjustmentItemType.Formula) return;
            if (IsConditional)
            {
                BaseFormula = string.Empty;
                LeftSidePhrase = Regex.Replace(LeftSidePhrase, @"\s", string.Empty);
                RightSidePhrase = Regex.Replace(RightSidePhrase, @"\s", string.Empty);
                IfTrueFormula = Regex.Replace(IfTrueFormula, @"\s", string.Empty);
                IfFalseFormula = Regex.Replace(IfFalseFormula, @"\s", string.Empty);
            }
            else
            {
                BaseFormula = Regex.Replace(BaseFormula, @"\s", string.Empty);
                ConditionalOperator = ConditionalOperator.None;
                LeftSidePhrase = string.Empty;
                RightSidePhrase = string.Empty;
                IfTrueFormula = string.Empty;
                IfFalseFormula = string.Empty;
            }
        }
        /// <summary>
        /// Writes the absolute value to the side named by AccountType and "0" to the other side.
        /// Toman amounts use plain ToString; other currencies go through RoundDecimalToString with
        /// 2. For example, -1500 on a Creditor Toman item gives Creditor "1500" and Debtor "0". Any
        /// other account type leaves both fields unchanged.
        /// </summary>
        public void SetAmount(decimal value)
        {
            switch (AccountType)
            {
                case AccountType.Creditor:
                    Creditor = CurrencyType == CurrencyType.Toman ?
                        System.Math.Abs(value).ToString() : System.Math.Abs(value).RoundDecimalToString(2);
                    Debtor = 0.ToString();
                    break;
                case AccountType.Debtor:
                    Creditor = 0.ToString();
                    Debtor = CurrencyType == CurrencyType.Toman ?
                        System.Math.Abs(value).ToString() : System.Math.Abs(value).RoundDecimalToString(2);
                    break;
            }
        }
        /// <summary>
        /// Text that starts with a minus has every minus removed, and empty or whitespace text
        /// becomes "0". Received items round to 0 decimals for Toman and to 10 decimals otherwise;
        /// BaseIndex items always round to 0. decimal.Round rounds halves to even, so 2.5 becomes
        /// 2, and decimal.Parse throws on non-numeric text. Other item types keep Creditor and
        /// Debtor as posted, sign included. Example: a Received Toman item with Creditor "-12.6"
        /// and an empty Debtor ends with Creditor formatted from 13, Debtor "0" and AccountType
        /// Creditor.
        /// </summary>
        public void SetAmount()
        {
            string creditor = !string.IsNullOrWhiteSpace(Creditor) && Creditor.StartsWith("-") ?
                Creditor.Replace("-", "") : Creditor;

            string debtor = !string.IsNullOrWhiteSpace(Debtor) && Debtor.StartsWith("-") ?
                Debtor.Replace("-", "") : Debtor;
            switch (AdjustmentItemType)
            {
                case AdjustmentItemType.Received:
                    Creditor = string.IsNullOrWhiteSpace(creditor) ? "0" : CurrencyType == CurrencyType.Toman ?
                        decimal.Round(decimal.Parse(creditor), 0).RoundDecimalToString(0) : decimal.Round(decimal.Parse(creditor), 10).RoundDecimalToString(10);
                    Debtor = string.IsNullOrWhiteSpace(debtor) ? "0" : CurrencyType == CurrencyType.Toman ?
                        decimal.Round(decimal.Parse(debtor), 0).RoundDecimalToString(0) : decimal.Round(decimal.Parse(debtor), 10).RoundDecimalToString(10);
                    break;
                case AdjustmentItemType.BaseIndex:
                    Creditor = string.IsNullOrWhiteSpace(creditor) ? "0" : decimal.Round(decimal.Parse(creditor), 0).RoundDecimalToString(0);
                    Debtor = string.IsNullOrWhiteSpace(debtor) ? "0" : decimal.Round(decimal.Parse(debtor), 0).RoundDecimalToString(0);
                    break;
            }
            SetAccountType();
        }
        /// <summary>
        /// Runs last so it reads the normalized Creditor. A value above zero means Creditor;
        /// anything else, zero included, means Debtor. Creditor must parse as a decimal, so null or
        /// non-numeric text throws.
        /// </summary>
        private void SetAccountType() => AccountType = decimal.Parse(Creditor) > decimal.Zero ? AccountType.Creditor : AccountType.Debtor;
    }
}
