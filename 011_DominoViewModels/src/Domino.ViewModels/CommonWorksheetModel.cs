/*
 * Pairs a node of a tree on a balance sheet with its creditor and debtor balances.
 */
namespace Domino.ViewModels
{
    public class CommonWorksheetModel
    {
        #region Properties
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public int BalancSheetId { get; set; }

        public decimal CreditorBalance { get; set; }

        public decimal DebtorBalance { get; set; }
        #endregion
    }
}
