/*
 * Link data for one template cell, serialized with short JSON keys, whose source cells
 * GetInnerLinks scans for link tags.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class ReportTemplateLinkModel
    {
        public ReportTemplateLinkModel()
        {
            Cells = new List<TableTemplateLinkSourceCell>();
        }
        [JsonProperty("i")]
        public int TableTemplateId { get; set; }
        [JsonProperty("a")]
        public string CellAddress { get; set; }
        [JsonProperty("t")]
        public CellValueType CellValueType { get; set; }

        [JsonProperty("c")]
        public List<TableTemplateLinkSourceCell> Cells { get; set; }
        public List<string> GetInnerLinks()
        {
            var res = new List<string>();
            // Blank values are filtered out before IsLinked runs, so it only sees non-blank
            // strings.
            var cells = Cells.Where(a => !string.IsNullOrWhiteSpace(a.Value) && a.Value.IsLinked()).ToList();
            if (!cells.Any())
            {
                return res;
            }
            // Tags keep the order of Cells and any duplicates; with no linked cells the empty list
            // above is returned instead.
            res = cells.Select(a => a.Value.GetLinkTag()).ToList();
            return res;
        }
    }
}
