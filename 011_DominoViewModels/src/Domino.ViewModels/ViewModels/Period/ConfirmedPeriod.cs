/*
 * Summary of one period with its consolidation step, states, tooltip and description. StartDate is
 * held as a string rather than a DateTime.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ConfirmedPeriod
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Tooltip { get; set; }
        public ConsolidationStep Step { get; set; }
        public PeriodState PeriodState { get; set; }
        public PeriodType PeriodType { get; set; }
        public AuditState AuditState { get; set; }
        public string StartDate { get; set; }
        public string Description { get; set; }
    }
}
