/*
 * Grouping filter for table lists, with an archived switch, user, company, period and reference
 * period.
 */
namespace Domino.ViewModels
{
    public class TableFilterModel : GroupingFilterModel
    {
        public bool ShowArchived { get; set; }
        public string UserId { get; set; }
        public int CompanyId { get; set; }
        public int PeriodId { get; set; }
        public int ReferencePeriodId { get; set; }
    }
}
