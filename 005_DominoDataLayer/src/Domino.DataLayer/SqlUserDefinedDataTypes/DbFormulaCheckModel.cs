namespace Domino.DataLayer.SqlUserDefinedDataTypes
{
    /// <summary>
    /// Row of the table type [dbo].[FormulaCheckModel]: a formula item to check for loops (as Domino.ViewModels.SpFormulaCheckModel)
    /// </summary>
    public class DbFormulaCheckModel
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
