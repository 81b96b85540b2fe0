/*
 * Sets up the export of mapping-rule results. It uses the four required account columns, followed
 * by optional mapping-state, destination and description columns. Header styling is stripped in
 * the same way as in the complete balance sheet.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.ViewModels;
using OfficeOpenXml.Style;
using System.Collections.Generic;

namespace Domino.FileIO.ReportProfiles.ExcelProfiles
{
    public sealed class MappingRuleResultExcelProfile : BaseExcelProfile
    {
        public override ReportEntity ReportEntity => ReportEntity.MappingRuleResult;

        /// <summary>
        /// Turns off header bold, fill and border. base.OverwriteProperties is not called.
        /// </summary>
        public override void OverwriteProperties()
        {
            HeaderStyle.FontBold = false;
            HeaderStyle.FillStyle = ExcelFillStyle.None;
            HeaderStyle.BorderStyle = ExcelBorderStyle.None;
        }

        /// <summary>
        /// Eight columns. Orders 1–4 are required; orders 5–8 may be left out.
        /// </summary>
        public override void InitializeColumns()
        {
            ReportColumns = new List<ReportColumn>() {
                  new ReportColumn  {
                   // Column names are not unique to one meaning across profiles. Here NodeCode and
                   // NodeName carry the DestinationCode and DestinationName headers. MappingState
                   // sits at order 5, ahead of the node columns.
                   Order = 1,  Name = ReportsColumnNames.Code,  PersianName = ReportColumnFaNames.AccountCode,  Required = true},
                  new ReportColumn { Order = 2,  Name = ReportsColumnNames.Title,  PersianName = ReportColumnFaNames.AccountTitle,  Required = true},
                  new ReportColumn { Order = 3,  Name = ReportsColumnNames.Debtor,  PersianName = ReportColumnFaNames.Debtor,  Required = true},
                  new ReportColumn { Order = 4,  Name = ReportsColumnNames.Creditor,  PersianName = ReportColumnFaNames.Creditor,  Required = true},
                  new ReportColumn { Order = 5,  Name = ReportsColumnNames.MappingState,  PersianName = ReportColumnFaNames.MappingState,  Required = false},
                  new ReportColumn { Order = 6,  Name = ReportsColumnNames.NodeCode,  PersianName = ReportColumnFaNames.DestinationCode,  Required = false},
                  new ReportColumn { Order = 7,  Name = ReportsColumnNames.NodeName,  PersianName = ReportColumnFaNames.DestinationName,  Required = false},
                  new ReportColumn { Order = 8,  Name = ReportsColumnNames.Description,  PersianName = ReportColumnFaNames.Description,  Required = false}
    };
        }
    }
}
