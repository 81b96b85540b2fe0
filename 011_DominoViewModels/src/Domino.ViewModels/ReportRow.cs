/*
 * One report row with an id of any type and two cell lists created by the constructor. RowLength
 * sums the cell lengths, so cells "ab" and null give 2.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class ReportRow
    {
        public ReportRow()
        {
            Cells = new List<ReportCell>();
            HorizontalCells = new List<ReportCell>();
        }

        public object Id { get; set; }
        public List<ReportCell> Cells { get; set; }
        public List<ReportCell> HorizontalCells { get; set; }

        [JsonIgnore]
        public int RowLength { get { return Cells.Sum(a => a.Length); } }
    }
}
