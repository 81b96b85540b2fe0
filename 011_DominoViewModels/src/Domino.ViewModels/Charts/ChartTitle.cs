/*
 * Compact-JSON chart title. Style is created in the constructor, so it is non-null on a new title.
 * Text, alignment and display flag declare defaults of empty, "center" and true.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class ChartTitle
    {
        public ChartTitle()
        {
            Style = new ChartFontStyle();
        }

        [JsonProperty("s")]
        public ChartFontStyle Style { get; set; }

        [JsonProperty("t")]
        [DefaultValue("")]
        public string Text { get; set; }

        [JsonProperty("a")]
        [DefaultValue("center")]
        public string Align { get; set; }

        [JsonProperty("d")]
        [DefaultValue(true)]
        public bool Display { get; set; }
    }
}
