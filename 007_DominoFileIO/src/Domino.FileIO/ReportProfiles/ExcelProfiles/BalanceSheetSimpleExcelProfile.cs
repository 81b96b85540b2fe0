/*
 * Sets up the short balance-sheet export: four required account columns, with the header row
 * hidden.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.ViewModels;
using System.Collections.Generic;

namespace Domino.FileIO.ReportProfiles.ExcelProfiles
{
    public sealed class BalanceSheetSimpleExcelProfile : BaseExcelProfile
    {
        public override ReportEntity ReportEntity => ReportEntity.BalanceSheetSimple;

        /// <summary>
        /// Hides the header row completely, instead of restyling it as the sibling profiles do.
        /// </summary>
        public override void OverwriteProperties()
        {
            HeaderStyle.ShowRow = false;
        }

        /// <summary>
        /// The same four required columns, in the same order, as the first four in
        /// BalanceSheetCompleteExcelProfile.
        /// </summary>
        public override void InitializeColumns()
        {
            ReportColumns = new List<ReportColumn>() {
                  new ReportColumn  {
                   Order = 1,  Name = ReportsColumnNames.Code,  PersianName = ReportColumnFaNames.AccountCode,  Required = true},
                  new ReportColumn { Order = 2,  Name = ReportsColumnNames.Title,  PersianName = ReportColumnFaNames.AccountTitle,  Required = true},
                  new ReportColumn { Order = 3,  Name = ReportsColumnNames.Debtor,  PersianName = ReportColumnFaNames.Debtor,  Required = true},
                  new ReportColumn { Order = 4,  Name = ReportsColumnNames.Creditor,  PersianName = ReportColumnFaNames.Creditor,  Required = true}
    };
        }
    }
}
