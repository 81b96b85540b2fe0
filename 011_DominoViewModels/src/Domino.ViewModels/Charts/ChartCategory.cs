/*
 * Compact-JSON category entry: "e", "a" and "l" hold the enable flag, cell address and label, with
 * defaults true and empty.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class ChartCategory
    {
        [JsonProperty("e")]
        [DefaultValue(true)]
        public bool Enable { get; set; }

        [JsonProperty("a")]
        [DefaultValue("")]
        public string Address { get; set; }

        [JsonProperty("l")]
        [DefaultValue("")]
        public string Label { get; set; }
    }
}
