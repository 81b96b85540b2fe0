/*
 * Paged balance preview with totals. The raw decimals stay out of JSON and are sent as
 * "totalCreditor" and "totalDebtor" strings formatted to two places; separators are on by default
 * from the constructor.
 */
using Domino.Utility.Extensions;
using Newtonsoft.Json;

namespace Domino.ViewModels {
    public class RulePreviewOutputModel: PageModel<BalanceDataPreviewModel>, Contracts.IExcelTotalDataModel {
        public RulePreviewOutputModel () {
            DecimalWithSeparator = true;
        }

        [JsonProperty("totalCreditor")]
        public string TotalCreditorToShow => TotalCreditor.DecimalToShowFormat (2, DecimalWithSeparator);

        [JsonProperty("totalDebtor")]
        public string TotalDebtorToShow => TotalDebtor.DecimalToShowFormat (2, DecimalWithSeparator);

        [JsonIgnore]
        public decimal TotalCreditor { get; set; }

        [JsonIgnore]
        public decimal TotalDebtor { get; set; }

        public bool DecimalWithSeparator { get; set; }
    }
}
