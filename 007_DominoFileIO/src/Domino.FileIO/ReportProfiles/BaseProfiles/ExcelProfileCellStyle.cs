/*
 * Default data-cell styling, using EPPlus border and fill enums and System.Drawing colors. Regular
 * and horizontal-column cells get thin black borders, and only horizontal-column cells get a solid
 * light gray fill.
 */
using OfficeOpenXml.Style;
using System.Drawing;

namespace Domino.FileIO.ReportProfiles.BaseProfiles
{
    public class ExcelProfileCellStyle
    {
        public ExcelBorderStyle RegularCellBorderStyle { get; set; } = ExcelBorderStyle.Thin;
        public Color RegularCellBorderColor { get; set; } = Color.Black;
        public ExcelBorderStyle HorizontalCellBorderStyle { get; set; } = ExcelBorderStyle.Thin;
        public Color HorizontalCellBorderColor { get; set; } = Color.Black;
        public ExcelFillStyle HorizontalCellFillStyle { get; set; } = ExcelFillStyle.Solid;
        public Color HorizontalCellBackgroundColor { get; set; } = Color.LightGray;
    }
}
