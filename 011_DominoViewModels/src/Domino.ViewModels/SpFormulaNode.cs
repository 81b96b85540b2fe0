/*
 * Pairs a node code with a company id.
 */
namespace Domino.ViewModels
{
    public class SpFormulaNode
    {
        public string NodeCode { get; set; }
        public int CompanyId { get; set; }
    }
}
