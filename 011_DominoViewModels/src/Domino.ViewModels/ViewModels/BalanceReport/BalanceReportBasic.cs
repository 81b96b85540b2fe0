using System;

namespace Domino.ViewModels.ViewModels.BalanceReport
{
    /// <summary>
    /// Balance row for one node in one period and company. Credit is positive and debit is negative
    /// in every derived balance.
    /// </summary>
    public class BalanceReportBasic
    {
        public int Id { get; set; }
        /// <summary>
        /// شماره دوره
        /// </summary>
        public int PeriodId { get; set; }
        /// <summary>
        /// شماره شجره
        /// </summary>
        public int TreeId { get; set; }
        /// <summary>
        /// شماره گره شاخه
        /// </summary>
        public int NodeId { get; set; }
        /// <summary>
        /// مجموع بستانکاری
        /// </summary>
        public decimal TotalCreditor { get; set; }
        /// <summary>
        /// مجموع بدهکاری
        /// </summary>
        public decimal TotalDebtor { get; set; }
        /// <summary>
        /// جمع گردش های بستانکاری
        /// </summary>
        public decimal CreditorFlow { get; set; }
        /// <summary>
        /// جمع گردش های بدهکاری
        /// </summary>
        public decimal DebtorFlow { get; set; }
        /// <summary>
        /// مجموع بستانکاری
        /// </summary>
        public string TotalCreditorStr { get; set; }
        /// <summary>
        /// مجموع بدهکاری
        /// </summary>
        public string TotalDebtorStr { get; set; }
        /// <summary>
        /// جمع گردش های بستانکاری
        /// </summary>
        public string CreditorFlowStr { get; set; }
        /// <summary>
        /// جمع گردش های بدهکاری
        /// </summary>
        public string DebtorFlowStr { get; set; }

        /// <summary>
        /// Fills the decimal fields from their string copies. It must run before the balance
        /// properties are read whenever the values arrived as strings. A null or whitespace string
        /// becomes zero. Any other non-numeric text throws, and parsing follows the current
        /// culture.
        /// </summary>
        public void ConvertValues()
        {
            TotalCreditor = string.IsNullOrWhiteSpace(TotalCreditorStr) ? decimal.Zero : Convert.ToDecimal(TotalCreditorStr);
            TotalDebtor = string.IsNullOrWhiteSpace(TotalDebtorStr) ? decimal.Zero : Convert.ToDecimal(TotalDebtorStr);
            CreditorFlow = string.IsNullOrWhiteSpace(CreditorFlowStr) ? decimal.Zero : Convert.ToDecimal(CreditorFlowStr);
            DebtorFlow = string.IsNullOrWhiteSpace(DebtorFlowStr) ? decimal.Zero : Convert.ToDecimal(DebtorFlowStr);
        }

        /// <summary>
        /// شماره شرکت
        /// </summary>
        public int CompanyId { get; set; }

        /// <summary>
        /// جمع گردش های بستانکاری تائید شده
        /// </summary>
        public decimal ConfirmedCreditorFlow { get; set; }
        /// <summary>
        /// جمع گردش های بدهکاری تائید شده
        /// </summary>
        public decimal ConfirmedDebtorFlow { get; set; }
        /// <summary>
        /// مانده پایان دوره
        /// </summary>
        public decimal FinalBalance => Balance();
        /// <summary>
        /// بستانکاری
        /// </summary>
        public decimal CreditorBalance => FinalBalance > decimal.Zero ? FinalBalance : decimal.Zero;
        /// <summary>
        /// بدهکاری
        /// </summary>
        public decimal DebtorBalance => FinalBalance < decimal.Zero ? Math.Abs(FinalBalance) : decimal.Zero;
        /// <summary>
        /// مانده پایان دوره
        /// </summary>
        public decimal ConfirmedFinalBalance => ConfirmedBalance();
        /// <summary>
        /// بستانکاری
        /// </summary>
        public decimal ConfirmedCreditorBalance => ConfirmedFinalBalance > decimal.Zero ? ConfirmedFinalBalance : decimal.Zero;
        /// <summary>
        /// بدهکاری
        /// </summary>
        public decimal ConfirmedDebtorBalance => ConfirmedFinalBalance < decimal.Zero ? Math.Abs(ConfirmedFinalBalance) : decimal.Zero;

        /// <summary>
        /// محاسبه مانده حساب تا کد مورد نظر
        /// </summary>
        public decimal Balance()
        {
            // Example: creditor total 100, creditor flow 50, debtor total 30 and debtor flow 200
            // give 150 - 230 = -80. So DebtorBalance is 80 and CreditorBalance is 0.
            return this.TotalCreditor + this.CreditorFlow - (this.TotalDebtor + this.DebtorFlow);
        }
        /// <summary>
        /// محاسبه مانده حساب تا کد مورد نظر- 
        /// با گردشهای صرفا سند های تائید شده
        /// </summary>
        public decimal ConfirmedBalance()
        {
            // Uses the same opening totals as Balance, with only the confirmed flows added.
            return this.TotalCreditor + this.ConfirmedCreditorFlow - (this.TotalDebtor + this.ConfirmedDebtorFlow);
        }
        /// <summary>
        /// محاسبه گردش بستانکاری حساب مورد نظر
        /// </summary>
        public decimal Creditors()
        {
            return this.TotalCreditor + this.CreditorFlow;
        }
        /// <summary>
        /// محاسبه گردش بدهکاری حساب مورد نظر
        /// </summary>
        public decimal Debtors()
        {
            return this.TotalDebtor + this.DebtorFlow;
        }
    }
}
