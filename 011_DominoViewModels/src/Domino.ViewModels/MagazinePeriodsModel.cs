/*
 * Lists the periods offered for a magazine: the current period's id and title, the comparative
 * periods and the selectable periods.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MagazinePeriodsModel
    {
        /// <summary>
        /// Both lists start empty, never null, on a fresh instance.
        /// </summary>
        public MagazinePeriodsModel()
        {
            ComparativePeriods = new List<ComparativePeriod>();
            SelectivePeriods = new List<PeriodSelectItem>();
        }
        public int CurrentPeriodId { get; set; }

        public string CurrentPeriodTitle { get; set; }
        public List<ComparativePeriod> ComparativePeriods { get; set; }
        public List<PeriodSelectItem> SelectivePeriods { get; set; }
    }
}
