/*
 * Groups a current period with any comparative periods; the comparative list starts empty so
 * callers can append directly.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class PeriodsCollection
    {
        public PeriodsCollection()
        {
            ComparativePeriods = new List<TemplatePeriodModel>();
        }
        public TemplatePeriodModel CurrentPeriod { get; set; }
        public List<TemplatePeriodModel> ComparativePeriods { get; set; }
    }
}
