/*
 * Sets up the node-mapping export. Each row pairs a required source code and name with optional
 * destination, approach, state and description fields. Header styling is stripped.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.ViewModels;
using OfficeOpenXml.Style;
using System.Collections.Generic;

namespace Domino.FileIO.ReportProfiles.ExcelProfiles
{
    public sealed class NodeMappingExcelProfile : BaseExcelProfile
    {
        public override ReportEntity ReportEntity => ReportEntity.NodeMapping;

        /// <summary>
        /// Only the source pair at orders 1–2 is required. The approach column uses
        /// ReportsColumnNames.Approach with the MappingApproach header, whereas
        /// BalanceSheetCompleteExcelProfile uses ReportsColumnNames.MappingApproach.
        /// </summary>
        public override void InitializeColumns()
        {
            ReportColumns = new List<ReportColumn>() {
                  new ReportColumn  {
                   Order = 1,  Name = ReportsColumnNames.SourceCode,  PersianName = ReportColumnFaNames.SourceCode,  Required = true},
                  new ReportColumn { Order = 2,  Name = ReportsColumnNames.SourceName,  PersianName = ReportColumnFaNames.SourceName,  Required = true},
                  new ReportColumn { Order = 3,  Name = ReportsColumnNames.DestinationCode,  PersianName = ReportColumnFaNames.DestinationCode,  Required = false},
                  new ReportColumn { Order = 4,  Name = ReportsColumnNames.DestinationName,  PersianName = ReportColumnFaNames.DestinationName,  Required = false},
                  new ReportColumn { Order = 5,  Name = ReportsColumnNames.Approach,  PersianName = ReportColumnFaNames.MappingApproach,  Required = false},
                  new ReportColumn { Order = 6,  Name = ReportsColumnNames.MappingState,  PersianName = ReportColumnFaNames.MappingState,  Required = false},
                  new ReportColumn { Order = 7,  Name = ReportsColumnNames.Description,  PersianName = ReportColumnFaNames.Description,  Required = false}
    };
        }

        /// <summary>
        /// Clears header bold, fill and border, the same as the other mapping profiles. This method
        /// is declared after InitializeColumns, but it is an override, so its position in the file
        /// has no effect.
        /// </summary>
        public override void OverwriteProperties()
        {
            HeaderStyle.FontBold = false;
            HeaderStyle.FillStyle = ExcelFillStyle.None;
            HeaderStyle.BorderStyle = ExcelBorderStyle.None;
        }
    }
}
