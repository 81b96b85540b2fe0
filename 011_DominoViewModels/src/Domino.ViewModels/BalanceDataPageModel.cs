/*
 * A page of BalanceDataMappingModel rows plus creditor and debtor totals, held as strings.
 */
namespace Domino.ViewModels
{
    public class BalanceDataPageModel : PageModel<BalanceDataMappingModel>
    {
        #region Properties
        public string TotalCreditor { get; set; }

        public string TotalDebtor { get; set; }
        #endregion
    }
}
