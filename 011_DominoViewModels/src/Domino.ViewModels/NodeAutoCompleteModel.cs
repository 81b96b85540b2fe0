/*
 * Search input for node autocomplete under one parent in a tree and period.
 */
namespace Domino.ViewModels
{
    public class NodeAutoCompleteModel
    {
        public int TreeId { get; set; }

        public int ParentId { get; set; }

        public string SearchKey { get; set; }

        public int PeriodId { get; set; }
    }
}
