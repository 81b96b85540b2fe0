/*
 * Sets up the per-company trial worksheet: account code and title, plus debtor and creditor
 * columns that each get a total. It builds on the base styling and adds a grey header and a
 * visible total row.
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
    public class WorksheetCompanyTrialExcelProfile : BaseExcelProfile
    {
        public override ReportEntity ReportEntity => ReportEntity.WorksheetCompanyTrial;

        /// <summary>
        /// The debtor and creditor columns use the ToShow names and have HasTotalSum set. Code and
        /// title have no total.
        /// </summary>
        public override void InitializeColumns()
        {
            ReportColumns = new List<ReportColumn>() {
              new ReportColumn  {
               Order = 1,  Name = ReportsColumnNames.Code,  PersianName = ReportColumnFaNames.AccountCode,  Required = true},
              new ReportColumn { Order = 2,  Name = ReportsColumnNames.Title,  PersianName = ReportColumnFaNames.AccountTitle,  Required = true},
              new ReportColumn { Order = 3,  Name = ReportsColumnNames.DebtorToShow,  PersianName = ReportColumnFaNames.Debtor,  Required = true, HasTotalSum = true},
              new ReportColumn { Order = 4,  Name = ReportsColumnNames.CreditorToShow,  PersianName = ReportColumnFaNames.Creditor,  Required = true, HasTotalSum = true}
            };
        }

        /// <summary>
        /// Calls the base first, so the assignments that follow override whatever it sets;
        /// reversing the order would let the base values win. FirstColSpan = 1 is set only here,
        /// among the three worksheet profiles.
        /// </summary>
        public override void OverwriteProperties()
        {
            base.OverwriteProperties();
            HeaderStyle.Height = 16;
            HeaderStyle.BackgroundColor = Color.Gainsboro;
            HeaderStyle.BorderStyle = ExcelBorderStyle.None;

            TotalSumStyle.ShowRow = true;
            TotalSumStyle.FirstColSpan = 1;
            TotalSumStyle.Height = 14;
            TotalSumStyle.BorderStyle = ExcelBorderStyle.None;
        }
    }
}
