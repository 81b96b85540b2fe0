/*
 * Extends FilterModel with period criteria. Each enum and the Closed flag are nullable, so they
 * can be left unset, while Year, Month and Day are strings.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class PeriodFilterModel : FilterModel
    {
        public int CompanyId { get; set; }

        public StateType? StateType { get; set; }

        public AuditState? AuditState { get; set; }

        public PeriodType? PeriodType { get; set; }

        public PeriodState? PeriodState { get; set; }

        public SubmitState? SubmitState { get; set; }

        public bool? Closed { get; set; }

        public bool ShowArchived { get; set; }

        public string Year { get; set; }

        public string Month { get; set; }

        public string Day { get; set; }
    }
}
