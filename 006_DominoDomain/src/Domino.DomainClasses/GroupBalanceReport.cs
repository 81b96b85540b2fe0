/*
 * Group balance report row for one company, adding confirmed flows and the balances derived from
 * them.
 */
using Domino.CommonResource.Contracts;
using Domino.DomainClasses.BaseModels;
using System;

namespace Domino.DomainClasses
{
    public class GroupBalanceReport : BalanceReportBase, ISqlEntity
    {
        public int CompanyId { get; set; }
        public decimal ConfirmedCreditorFlow { get; set; }
        public decimal ConfirmedDebtorFlow { get; set; }
        public decimal ConfirmedFinalBalance { get { return ConfirmedBalance(); } }
        public decimal ConfirmedCreditorBalance
        {
            get
            {
                return ConfirmedFinalBalance > 0 ? ConfirmedFinalBalance : decimal.Zero;
            }
        }
        public decimal ConfirmedDebtorBalance
        {
            get
            {
                return ConfirmedFinalBalance < 0 ? Math.Abs(ConfirmedFinalBalance) : decimal.Zero;
            }
        }
        /// <summary>
        /// Creditor side minus debtor side, each being the base total plus its confirmed flow. For
        /// example, totals 100 and 40 with flows 10 and 90 give 110 - 130 = -20, so
        /// ConfirmedDebtorBalance is 20 and ConfirmedCreditorBalance is 0.
        /// </summary>
        public decimal ConfirmedBalance()
        {
            return this.TotalCreditor + this.ConfirmedCreditorFlow - (this.TotalDebtor + this.ConfirmedDebtorFlow);
        }
    }
}
