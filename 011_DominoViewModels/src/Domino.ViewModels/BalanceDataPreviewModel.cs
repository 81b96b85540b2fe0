/*
 * A previewed balance-data row that keeps its amounts as decimals and sends them to the client as
 * formatted strings.
 */
using Domino.Utility.Extensions;
using Newtonsoft.Json;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class BalanceDataPreviewModel : IExcelDataModel
    {
        /// <summary>
        /// Defaults DecimalWithSeparator to true. Set it to false before serializing to get the
        /// other format.
        /// </summary>
        public BalanceDataPreviewModel() => DecimalWithSeparator = true;
        #region Properties
        public string Id { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }

        [JsonIgnore]
        public decimal Creditor { get; set; }
        [JsonIgnore]
        public decimal Debtor { get; set; }

        /// <summary>
        /// Serialized as "debtor" in place of the ignored Debtor, by passing 2 and the separator
        /// flag to DecimalToShowFormat. It is computed on each read, so any change to Debtor shows
        /// up at once.
        /// </summary>
        [JsonProperty("debtor")]
        public string DebtorToShow => Debtor.DecimalToShowFormat(2, DecimalWithSeparator);

        [JsonProperty("creditor")]
        public string CreditorToShow => Creditor.DecimalToShowFormat(2, DecimalWithSeparator);

        public bool DecimalWithSeparator { get; set; }
        #endregion
    }
}
