/*
 * A page of one company's worksheet items, with the company name and creditor and debtor totals
 * and flows.
 */
namespace Domino.ViewModels
{
    public class CompanyPartialWorksheet : PageModel<CompanyPartialWorksheetItem>
    {
        #region Properties
        public decimal TotalCreditor { get; set; }

        public decimal TotalDebtor { get; set; }

        public decimal TotalCreditorFlow { get; set; }

        public decimal TotalDebtorFlow { get; set; }

        public string CompanyName { get; set; }
        #endregion
    }
}
