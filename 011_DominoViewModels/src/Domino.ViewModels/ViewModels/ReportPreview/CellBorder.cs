/*
 * Optional Excel border styles and colors for each cell side plus an All pair. Each is nullable,
 * so an unset side can be told apart from a set one.
 */
using OfficeOpenXml.Style;
using System.Drawing;

namespace Domino.ViewModels
{
    public class CellBorder
    {
        public ExcelBorderStyle? Top { get; set; }
        public Color? TopColor { get; set; }
        public ExcelBorderStyle? Bottom { get; set; }
        public Color? BottomColor { get; set; }
        public ExcelBorderStyle? Right { get; set; }
        public Color? RightColor { get; set; }
        public ExcelBorderStyle? Left { get; set; }
        public Color? LeftColor { get; set; }
        public ExcelBorderStyle? All { get; set; }
        public Color? AllColor { get; set; }
    }
}
