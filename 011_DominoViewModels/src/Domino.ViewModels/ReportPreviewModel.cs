/*
 * Pairs report columns with rows. MaxRowLength gives the longest row length, or 0 when Rows is
 * empty, and is not serialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class ReportPreviewModel
    {
        public List<ReportColumn> Columns { get; set; }

        public List<ReportRow> Rows { get; set; }
        [JsonIgnore]
        public int MaxRowLength { get { return Rows.Select(a => a.RowLength).DefaultIfEmpty().Max(); } }

    }
}
