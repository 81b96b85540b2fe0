/*
 * Priority change scoped to a period, with its reference period.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ChangePriorityInPeriodModel<T> : BaseChangePriorityModel<T>
    {
        public int PeriodId { get; set; }
        public int ReferencePeriodId { get; set; }

    }
}
