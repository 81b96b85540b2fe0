/*
 * Carries the serialized pieces of an exported report's table: size, widths, cell contents, hidden
 * rows and columns, binds, merges, charts and a JSON summary.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ExportedReportContent
    {
        public int ReportTemplateId { get; set; }
        public int Rows { get; set; }
        public int Cols { get; set; }
        public string ColumnsWidth { get; set; }
        public string CellsContent { get; set; }
        public string HiddenRowList { get; set; }
        public string HiddenColList { get; set; }
        public string TotalCostProperty { get; set; }
        public string Summary { get; set; }
        public string Binds { get; set; }
        public bool Linked { get; set; }
        public string MergedCells { get; set; }
        public string Charts { get; set; }

        /// <summary>
        /// Deserializes Summary on every read and returns a new object each time, so changes made
        /// to the result do not reach Summary. A null or empty Summary gives null.
        /// </summary>
        public ReportContentSummary ContentSummary
        {
            get
            {
                if (!string.IsNullOrEmpty(Summary))
                {
                    return JsonConvert.DeserializeObject<ReportContentSummary>(Summary);
                }

                return null;
            }
        }
    }
}
