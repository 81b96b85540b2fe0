/*
 * Per-node period figures read by formulas, with totals derived from the stored amounts.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class NodeValueForFormulaModel
    {
        public int NodeId { get; set; }

        public int PeriodId { get; set; }

        public int CompanyId { get; set; }

        public decimal Creditor { get; set; }

        public decimal Debtor { get; set; }

        public decimal CreditorFlow { get; set; }

        public decimal DebtorFlow { get; set; }

        public decimal Creditors => Creditor + CreditorFlow;

        public decimal Debtors => Debtor + DebtorFlow;

        /// <summary>
        /// Creditor 100, CreditorFlow 20, Debtor 50, DebtorFlow 30 give Creditors 120, Debtors 80
        /// and Balance 40; Balance turns negative when Debtors exceed Creditors.
        /// </summary>
        public decimal Balance => Creditors - Debtors;

        public string Value { get; set; }

        public ValueState ValueState { get; set; }
    }
}
