/*
 * Pairs a period id with a company id.
 */
namespace Domino.ViewModels
{
    public class CompanyPeriod
    {
        public int PeriodId { get; set; }
        public int CompanyId { get; set; }
    }
}
