/*
 * Font size and family under keys "fs" and "ff". Chart and ChartDataLabelStyle inherit them, and
 * ChartTitle uses them as its style.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class ChartFontStyle
    {
        [JsonProperty("fs")]
        [DefaultValue("12px")]
        public string FontSize { get; set; }

        [JsonProperty("ff")]
        [DefaultValue("Nazanin")]
        public string FontFamily { get; set; }
    }
}
