/*
 * One company's row in a total column. It is sent as company id, title, and creditor and debtor
 * strings under "creditorAmount" and "debtorAmount". The decimal amounts are hidden from JSON.
 * AliasSortProperty links each decimal to its JSON name, and AlternativeSortProperty links each
 * string back to its decimal.
 */
using Domino.CommonResource.Attributes;
using Domino.Utility.Extensions;
using Newtonsoft.Json;
using SortHelper.Attributes;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    [ResourceClass]
    public class TotalColumnDataModel: IExcelDataModel
    {
        public TotalColumnDataModel()
        {
        }
        public int CompanyId { get; set; }
        public string CompanyTitle { get; set; }

        [JsonIgnore]
        [AliasSortProperty("creditorAmount")]
        public decimal Creditor { get; set; }

        [JsonIgnore]
        [AliasSortProperty("debtorAmount")]
        public decimal Debtor { get; set; }

        [JsonProperty("creditorAmount")]
        [AlternativeSortProperty("Creditor")]
        public string CreditorToShow => Creditor.DecimalToShowFormat(2, DecimalWithSeparator);

        [JsonProperty("debtorAmount")]
        [AlternativeSortProperty("Debtor")]
        public string DebtorToShow => Debtor.DecimalToShowFormat(2, DecimalWithSeparator);
        /// <summary>
        /// Exposes CompanyTitle under the name Title without adding it to the JSON.
        /// </summary>
        [JsonIgnore]
        public string Title => CompanyTitle;
        public bool DecimalWithSeparator { get; set; }
    }
}
