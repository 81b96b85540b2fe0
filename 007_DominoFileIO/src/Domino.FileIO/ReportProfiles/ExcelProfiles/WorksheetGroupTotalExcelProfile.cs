/*
 * Sets up the group total worksheet, one row per company title with summed debtor and creditor
 * flows. Its styling matches the company trial profile except for the total row's first-column
 * span.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.ViewModels;
using OfficeOpenXml.Style;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;

namespace Domino.FileIO.ReportProfiles.ExcelProfiles
{
    public class WorksheetGroupTotalExcelProfile : BaseExcelProfile
    {
        public override ReportEntity ReportEntity => ReportEntity.WorksheetGroupTotal;

        public override void InitializeColumns()
        {
            // Three required columns. Orders 2–3 use the flow headers and have HasTotalSum set;
            // the title at order 1 has no total.
            ReportColumns = new List<ReportColumn>() {
              new ReportColumn  {
               Order = 1,  Name = ReportsColumnNames.Title,  PersianName = ReportColumnFaNames.CompanyTitle,  Required = true},
              new ReportColumn { Order = 2,  Name = ReportsColumnNames.DebtorToShow,  PersianName = ReportColumnFaNames.DebtorFlow,  Required = true, HasTotalSum = true},
              new ReportColumn { Order = 3,  Name = ReportsColumnNames.CreditorToShow,  PersianName = ReportColumnFaNames.CreditorFlow,  Required = true, HasTotalSum = true}
            };
        }

        /// <summary>
        /// Runs the base styling before overriding it. The total row is shown at height 14.
        /// FirstColSpan is not set, so it keeps whatever value the base leaves.
        /// </summary>
        public override void OverwriteProperties()
        {
            base.OverwriteProperties();
            HeaderStyle.Height = 16;
            HeaderStyle.BackgroundColor = Color.Gainsboro;
            HeaderStyle.BorderStyle = ExcelBorderStyle.None;

            TotalSumStyle.ShowRow = true;
            TotalSumStyle.Height = 14;
            TotalSumStyle.BorderStyle = ExcelBorderStyle.None;
        }
    }
}
