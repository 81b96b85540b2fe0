/*
 * Holds the Excel formatting for the adjustment-item report. The column setup comes from
 * AdjustmentItemReportProfile. Each constructor hands its arguments to that base and then calls
 * SetDefaults, which builds new style objects and then runs OverwriteProperties on them. The four
 * style properties have public setters. A caller that swaps one out after construction loses these
 * overrides unless it calls SetDefaults or OverwriteProperties again.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.FileIO.ReportProfiles.Contracts;
using Domino.FileIO.ReportProfiles.EntityProfiles;
using Domino.ViewModels;
using OfficeOpenXml.Style;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;

namespace Domino.FileIO.ReportProfiles.ExcelProfiles
{
    public sealed class AdjustmentItemExcelProfile : AdjustmentItemReportProfile, IBaseExcelProfile
    {
        public AdjustmentItemExcelProfile()
        {
            SetDefaults();
        }

        public AdjustmentItemExcelProfile(CompanyType companyType)
            : base(companyType)
        {
            SetDefaults();
        }

        public AdjustmentItemExcelProfile(CompanyType companyType, List<ReportColumn> columns)
            : base(companyType, columns)
        {
            SetDefaults();
        }

        public ExcelProfileDefaultProperties DefaultProperties { get; set; }
        public ExcelProfileCellStyle CellStyle { get; set; }
        public ExcelProfileHeaderStyle HeaderStyle { get; set; }
        public ExcelProfileTotalSumStyle TotalSumStyle { get; set; }

        /// <summary>
        /// Writes into the objects that SetDefaults creates, so it must run after them; on a null
        /// property it would throw. TotalSumStyle is not touched and keeps its own defaults.
        /// Headers get a solid light-blue fill with black borders. Cells get thin black borders,
        /// and the horizontal-cell variant also gets a solid beige fill.
        /// </summary>
        public void OverwriteProperties()
        {
            DefaultProperties.DefaultRowHeight = 22;
            DefaultProperties.DefaultFontSize = 11;
            DefaultProperties.FrozenColumns = 1;
            DefaultProperties.FrozenRows = 5;

            HeaderStyle.FillStyle = ExcelFillStyle.Solid;
            HeaderStyle.BorderColor = Color.Black;
            HeaderStyle.BackgroundColor = Color.LightBlue;

            CellStyle.RegularCellBorderStyle = ExcelBorderStyle.Thin;
            CellStyle.RegularCellBorderColor = Color.Black;
            CellStyle.HorizontalCellBorderStyle = ExcelBorderStyle.Thin;
            CellStyle.HorizontalCellBorderColor = Color.Black;
            CellStyle.HorizontalCellFillStyle = ExcelFillStyle.Solid;
            CellStyle.HorizontalCellBackgroundColor = Color.Beige;
        }

        /// <summary>
        /// Replaces all four style objects, which throws away any changes made to the old ones. It
        /// then reapplies this profile's overrides.
        /// </summary>
        public void SetDefaults()
        {
            DefaultProperties = new ExcelProfileDefaultProperties();
            CellStyle = new ExcelProfileCellStyle();
            HeaderStyle = new ExcelProfileHeaderStyle();
            TotalSumStyle = new ExcelProfileTotalSumStyle();
            OverwriteProperties();
        }
    }
}
