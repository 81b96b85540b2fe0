/*
 * A page of total-column rows for one node. Its creditor and debtor totals are kept as ignored
 * decimals and sent as "totalCreditor" and "totalDebtor" strings.
 */
using Domino.CommonResource.Attributes;
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class TotalColumnPageModel : PageModel<TotalColumnDataModel>, IExcelTotalDataModel
    {
        public string NodeName { get; set; }
        [JsonIgnore]
        public decimal TotalCreditor { get; set; }

        [JsonIgnore]
        public decimal TotalDebtor { get; set; }

        [JsonProperty("totalCreditor")]
        public string TotalCreditorToShow => TotalCreditor.DecimalToShowFormat(2,DecimalWithSeparator);

        [JsonProperty("totalDebtor")]
        public string TotalDebtorToShow => TotalDebtor.DecimalToShowFormat(2, DecimalWithSeparator);

        /// <summary>
        /// This flag shapes only the two totals; each row carries its own DecimalWithSeparator.
        /// </summary>
        public bool DecimalWithSeparator { get; set; }
    }
}
