/*
 * Default header-row style: the row is shown, bold and centered, with a solid light gray fill and
 * a thin black border. Height is nullable and starts as null, so no height is set here. The
 * profiles in this document that override it turn off bold, fill and border.
 */
using OfficeOpenXml.Style;
using System.Drawing;

namespace Domino.FileIO.ReportProfiles.BaseProfiles
{
    public class ExcelProfileHeaderStyle
    {
        public bool ShowRow { get; set; } = true;
        public double? Height { get; set; }
        public bool FontBold { get; set; } = true;
        public ExcelHorizontalAlignment Alignment { get; set; } = ExcelHorizontalAlignment.Center;
        public ExcelFillStyle FillStyle { get; set; } = ExcelFillStyle.Solid;
        public Color BackgroundColor { get; set; } = Color.LightGray;
        public ExcelBorderStyle BorderStyle { get; set; } = ExcelBorderStyle.Thin;
        public Color BorderColor { get; set; } = Color.Black;
    }
}
