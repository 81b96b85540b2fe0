/*
 * Describes an Excel export: the report entity kind, column and row lists, the sheet name, and a
 * method that builds the file name.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels.Contracts
{
    public interface IExcelRequest
    {
        ReportEntity ExcelType { get; set; }
        List<ReportColumn> ReportColumns { get; set; }
        List<ReportRow> ReportRows { get; set; }
        string SheetName { get; set; }
        string BuildFileName();
    }
}
