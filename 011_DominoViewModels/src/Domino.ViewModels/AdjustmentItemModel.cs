/*
 * Editable view of an adjustment item, with optional ids, node details and conditional formula
 * parts. Amounts are held as raw decimals that stay out of JSON and are exposed only as read-only
 * formatted strings.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class AdjustmentItemModel: IConditionalFormulaHolder
    {
        /// <summary>
        /// InvalidCodes starts empty and is never serialized.
        /// </summary>
        public AdjustmentItemModel()
        {
            InvalidCodes = new List<string>();
        }
        public int LastPriority { get; set; }
        public AdjustmentItemType? AdjustmentItemType { get; set; }
        public int? Id { get; set; }
        public int? Priority { get; set; }
        public int? Code { get; set; }
        public int TreeId { get; set; }
        public int? NodeId { get; set; }
        public int? CompanyId { get; set; }
        public string Description { get; set; }
        public AccountType? AccountType { get; set; }
        public int AdjustmentId { get; set; }
        public TreeType TreeType { get; set; }
        /// <summary>
        /// Formats BaseCreditor through DecimalToShowFormat with 10 and false each time it is read.
        /// It has no setter, so incoming JSON cannot fill it; code sets BaseCreditor instead.
        /// </summary>
        public string Creditor => BaseCreditor.DecimalToShowFormat(10, false);
        public string Debtor => BaseDebtor.DecimalToShowFormat(10, false);
        public CurrencyType CurrencyType { get; set; }
        public int? BalanceSheetId { get; set; }
        public int? DefaultCompanyId { get; set; }
        public string NodeCode { get; set; }
        public string NodeName { get; set; }
        public AccountType? NodeAccountType { get; set; }
        /// <summary>
        /// Unlike the add model, these formula fields are plain stored values with a nullable
        /// operator, not a view over an auto item.
        /// </summary>
        public bool IsConditional { get; set; }
        public ConditionalOperator? ConditionalOperator { get; set; }
        public string LeftSidePhrase { get; set; }
        public string RightSidePhrase { get; set; }
        public string BaseFormula { get; set; }
        public string IfTrueFormula { get; set; }
        public string IfFalseFormula { get; set; }
        [JsonIgnore]
        public List<string> InvalidCodes { get; set; }
        [JsonIgnore]
        public decimal BaseCreditor { get; set; }
        [JsonIgnore]
        public decimal BaseDebtor { get; set; }
    }
}
