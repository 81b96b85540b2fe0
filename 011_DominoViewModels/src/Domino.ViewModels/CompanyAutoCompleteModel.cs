/*
 * Search key and reference period for company autocomplete.
 */
namespace Domino.ViewModels
{
    public class CompanyAutoCompleteModel
    {
        public string SearchKey { get; set; }
        public int ReferencePeriod { get; set; }
    }
}
