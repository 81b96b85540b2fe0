/*
 * Node as shown in the tree view, adding root, pattern, value settings, formula and raw value to
 * NodeModel, and exposing a formatted copy of the value as "dv", computed afresh on every read.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Newtonsoft.Json;

namespace Domino.ViewModels {
    public class NodeShowBaseModel : NodeModel {
        [JsonProperty ("ri")]
        public int RootId { get; set; }

        [JsonProperty ("p")]
        public int Pattern { get; set; }

        [JsonProperty ("vt")]
        public ValueType ValueType { get; set; }

        [JsonProperty ("as")]
        public AssignmentType AssignmentType { get; set; }

        [JsonProperty ("tt")]
        public TreeType TreeType { get; set; }

        [JsonProperty ("ct")]
        public CurrencyType CurrencyType { get; set; }

        [JsonProperty ("cfc")]
        public CashFlowCalculation CashFlowCalculation { get; set; }

        [JsonProperty ("f")]
        public string Formula { get; set; }

        [JsonProperty ("v")]
        public string Value { get; set; }

        [JsonProperty ("dv")]
        public string DisplayValue => MakeDisplayValue ();

        /// <summary>
        /// Empty values and percents pass through unchanged; decimals are formatted to two places
        /// with separators, and any other value type is rounded to two places. decimal.Parse throws
        /// FormatException when Value is not a number.
        /// </summary>
        protected string MakeDisplayValue () {
            if (string.IsNullOrEmpty (Value) || ValueType == ValueType.Percent) {
                return Value;
            } else {
                return ValueType == ValueType.Decimal?   decimal.Parse (Value)
                    .DecimalToShowFormat(2, true):decimal.Parse (Value).RoundDecimalToString (2);
            }
        }
    }
}
