/*
 * Holds creditor and debtor totals for one node, tree, balance sheet and period, along with the
 * creator's user and category.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class MappingResultAddModel : ICreatedByInfo
    {
        public int Periodid { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public int BalancSheetId { get; set; }
        public decimal TotalCreditor { get; set; }
        public decimal TotalDebtor { get; set; }

        #region CreatedByInfo
        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }
        #endregion
    }
}
