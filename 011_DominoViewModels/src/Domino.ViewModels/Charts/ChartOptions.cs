/*
 * Compact-JSON chart options. The constructor creates Legend and Title, but DataLabels stays null
 * until it is deserialized or assigned.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ChartOptions
    {
        public ChartOptions()
        {
            Legend = new ChartLegend();
            Title = new ChartTitle();
        }

        [JsonProperty("l")]
        public ChartLegend Legend { get; set; }

        [JsonProperty("t")]
        public ChartTitle Title { get; set; }

        [JsonProperty("dl")]
        public ChartDataLabel DataLabels { get; set; }
    }
}
