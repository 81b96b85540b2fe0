/*
 * Tooltip data for one report cell: only position, address and Title are serialized, and
 * BuildNodeTitle fills Title from the cell's nodes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class CellTooltipModel
    {
        public CellTooltipModel()
        {
            NotFoundNodes = new List<int>();
            NodesInReportCell = new List<NodeInReportCell>();
        }
        public int Row { get; set; }
        public int Col { get; set; }
        public string Address { get; set; }
        public string Title { get; set; }
        [JsonIgnore]
        public int ComparativePeriod { get; set; }
        /// <summary>
        /// This attribute applies to NotFoundNodes despite the blank line after it.
        /// </summary>
        [JsonIgnore]

        public List<int> NotFoundNodes { get; set; }
        [JsonIgnore]
        public List<NodeInReportCell> NodesInReportCell { get; set; }
        public void BuildNodeTitle()
        {
            // With no nodes, Title keeps whatever value it already had.
            if (!NodesInReportCell.Any())
            {
                return;
            }

            // Replaces the list with a copy sorted by Order, so later readers of NodesInReportCell
            // see the sorted order too.
            NodesInReportCell = NodesInReportCell.OrderBy(a => a.Order).ToList();
            // Example: orders 2 "B" and 1 "A" give "A|B"; a blank Path is shown as a fixed
            // placeholder label.
            Title = string.Join("|",NodesInReportCell.Select(a=> string.IsNullOrWhiteSpace(a.Path) ? "گره نامشخص" : a.Path));
        }
    }
}
