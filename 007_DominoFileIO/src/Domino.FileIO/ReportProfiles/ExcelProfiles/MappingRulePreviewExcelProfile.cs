/*
 * Excel profile for mapping-rule previews. It has account code, title, debtor and creditor
 * columns, a plain header, and a total-sum row turned on.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.ViewModels;
using OfficeOpenXml.Style;
using System.Collections.Generic;

namespace Domino.FileIO.ReportProfiles.ExcelProfiles
{
    public sealed class MappingRulePreviewExcelProfile : BaseExcelProfile
    {
        public override ReportEntity ReportEntity => ReportEntity.MappingRulePreview;

        /// <summary>
        /// The header is made plain, as in the other profiles here. The total-sum row is switched
        /// on with FirstColSpan 1 and no border. The debtor and creditor columns are the only ones
        /// flagged HasTotalSum.
        /// </summary>
        public override void OverwriteProperties()
        {
            HeaderStyle.FontBold = false;
            HeaderStyle.FillStyle = ExcelFillStyle.None;
            HeaderStyle.BorderStyle = ExcelBorderStyle.None;

            TotalSumStyle.ShowRow = true;
            TotalSumStyle.FirstColSpan = 1;
            TotalSumStyle.BorderStyle = ExcelBorderStyle.None;
        }

        public override void InitializeColumns()
        {
            // Code and Title are captioned as account code and account title. The amount columns
            // use the DebtorToShow and CreditorToShow names while keeping the plain Debtor and
            // Creditor captions.
            ReportColumns = new List<ReportColumn>() {
                  new ReportColumn  {
                   Order = 1,  Name = ReportsColumnNames.Code,  PersianName = ReportColumnFaNames.AccountCode,  Required = true},
                  new ReportColumn { Order = 2,  Name = ReportsColumnNames.Title,  PersianName = ReportColumnFaNames.AccountTitle,  Required = true},
                  new ReportColumn { Order = 3,  Name = ReportsColumnNames.DebtorToShow,  PersianName = ReportColumnFaNames.Debtor,  Required = true, HasTotalSum = true},
                  new ReportColumn { Order = 4,  Name = ReportsColumnNames.CreditorToShow,  PersianName = ReportColumnFaNames.Creditor,  Required = true, HasTotalSum = true}
    };
        }
    }
}
