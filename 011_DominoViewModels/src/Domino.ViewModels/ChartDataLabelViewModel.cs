/*
 * Holds whether chart data labels are shown and the style they use.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ChartDataLabelViewModel
    {
        public bool Enabled { get; set; }
        public ChartDataLabelStyleViewModel Style { get; set; }        
    }
}
