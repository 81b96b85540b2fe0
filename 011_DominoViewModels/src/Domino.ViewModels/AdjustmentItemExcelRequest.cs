/*
 * Excel export request for adjustment items; the workbook file is named from the period instead of
 * the sheet.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;

namespace Domino.ViewModels
{
    public sealed class AdjustmentItemExcelRequest : ExcelRequestModel
    {
        public string PeriodName { get; set; }
        public string CompanyName { get; set; }
        public CompanyType CompanyType { get; set; }

        public override string BuildFileName()
        {
            // Spaces in PeriodName become hyphens before the date-time stamp and ".xlsx" are
            // added.
            return $"{PeriodName.SpacesToHyphen().AddDateTimeToFileName()}.xlsx";
        }
    }
}
