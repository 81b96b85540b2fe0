/*
 * Extends the default preview options with paper size and the period data used for export. Every
 * constructor sets PaperSize to A4.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class TableTemplatePreviewModel : DefaultTemplatePreviewModel
    {
        /// <summary>
        /// The base constructor has already set an empty comparative list; this constructor applies
        /// the Rial, Cumulative, Portrait and A4 defaults.
        /// </summary>
        public TableTemplatePreviewModel()
        {
            AmountType = AmountType.Rial;
            DisplayType = DisplayType.Cumulative;
            PageOrientation = PageOrientation.Portrait;
            PaperSize = PaperSize.A4;
        }

        /// <summary>
        /// Copies the current and selectable periods, fills the comparative list from the given
        /// periods, and then applies the same defaults as the parameterless constructor.
        /// </summary>
        public TableTemplatePreviewModel(MagazinePeriodsModel periods)
        {
            CurrentPeriodId = periods.CurrentPeriodId;
            CurrentPeriodTitle = periods.CurrentPeriodTitle;
            SelectivePeriods = periods.SelectivePeriods;
            FillWithComparativePeriods(periods.ComparativePeriods);
            AmountType = AmountType.Rial;
            DisplayType = DisplayType.Cumulative;
            PageOrientation = PageOrientation.Portrait;
            PaperSize = PaperSize.A4;
        }

        /// <summary>
        /// Takes amount, display and orientation from the given options instead of the defaults.
        /// </summary>
        public TableTemplatePreviewModel(MagazinePeriodsModel periods, DefaultTemplatePreviewModel options)
        {
            CurrentPeriodId = periods.CurrentPeriodId;
            CurrentPeriodTitle = periods.CurrentPeriodTitle;
            SelectivePeriods = periods.SelectivePeriods;
            AmountType = options.AmountType;
            DisplayType = options.DisplayType;
            PageOrientation = options.PageOrientation;
            PaperSize = PaperSize.A4;
            // Assigns the same list reference, so later changes to that list are seen by both
            // models.
            ComparativePeriods = options.ComparativePeriods;
        }
        public PaperSize PaperSize { get; set; }

        #region Export

        public int TableTemplateId { get; set; }
        public int CurrentPeriodId { get; set; }
        public string CurrentPeriodTitle { get; set; }
        public List<PeriodSelectItem> SelectivePeriods { get; set; }

        #endregion
    }
}
