/*
 * Base request for building an Excel export from report columns, rows and a total row under a
 * sheet name. BuildFileName is virtual, so subclasses such as AdjustmentItemExcelRequest can name
 * the file differently.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.Utility.Extensions;

namespace Domino.ViewModels
{
    public class ExcelRequestModel : IExcelRequest
    {
        /// <summary>
        /// All three report members start non-null, so a request can be filled row by row.
        /// </summary>
        public ExcelRequestModel()
        {
            ReportColumns = new List<ReportColumn>();
            ReportRows = new List<ReportRow>();
            TotalSumRow = new ReportRow();
        }

        public ReportEntity ExcelType { get; set; }

        public List<ReportColumn> ReportColumns { get; set; }

        public List<ReportRow> ReportRows { get; set; }

        public ReportRow TotalSumRow { get; set; }

        public string SheetName { get; set; }

        public virtual string BuildFileName()
        {
            return $"{SheetName.AddDateTimeToFileName()}.xlsx";
        }
    }
}
