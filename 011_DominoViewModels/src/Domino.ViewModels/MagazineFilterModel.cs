/*
 * Grouping filter narrowed to one period and one company.
 */
namespace Domino.ViewModels
{
    public class MagazineFilterModel : GroupingFilterModel
    {

        public int PeriodId { get; set; }

        public int CompanyId { get; set; }
    }
}
