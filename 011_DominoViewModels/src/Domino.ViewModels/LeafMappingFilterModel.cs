/*
 * Filter for leaf mapping queries that identifies the adjustment, tree, node, balance sheet,
 * company, group and period, along with the tree type and company type.
 */
using Domino.CommonResource.Enums;


namespace Domino.ViewModels
{
    public class LeafMappingFilterModel
    {
        public int AdjustmentId { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public int BalanceSheetId { get; set; }
        public int CompanyId { get; set; }
        public TreeType TreeType { get; set; }
        public CompanyType CompanyType { get; set; }
        public int PeriodId { get; set; }
        public int GroupId { get; set; }
    }
}
