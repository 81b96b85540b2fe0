/*
 * Holds one node's balance figures for a tree and period, and derives its final balance as
 * creditor total plus creditor flow minus debtor total plus debtor flow. That balance is then
 * split into a creditor side or a debtor side.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Domino.CommonResource.Contracts;

namespace Domino.DomainClasses.BaseModels
{
    public class BalanceReportBase : CreateInfoBase
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public decimal TotalCreditor { get; set; }
        public decimal TotalDebtor { get; set; }
        public decimal CreditorFlow { get; set; }
        public decimal DebtorFlow { get; set; }
        /// <summary>
        /// This value is recomputed on every read and is not stored. For example, creditor 100 plus
        /// flow 20 against debtor 50 plus flow 90 gives -20.
        /// </summary>
        public decimal FinalBalance => Balance();
        public decimal CreditorBalance => FinalBalance > 0 ? FinalBalance : 0;
        /// <summary>
        /// A negative final balance is reported here as a positive amount. In the -20 example this
        /// gives DebtorBalance 20 and CreditorBalance 0, and a zero balance gives 0 on both sides.
        /// </summary>
        public decimal DebtorBalance => FinalBalance < 0 ? Math.Abs(FinalBalance) : 0;

        public decimal Balance()
        {
            return TotalCreditor + CreditorFlow - (TotalDebtor + DebtorFlow);
        }
        public decimal Creditors()
        {
            return TotalCreditor + CreditorFlow;
        }
        public decimal Debtors()
        {
            return TotalDebtor + DebtorFlow;
        }
    }
}
