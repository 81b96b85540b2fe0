/*
 * Lists what a report uses: a table id, table columns, trees, nodes, per-period tree and node
 * groups under "tl" and "nl", and linked tags.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ReportContentSummary
    {
        public ReportContentSummary()
        {
            // The lists created here start empty so code filling the summary can add to them
            // directly.
            LinkedTags = new List<ReportLink>();
            TableColumns = new List<int>();
            TableColumns = new List<int>();
            Trees = new List<int>();
            NodeList = new List<NodesInCellModel>();
            TreeList = new List<NodesInCellModel>();
        }

        public string TableId { get; set; }
        public List<int> TableColumns { get; set; }
        public List<int> Trees { get; set; }
        public List<int> Nodes { get; set; }
        [JsonProperty("tl")]
        public List<NodesInCellModel> TreeList { get; set; }
        [JsonProperty("nl")]
        public List<NodesInCellModel> NodeList { get; set; }
        public List<ReportLink> LinkedTags { get; set; }
    }
}
