/*
 * Holds the numeric display and value-source settings of one table template cell and is serialized
 * to JSON under short keys such as "pfp" and "pdt". Both constructors preset DataType to Number.
 * The second constructor also sets the two flags for how negative numbers are shown. Every other
 * member starts at its type's default until a caller or the deserializer assigns it.
 */
#region References

using System.ComponentModel;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

#endregion

namespace Domino.ViewModels
{
	public class TableTemplateCellParam : Contracts.ITableTemplateCellParam
    {
        #region Constructors

        /// <summary>
        /// Newtonsoft.Json uses this public parameterless constructor when it builds the object, so
        /// a deserialized param starts as Number before the JSON values are applied.
        /// </summary>
        public TableTemplateCellParam()
        {
            DataType = CellDataTypes.Number;
        }
        /// <summary>
        /// Used when the template's negative-number preferences are known up front, such as red
        /// text and parentheses.
        /// </summary>
        public TableTemplateCellParam(bool minusRedText, bool minusParenthese)
        {
            DataType = CellDataTypes.Number;
            MinusRedText = minusRedText;
            MinusParenthese = minusParenthese;
        }

        #endregion

        [JsonProperty("pfp")]
        [DefaultValue(0)]
        public int FinancialPeriod { get; set; }

        [JsonProperty("pvs")]
        [DefaultValue(ValueSource.TrialBalance)]
        public ValueSource ValueSource { get; set; }

        [JsonProperty("pva")]
        [DefaultValue(AccountType.Normal)]
        public AccountType ValueAccountType { get; set; }

        [JsonProperty("pmr")]
        [DefaultValue(false)]
        public bool MinusRedText { set; get; }

        [JsonProperty("pmp")]
        [DefaultValue(false)]
        public bool MinusParenthese { set; get; }

        [JsonProperty("pp")]
        [DefaultValue(false)]
        public bool Percent { set; get; }

        /// <summary>
        /// Nullable, so it can be unset as well as true or false. Its default marker is a null cast
        /// to string because an attribute argument must be a constant.
        /// </summary>
        [JsonProperty("pn")]
        [DefaultValue((string)null)]
        public bool? Negate { set; get; }

        [JsonProperty("pdt")]
        [DefaultValue(CellDataTypes.General)]
        public CellDataTypes DataType { set; get; }

        [JsonProperty("pd")]
        [DefaultValue(0)]
        public int Decimals { set; get; }

        [JsonProperty("pat")]
        [DefaultValue(AccountType.Debtor)]
        public AccountType AccountType { set; get; }

        [JsonProperty("pz")]
        [DefaultValue(ZeroDisplay.ZeroAsBlank)]
        public ZeroDisplay ZeroDisplay { set; get; }

        [JsonProperty("pvd")]
        [DefaultValue(1)]
        public ValueDisplay ValueDisplay { set; get; }

        [JsonProperty("pra")]
        [DefaultValue(1)]
        public RoundingApproach RoundingApproach { get; set; }
    }
}
