/*
 * Source cell of a template link, using the same JSON keys as TableTemplateCell plus "ccn" for a
 * consolidated value and "cco" for a column id, so serialized cell data can be read into it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using Domino.ViewModels.Utility;

namespace Domino.ViewModels
{
    public class TableTemplateLinkSourceCell
    {
        [JsonProperty("cr")]
        public int Row { get; set; }
        [JsonProperty("cc")]
        public int Col { get; set; }
        [JsonProperty("ca")]
        public string Address { get; set; }
        [JsonProperty("ccp")]
        [DefaultValue(1)]
        public int ColSpan { get; set; }
        [JsonProperty("crs")]
        [DefaultValue(1)]
        public int RowSpan { get; set; }
        [JsonProperty("ct")]
        public string Text { get; set; }
        [JsonProperty("cv")]
        public string Value { get; set; }
        [JsonProperty("cs")]
        public TableTemplateCellStyle Style { get; set; }
        [JsonProperty("ci")]
        public List<CellInfo> CellInfos { get; set; }
        [JsonProperty("cep")]
        public TableTemplateCellParam ExtraParams { get; set; }
        [JsonProperty("ctg")]
        [DefaultValue("")]
        public string Tag { get; set; }
        [JsonProperty("ccn")]
        public int? Consolidated { get; set; }
        [JsonProperty("cco")]
        public int? ColumnId { get; set; }

        /// <summary>
        /// Refreshes the value display settings of ExtraParams, which must already be set, for
        /// example by deserialization, since no constructor here creates it.
        /// </summary>
        public void FixExtraParam()
        {

            ExtraParams.SetValueDisplay();
        }
    }
}
