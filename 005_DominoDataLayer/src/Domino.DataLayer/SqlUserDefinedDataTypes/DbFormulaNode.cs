namespace Domino.DataLayer.SqlUserDefinedDataTypes
{
    /// <summary>
    /// Row of the table type [dbo].[FormulaNode]: a node used in a formula (as Domino.ViewModels.SpFormulaNode)
    /// </summary>
    public class DbFormulaNode
    {
        public string NodeCode { get; set; }
        public int CompanyId { get; set; }
    }
}
