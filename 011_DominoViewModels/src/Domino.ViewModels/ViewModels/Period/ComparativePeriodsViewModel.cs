/*
 * Titled holder for a period's comparative periods and a list of period select items. The
 * constructor starts both lists empty.
 */
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    [ResourceClass]
    public class ComparativePeriodsViewModel : ITitleHolder
    {
        public ComparativePeriodsViewModel()
        {
            ComparativePeriods = new List<ComparativePeriod>();
            List = new List<PeriodSelectItem>();
        }

        public int Id { get; set; }
        public string Title { get; set; }
        public List<ComparativePeriod> ComparativePeriods { get; set; }
        public List<PeriodSelectItem> List { get; set; }
    }
}
