using OfficeOpenXml.Style;

namespace Domino.FileIO.Excel
{
    // The helper calls SetFromFont(name, size, bold, italic, underline) as later EPPlus versions have it;
    // EPPlus 4.5.3.3 (the version served) only takes a System.Drawing.Font, which renames fonts it cannot find.
    public static partial class ExcelWriterHelper
    {
        /// <summary>
        /// Sets each property directly, so the font name is kept as given rather than replaced by
        /// an installed font.
        /// </summary>
        private static void SetFromFont(this ExcelFont font, string name, float size, bool bold = false, bool italic = false, bool underline = false)
        {
            font.Name = name;
            font.Size = size;
            font.Bold = bold;
            font.Italic = italic;
            font.UnderLine = underline;
        }

        /// <summary>
        /// The name goes to both the Latin and complex-script slots, so Persian text uses it too.
        /// </summary>
        private static void SetFromFont(this ExcelTextFont font, string name, float size, bool bold = false, bool italic = false, bool underline = false)
        {
            font.LatinFont = name;
            font.ComplexFont = name;
            font.Size = size;
            font.Bold = bold;
            font.Italic = italic;
            font.UnderLine = underline ? eUnderLineType.Single : eUnderLineType.None;
        }
    }
}
