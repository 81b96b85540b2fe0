/*
 * Excel profile for cell-bind descriptions. It has six columns, all Required, and uses the same
 * plain header as the activity-log profile.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.ViewModels;
using OfficeOpenXml.Style;
using System.Collections.Generic;

namespace Domino.FileIO.ReportProfiles.ExcelProfiles
{
    public sealed class CellBindDescriptionExcelProfile : BaseExcelProfile
    {
        public override ReportEntity ReportEntity => ReportEntity.CellBind;

        /// <summary>
        /// Called by the base constructor once HeaderStyle exists. It clears bold, fill and border,
        /// and leaves TotalSumStyle untouched.
        /// </summary>
        public override void OverwriteProperties()
        {
            HeaderStyle.FontBold = false;
            HeaderStyle.FillStyle = ExcelFillStyle.None;
            HeaderStyle.BorderStyle = ExcelBorderStyle.None;
        }

        public override void InitializeColumns()
        {
            // The Title column is captioned with ReportColumnFaNames.Description, and there is no
            // separate Description column. No column is marked HasTotalSum.
            ReportColumns = new List<ReportColumn>() {
                  new ReportColumn  {
                   Order = 1,  Name = ReportsColumnNames.TableTemplateName,  PersianName = ReportColumnFaNames.TableTemplateName,  Required = true},
                  new ReportColumn { Order = 2,  Name = ReportsColumnNames.Title,  PersianName = ReportColumnFaNames.Description,  Required = true},
                  new ReportColumn { Order = 3,  Name = ReportsColumnNames.FirstCell,  PersianName = ReportColumnFaNames.FirstCell,  Required = true},
                  new ReportColumn { Order = 4,  Name = ReportsColumnNames.SecondCell,  PersianName = ReportColumnFaNames.SecondCell,  Required = true},
                  new ReportColumn { Order = 5,  Name = ReportsColumnNames.ErrorRate,  PersianName = ReportColumnFaNames.ErrorRate,  Required = true},
                  new ReportColumn { Order = 6,  Name = ReportsColumnNames.DeterrentType,  PersianName = ReportColumnFaNames.DeterrentType,  Required = true}
    };
        }
    }
}
