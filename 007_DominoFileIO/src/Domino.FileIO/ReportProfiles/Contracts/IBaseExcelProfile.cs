/*
 * Contract implemented by BaseExcelProfile: the four settable style sets plus the two column
 * queries. ReportEntity and column setup stay on the base class and are not part of it.
 */
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.ViewModels;
using System.Collections.Generic;

namespace Domino.FileIO.ReportProfiles.Contracts
{
    public interface IBaseExcelProfile
    {
        ExcelProfileDefaultProperties DefaultProperties { get; set; }
        ExcelProfileCellStyle CellStyle { get; set; }
        ExcelProfileHeaderStyle HeaderStyle { get; set; }
        ExcelProfileTotalSumStyle TotalSumStyle { get; set; }

        List<ReportColumn> GetDisplayedColumns();
        ReportColumn GetHorizontalColumn();
    }
}
