/*
 * Adds company, period and reference period to the grouping filter for dynamic documents.
 */
namespace Domino.ViewModels
{
    public class DynamicDocumentFilterModel : GroupingFilterModel
    {
        public int CompanyId { get; set; }

        public int PeriodId { get; set; }

        public int ReferencePeriodId { get; set; }

    }
}
