/*
 * Like the company node update, but keyed by node and company with optional balance sheet and
 * subsidiary group ids, and carrying a single Value besides the five before-and-after amount
 * pairs.
 */
namespace Domino.ViewModels
{
    public class SpGroupNodeUpdate
    {
        public int NodeId { get; set; }
        public int CompanyId { get; set; }
        /// <summary>
        /// Nullable, so a row may carry neither of these ids.
        /// </summary>
        public int? BalanceSheetId { get; set; }
        public int? SubsidiaryGroupId { get; set; }
        public decimal Value { get; set; }

        // مبالغ پیشین و تازه گره (همان ستون های DbGroupNodeUpdate)
        public decimal OldAdjustedAmount { get; set; }
        public decimal NewAdjustedAmount { get; set; }
        public decimal OldCreditAmount { get; set; }
        public decimal NewCreditAmount { get; set; }
        public decimal OldDebitAmount { get; set; }
        public decimal NewDebitAmount { get; set; }
        public decimal OldObligationAmount { get; set; }
        public decimal NewObligationAmount { get; set; }
        public decimal OldAdjustedObligationItemsAmount { get; set; }
        public decimal NewAdjustedObligationItemsAmount { get; set; }

    }
}
