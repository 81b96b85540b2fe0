/*
 * Compact-JSON data-label style. With no constructor, Colors stays null unless the JSON or the
 * caller sets it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class ChartDataLabelStyle : ChartFontStyle
    {

        [JsonProperty("fw")]
        [DefaultValue("normal")]
        public string FontWeight { get; set; }

        [JsonProperty("c")]
        public List<string> Colors { get; set; }
    }
}
