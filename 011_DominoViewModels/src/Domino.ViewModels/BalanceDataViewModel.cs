/*
 * A plain record of a balance-sheet line: sheet id, code, title, creditor and debtor amounts, and
 * whether the line is mapped.
 */
using Domino.CommonResource.Attributes;

namespace Domino.ViewModels
{
    [ResourceClass]
    public class BalanceDataViewModel
    {
        #region Properties
        public int BalanceSheetId { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public decimal Creditor { get; set; }
        public decimal Debtor { get; set; }
        public bool IsMapped { get; set; }
        #endregion
    }
}
