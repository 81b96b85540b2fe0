/*
 * One row of a company's partial worksheet, keyed by Id, with creditor and debtor amounts and
 * flows.
 */
namespace Domino.ViewModels
{
    public class CompanyPartialWorksheetItem
    {
        #region Constructors
        /// <summary>
        /// All four amounts start at zero.
        /// </summary>
        public CompanyPartialWorksheetItem()
        {
            Creditor = 0;
            Debtor = 0;
            DebtorFlow = 0;
            CreditorFlow = 0;
        }
        #endregion
        #region Properties
        public int Id { get; set; }
        public decimal Creditor { get; set; }

        public decimal Debtor { get; set; }

        public decimal CreditorFlow { get; set; }

        public decimal DebtorFlow { get; set; }
        #endregion
    }
}
