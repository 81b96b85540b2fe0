/*
 * Records one change to a balance-report node. It captures who made the change, where it applies
 * (period, tree, node, company type, optional sheet or company) and the amount. Each Old/New pair
 * holds a value from before and after the change, for debit, credit, obligation, adjustments and
 * adjustment obligation items. A consumer can therefore compute each difference from the two
 * values.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class BalanceReportChangeModel : ICreatedByInfo
    {
        #region Properties
        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        public int PeriodId { get; set; }

        public int TreeId { get; set; }

        public int NodeId { get; set; }

        public CompanyType CompanyType { get; set; }

        public int? BalanceSheetId { get; set; }

        public int? CompanyId { get; set; }

        public string NodeCode { get; set; }
        /// <summary>
        /// A single decimal kept apart from the before-and-after pairs; nothing in this class
        /// relates it to them.
        /// </summary>
        public decimal Amount { get; set; }

        // مبالغ پیش و پس از تغییر (برای بازخوانی جریان کاربرگ ها)
        public decimal OldDebit { get; set; }
        public decimal NewDebit { get; set; }
        public decimal OldCredit { get; set; }
        public decimal NewCredit { get; set; }
        public decimal OldObligation { get; set; }
        public decimal NewObligation { get; set; }
        public decimal OldAdjustments { get; set; }
        public decimal NewAdjustments { get; set; }
        public decimal OldAdjustmentObligationItems { get; set; }
        public decimal NewAdjustmentObligationItems { get; set; }
        #endregion
    }
}
