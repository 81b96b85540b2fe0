/*
 * Compact-JSON series entry holding address, color, enable and fill flags, label, type and type
 * number. The declared default type is "bar". ChartDataSetViewModel treats a missing or unknown
 * type as a clustered column instead.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class ChartDataSet
    {
        [JsonProperty("a")]
        [DefaultValue("")]
        public string Address { get; set; }

        /// <summary>
        /// "c" is this class's key for one color string, while in ChartDataLabelStyle the same key
        /// holds a list of colors.
        /// </summary>
        [JsonProperty("c")]
        [DefaultValue("#008FFB")]
        public string Color { get; set; }

        [JsonProperty("e")]
        [DefaultValue(true)]
        public bool Enable { get; set; }

        [JsonProperty("f")]
        [DefaultValue(true)]
        public bool Fill { get; set; }

        [JsonProperty("l")]
        [DefaultValue("")]
        public string Label { get; set; }

        [JsonProperty("t")]
        [DefaultValue("bar")]
        public string Type { get; set; }

        [JsonProperty("tn")]
        [DefaultValue(1)]
        public int TypeNumber { get; set; }
    }
}
