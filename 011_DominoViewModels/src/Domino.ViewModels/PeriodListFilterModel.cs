/*
 * Filter for listing a company's periods, with Year and Month held as strings.
 */
namespace Domino.ViewModels
{
    public class PeriodListFilterModel
    {
        public int ActiveCompanyId { get; set; }
        public string Year { get; set; }
        public string Month { get; set; }
        public bool DefaultList { get; set; }
    }
}
