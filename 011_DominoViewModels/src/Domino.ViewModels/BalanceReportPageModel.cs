/*
 * A page of BalanceReportDataModel rows plus grand totals for the six amounts each row carries.
 */
namespace Domino.ViewModels
{
    public class BalanceReportPageModel: PageModel<BalanceReportDataModel>
    {
        #region Constructors
        /// <summary>
        /// The base constructor runs first. Each total is then set to zero, matching the zero
        /// amounts the row constructor sets.
        /// </summary>
        public BalanceReportPageModel() : base()
        {
            TotalCreditor = 0;
            TotalDebtor = 0;
            TotalCreditorFlow = 0;
            TotalDebtorFlow = 0;
            TotalCreditorBalance = 0;
            TotalDebtorBalance = 0;
        }
        #endregion
        #region Properties
        public decimal TotalCreditor { get; set; }

        public decimal TotalDebtor { get; set; }

        public decimal TotalCreditorFlow { get; set; }

        public decimal TotalDebtorFlow { get; set; }

        public decimal TotalCreditorBalance { get; set; }

        public decimal TotalDebtorBalance { get; set; }
        #endregion
    }
}
