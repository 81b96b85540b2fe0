/*
 * Excel profile for the user-activity log. It has eleven fixed columns with Order 1 to 11, and a
 * header row drawn without bold, fill or border.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.ViewModels;
using OfficeOpenXml.Style;
using System.Collections.Generic;

namespace Domino.FileIO.ReportProfiles.ExcelProfiles
{
    public sealed class ActionLogExcelProfile : BaseExcelProfile
    {
        public override ReportEntity ReportEntity => ReportEntity.UserActivity;

        /// <summary>
        /// Runs from the base constructor after the style objects exist, so these assignments
        /// change the exposed HeaderStyle directly. ShowRow, alignment, height and colors keep
        /// their defaults.
        /// </summary>
        public override void OverwriteProperties()
        {
            HeaderStyle.FontBold = false;
            HeaderStyle.FillStyle = ExcelFillStyle.None;
            HeaderStyle.BorderStyle = ExcelBorderStyle.None;
        }

        public override void InitializeColumns()
        {
            // Names and captions do not always use the same constant: CreateByUser is captioned
            // UserName, Errors is captioned Error, and Warnings is captioned Warning. Only the
            // first four columns are Required. Only the Date column carries DataProperties, and it
            // sets TimeInculded.
            ReportColumns = new List<ReportColumn>() {
                  new ReportColumn  {
                   Order = 1,  Name = ReportsColumnNames.CreateByUser,  PersianName = ReportColumnFaNames.UserName,  Required = true},
                  new ReportColumn { Order = 2,  Name = ReportsColumnNames.Date,  PersianName = ReportColumnFaNames.Date,  Required = true, DataProperties = new ReportColumnDataProperties { TimeInculded = true }},
                  new ReportColumn { Order = 3,  Name = ReportsColumnNames.ControllerName,  PersianName = ReportColumnFaNames.ControllerName,  Required = true},
                  new ReportColumn { Order = 4,  Name = ReportsColumnNames.ActionName,  PersianName = ReportColumnFaNames.ActionName,  Required = true},
                  new ReportColumn { Order = 5,  Name = ReportsColumnNames.ActionTarget,  PersianName = ReportColumnFaNames.ActionTarget,  Required = false},
                  new ReportColumn { Order = 6,  Name = ReportsColumnNames.PeriodName,  PersianName = ReportColumnFaNames.PeriodName,  Required = false},
                  new ReportColumn { Order = 7,  Name = ReportsColumnNames.ResultState,  PersianName = ReportColumnFaNames.ResultState,  Required = false},
                  new ReportColumn { Order = 8,  Name = ReportsColumnNames.NetworkIp,  PersianName = ReportColumnFaNames.NetworkIp,  Required = false},
                  new ReportColumn { Order = 9,  Name = ReportsColumnNames.Description,  PersianName = ReportColumnFaNames.Description,  Required = false},
                  new ReportColumn { Order = 10,  Name = ReportsColumnNames.Errors,  PersianName = ReportColumnFaNames.Error,  Required = false},
                  new ReportColumn { Order = 11,  Name = ReportsColumnNames.Warnings,  PersianName = ReportColumnFaNames.Warning,  Required = false}
    };
        }
    }
}
