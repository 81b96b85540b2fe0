/*
 * Compact-JSON legend settings: font family "ff", position "p" and show flag "s". Their declared
 * defaults are "Nazanin", "bottom" and true.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class ChartLegend
    {
        [JsonProperty("ff")]
        [DefaultValue("Nazanin")]
        public string FontFamily { get; set; }
        [JsonProperty("p")]
        [DefaultValue("bottom")]
        public string Position { get; set; }
        [JsonProperty("s")]
        [DefaultValue(true)]
        public bool Show { get; set; }
    }
}
