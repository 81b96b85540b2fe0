/*
 * Extends SelectItem with period, type and audit states, a tooltip, a description, and a start
 * date held as a string rather than a DateTime.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class PeriodSelectItem : SelectItem
    {
        public string Tooltip { get; set; }
        public PeriodState PeriodState { get; set; }
        public PeriodType PeriodType { get; set; }
        public AuditState AuditState { get; set; }
        public string StartDate { get; set; }
        public string Description { get; set; }
    }
}
