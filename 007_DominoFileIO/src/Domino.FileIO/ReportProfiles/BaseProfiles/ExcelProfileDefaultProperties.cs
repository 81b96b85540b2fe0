/*
 * Default sheet settings a profile starts from: Tahoma at size 10, row height 12, and
 * right-to-left on. Columns are auto-fitted and no rows or columns are frozen. The sheet is
 * unprotected, and deleting rows and columns and selecting locked cells are allowed.
 */
namespace Domino.FileIO.ReportProfiles.BaseProfiles
{
    public class ExcelProfileDefaultProperties
    {
        public string DefaultFontName { get; set; } = "tahoma";
        public float DefaultFontSize { get; set; } = 10;
        public double DefaultRowHeight { get; set; } = 12;
        public bool RightToLeft { get; set; } = true;
        public bool AutoFitColumns { get; set; } = true;
        public int FrozenRows { get; set; }
        public int FrozenColumns { get; set; }
        public bool IsProtected { get; set; }
        public bool AllowDeleteRows { get; set; } = true;
        public bool AllowDeleteColumns { get; set; } = true;
        public bool AllowSelectLockedCells { get; set; } = true;
    }
}
