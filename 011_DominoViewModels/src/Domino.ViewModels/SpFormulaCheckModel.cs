/*
 * One row linking an adjustment item, with its priority, to a node referenced in its formula and
 * to a target company.
 */
namespace Domino.ViewModels
{
    public class SpFormulaCheckModel
    {
        public int RowNumber { get; set; }
        public int AdjustmentId { get; set; }
        public int AdjustmentItemId { get; set; }
        public int ItemPriority { get; set; }
        public int NodeId { get; set; }
        public string NodeInFormula { get; set; }
        public int TargetCompany { get; set; }
    }
}
