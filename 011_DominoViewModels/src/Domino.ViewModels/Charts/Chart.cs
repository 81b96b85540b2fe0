/*
 * Chart definition in a compact JSON form, with the same members as ChartViewModel but short
 * property keys. The DefaultValue attributes do not set the properties. They only take effect when
 * the Newtonsoft serializer is configured to use them through DefaultValueHandling. FontSize and
 * FontFamily come from ChartFontStyle under "fs" and "ff". Keys only need to be unique within one
 * class, so "l" here means Left, while in ChartOptions it means Legend.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class Chart : ChartFontStyle
    {
        /// <summary>
        /// A new chart starts with non-null options and empty series and category lists. JSON that
        /// sets these keys to null will still replace them.
        /// </summary>
        public Chart()
        {
            Options = new ChartOptions();
            Series = new List<ChartDataSet>();
            Categories = new List<ChartCategory>();
        }
        public string Id { get; set; }

        [JsonProperty("ct")]
        [DefaultValue("column")]
        public string ChartType { get; set; }

        [JsonProperty("ds")]
        public string DataSource { get; set; }

        [JsonProperty("cp")]
        [DefaultValue("palette1")]
        public string ColorPalette { get; set; }

        [JsonProperty("lp")]
        [DefaultValue(1)]
        public int LegendPosition { get; set; }

        [JsonProperty("mm")]
        [DefaultValue(false)]
        public bool MixedMode { get; set; }

        /// <summary>
        /// OriginalChartType is stored apart from ChartType under "oct". ChartViewModel reads
        /// OriginalChartType, not ChartType, to choose the Excel chart type.
        /// </summary>
        [JsonProperty("oct")]
        [DefaultValue("column")]
        public string OriginalChartType { get; set; }

        [JsonProperty("sc")]
        [DefaultValue(false)]
        public bool ShowChart { get; set; }

        [JsonProperty("w")]
        [DefaultValue(350)]
        public double Width { get; set; }

        [JsonProperty("h")]
        [DefaultValue(300)]
        public double Height { get; set; }

        [JsonProperty("t")]
        [DefaultValue(0)]
        public double Top { get; set; }

        [JsonProperty("l")]
        [DefaultValue(0)]
        public double Left { get; set; }

        [JsonProperty("r")]
        [DefaultValue(0)]
        public double Right { get; set; }

        [JsonProperty("o")]
        public ChartOptions Options { get; set; }

        [JsonProperty("s")]
        public List<ChartDataSet> Series { get; set; }

        [JsonProperty("c")]
        public List<ChartCategory> Categories { get; set; }
    }
}
