/*
 * Filter for listing balance sheets by sheet type, period and company; currency type is nullable
 * so it can be left unset.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Enums;
    public class BalanceSheetFilterModel : FilterModel
    {
        public BalancesheetType BalancesheetType { get; set; }

        public CurrencyType? CurrencyType { get; set; }

        public int PeriodId { get; set; }

        public int CompanyId { get; set; }
    }
}
