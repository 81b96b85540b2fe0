/*
 * Compact-JSON data-label settings. "e" is the enabled flag, default false, and "s" is the style,
 * which stays null unless set.
 */
using Domino.ViewModels;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class ChartDataLabel
    {
        [JsonProperty("e")]
        [DefaultValue(false)]
        public bool Enabled { get; set; }

        [JsonProperty("s")]
        public ChartDataLabelStyle Style { get; set; }
    }
}
