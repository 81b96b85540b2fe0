/*
 * A page of WorksheetNodeModel rows with six grand totals: creditor and debtor totals, flows and
 * balances. Each decimal is hidden from JSON and sent instead as a string under a camel-case name
 * such as "totalCreditorFlow". The static formatter is always called with 2 and a fixed true.
 * Unlike the other page models, there is no DecimalWithSeparator property to change that argument.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class WorksheetPageModel : PageModel<WorksheetNodeModel>
    {
        #region Properties
        [JsonIgnore]
        public decimal TotalCreditor { get; set; }
        [JsonIgnore]
        public decimal TotalDebtor { get; set; }
        [JsonIgnore]
        public decimal TotalCreditorFlow { get; set; }
        [JsonIgnore]
        public decimal TotalDebtorFlow { get; set; }
        [JsonIgnore]
        public decimal TotalCreditorBalance { get; set; }
        [JsonIgnore]
        public decimal TotalDebtorBalance { get; set; }

        /// <summary>
        /// Recomputed on every read, so a total changed after paging still serializes with its
        /// latest value.
        /// </summary>
        [JsonProperty("totalCreditor")]
        public string TotalCreditorToShow => Domino.Utility.Extensions.NumberExtensions.DecimalToShowFormat(TotalCreditor, 2, true);
        [JsonProperty("totalDebtor")]
        public string TotalDebtorToShow => Domino.Utility.Extensions.NumberExtensions.DecimalToShowFormat(TotalDebtor, 2, true);
        [JsonProperty("totalCreditorFlow")]
        public string TotalCreditorFlowToShow => Domino.Utility.Extensions.NumberExtensions.DecimalToShowFormat(TotalCreditorFlow, 2, true);
        [JsonProperty("totalDebtorFlow")]
        public string TotalDebtorFlowToShow => Domino.Utility.Extensions.NumberExtensions.DecimalToShowFormat(TotalDebtorFlow, 2, true);
        [JsonProperty("totalCreditorBalance")]
        public string TotalCreditorBalanceToShow => Domino.Utility.Extensions.NumberExtensions.DecimalToShowFormat(TotalCreditorBalance, 2, true);
        [JsonProperty("totalDebtorBalance")]
        public string TotalDebtorBalanceToShow => Domino.Utility.Extensions.NumberExtensions.DecimalToShowFormat(TotalDebtorBalance, 2, true);
        #endregion
    };
}
