/*
 * Legend settings of a chart: font family, position and a show flag.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ChartLegendViewModel
    {
        public string FontFamily { get; set; }
        public string Position { get; set; }
        public bool Show { get; set; }
    }
}
