/*
 * Result of reading a balance sheet: its id, creditor and debtor totals, any error message, and
 * its rows of balance data.
 */
namespace Domino.ViewModels
{
    using System.Collections.Generic;
    public class BalanceSheetContent
    {
        public int Id { get; set; }

        public decimal TotalCreditor { get; set; }

        public decimal TotalDebtor { get; set; }

        public ErrorMessage ErrorMessage { get; set; }

        public List<BalanceDataViewModel> BalanceData { get; set; }
    }
}
