/*
 * Holds preview options for a default template: amount type, display type and page orientation,
 * plus the comparative periods from AutoSetComparativeListHolder.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class DefaultTemplatePreviewModel : AutoSetComparativeListHolder
    {
        /// <summary>
        /// Starts with an empty comparative list and leaves the three options at their enum
        /// defaults.
        /// </summary>
        public DefaultTemplatePreviewModel()
        {
            ComparativePeriods = new List<AutoSetComparativePeriod>();
        }

        /// <summary>
        /// Sets Rial, Cumulative and Portrait, then builds the auto-set list from the given
        /// periods.
        /// </summary>
        public DefaultTemplatePreviewModel(List<ComparativePeriod> comparativePeriods)
        {
            AmountType = AmountType.Rial;
            DisplayType = DisplayType.Cumulative;
            PageOrientation = PageOrientation.Portrait;

            FillAutoSetWithComparativePeriods(comparativePeriods);
        }
        public AmountType AmountType { get; set; }
        public DisplayType DisplayType { get; set; }
        public PageOrientation PageOrientation { get; set; }
    }
}
