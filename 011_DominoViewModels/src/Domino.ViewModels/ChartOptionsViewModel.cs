/*
 * Groups the legend, title and data-label settings of a chart view model.
 */
using Domino.ViewModels;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ChartOptionsViewModel
    {
        public ChartLegendViewModel Legend { get; set; }
        public ChartTitleViewModel Title { get; set; }
        public ChartDataLabelViewModel DataLabels { get; set; }      
    }
}
