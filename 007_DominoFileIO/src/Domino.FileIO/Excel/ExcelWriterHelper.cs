/*
 * Produces Excel workbooks with EPPlus for several report kinds and returns them as byte arrays.
 * Profile-driven methods return the sheet so calls can be chained: create a sheet, apply defaults,
 * then add header, data and total rows. Trial-balance worksheets, consolidated worksheets and the
 * node-usage report use fixed layouts written cell by cell. Table templates pass each cell through
 * a fluent chain that writes its value, comment, formula, hyperlink, style and number format;
 * along the way, short formula text such as column totals is rewritten into Excel ranges and
 * amounts can be rescaled to millions. Other helpers turn CSS-like style strings and chart options
 * into EPPlus styles and charts, sharing no state beyond the named-style constants and the colour
 * list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.FileIO.ReportProfiles.Contracts;
using Domino.FileIO.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Utility;
using Color = System.Drawing.Color;

namespace Domino.FileIO.Excel
{
    public static partial class ExcelWriterHelper
    {

        /// <summary>
        /// Names of workbook-level named styles. WorksheetStyleClasses creates all three, and the
        /// trial-balance generators assign the first two to rows 1 and 2 by name, so creation and
        /// use must agree on these exact strings.
        /// </summary>
        private const string FirstHeaderStyle = "FirstHeaderStyle";
        private const string SecondHeaderStyle = "SecondHeaderStyle";
        private const string TotalRowStyle = "TotalRowStyle";

        #region Build Download Profile Excel File

        /// <summary>
        /// Adds a worksheet under a possibly shortened name and returns it for the chained profile
        /// calls.
        /// </summary>
        internal static ExcelWorksheet CreateSheet(this ExcelPackage package, string sheetName)
        {
            // The name is cut at its last hyphen, so "Sales-2" becomes "Sales" and "a-b-c" becomes
            // "a-b"; a name with no hyphen is used as given. Two inputs that differ only after
            // their last hyphen therefore ask for the same sheet name.
            sheetName = sheetName.Contains("-") ? sheetName.Remove(sheetName.LastIndexOf('-')) : sheetName;

            var sheet = package.Workbook.Worksheets.Add(sheetName);

            return sheet;
        }

        /// <summary>
        /// Applies a profile's sheet-wide defaults: font name and size for every cell,
        /// right-to-left view, default row height, optional frozen panes and optional protection.
        /// Returns the same sheet so it can be chained with the other Add methods.
        /// </summary>
        internal static ExcelWorksheet SetSheetDefaults(this ExcelWorksheet sheet, ExcelProfileDefaultProperties defaultProperties)
        {
            sheet.Cells.Style.Font.Name = defaultProperties.DefaultFontName;
            sheet.Cells.Style.Font.Size = defaultProperties.DefaultFontSize;
            sheet.View.RightToLeft = defaultProperties.RightToLeft;
            sheet.DefaultRowHeight = defaultProperties.DefaultRowHeight;

            // Panes are frozen when either count is positive; both counts go straight to
            // FreezePanes as its row and column arguments.
            if (defaultProperties.FrozenColumns > 0 || defaultProperties.FrozenRows > 0)
            {
                sheet.View.FreezePanes(defaultProperties.FrozenRows, defaultProperties.FrozenColumns);
            }

            if (defaultProperties.IsProtected)
            {
                sheet.Protection.IsProtected = defaultProperties.IsProtected;
                // The password is a fresh random GUID that is neither stored nor returned, so no
                // password is available to the caller afterwards; the three Allow flags still
                // decide what users may do on the locked sheet.
                sheet.Protection.SetPassword(Guid.NewGuid().ToString());
                sheet.Protection.AllowDeleteRows = defaultProperties.AllowDeleteRows;
                sheet.Protection.AllowDeleteColumns = defaultProperties.AllowDeleteColumns;
                sheet.Protection.AllowSelectLockedCells = defaultProperties.AllowSelectLockedCells;
            }

            return sheet;
        }

        /// <summary>
        /// Writes one caption row from the profile's displayed columns, in list order, starting at
        /// column 1; nothing is written when the header style hides the row. With 5 displayed
        /// columns and rowNumber 1 the range is A1:E1.
        /// </summary>
        internal static ExcelWorksheet AddHeaderRow(this ExcelWorksheet sheet, IBaseExcelProfile profile, int rowNumber = 1)
        {
            var style = profile.HeaderStyle;
            if (!style.ShowRow) return sheet;

            var columns = profile.GetDisplayedColumns();
            var columnsCount = columns.Count;

            // The range indexer takes absolute sheet addresses, so row[rowNumber, i + 1] is the
            // i-th displayed column on the header row, not an offset inside the range.
            using (var row = sheet.Cells[rowNumber, 1, rowNumber, columnsCount])
            {
                for (var i = 0; i < columnsCount; i++)
                {
                    row[rowNumber, i + 1].Value = columns[i].PersianName;
                    // Each caption cell gets its own outline; SetBorderForCell does nothing when
                    // the style's border is None.
                    row[rowNumber, i + 1].SetBorderForCell(style.BorderStyle, style.BorderColor);
                }
            }

            // A null header height falls back to the profile's default row height.
            sheet.Row(rowNumber).Height = style.Height ?? profile.DefaultProperties.DefaultRowHeight;
            sheet.Cells[rowNumber, 1, rowNumber, columnsCount].Style.Font.Bold = style.FontBold;
            sheet.Cells[rowNumber, 1, rowNumber, columnsCount].Style.HorizontalAlignment = style.Alignment;
            // Bold, alignment and fill are applied once to the whole header span after the values
            // are written, so they cover every caption cell.
            sheet.Cells[rowNumber, 1, rowNumber, columnsCount].SetBackgroundForCell(style.FillStyle, style.BackgroundColor);

            return sheet;
        }

        /// <summary>
        /// Draws one outline in a single style and colour around the whole range; for a multi-cell
        /// range only the outer edge is bordered, not the lines between cells.
        /// </summary>
        private static void SetBorderForCell(this ExcelRange range, ExcelBorderStyle borderStyle, Color borderColor)
        {
            if (borderStyle == ExcelBorderStyle.None) return;

            range.Style.Border.BorderAround(borderStyle, borderColor);
        }

        /// <summary>
        /// Returns the range a template cell occupies and merges it when it spans more than one row
        /// or column. A cell at row 5, column 2 with rowSpan 2 and colSpan 3 yields B5:D6, merged;
        /// spans of 0 or 1 leave a single unmerged cell.
        /// </summary>
        private static ExcelRange GetCellRange(this ExcelWorksheet sheet, int rowNumber, int col, int rowSpan, int colSpan)
        {
            var lastCol = col;
            var lastRow = rowNumber;

            if (colSpan > 1)
            {
                lastCol = col + colSpan - 1;
            }
            if (rowSpan > 1)
            {
                lastRow = rowNumber + rowSpan - 1;
            }

            var range = sheet.Cells[rowNumber, col, lastRow, lastCol];

            if (rowSpan > 1 || colSpan > 1)
            {
                range.Merge = true;
            }

            return range;
        }

        /// <summary>
        /// First value step in the TableTemplate cell chain. When beCalculated is set, formula
        /// cells are left empty here because SetFormulaToCell writes their formula later in the
        /// same chain; otherwise formula cells get their stored value or text like any other cell.
        /// The range is returned for the next step.
        /// </summary>
        private static ExcelRange AddValueToCell(
            this ExcelRange range,
            TableTemplateCellViewModel rowCell,
            bool beCalculated,
            AmountType amountType)
        {
            if ((rowCell.CellValueType == CellValueType.ConstantFormula || rowCell.CellValueType == CellValueType.GeneralFormula) && beCalculated)
            {
                return range;
            }

            // A missing ExcelValue is filled from the cell's text; a present one may be rescaled
            // to millions.
            if (rowCell.ExcelValue == null)
            {
                range = SetValueToNullCell(range, rowCell, beCalculated);
            }
            else
            {
                range = SetValueToCell(range, rowCell, amountType, beCalculated);
            }

            return range;
        }

        /// <summary>
        /// With calculation on, a non-text cell whose text is empty is written as numeric 0, so
        /// formulas that reference it see a number; in every other case the display text, possibly
        /// empty, is written.
        /// </summary>
        private static ExcelRange SetValueToNullCell(this ExcelRange range, TableTemplateCellViewModel rowCell, bool beCalculated)
        {
            if (string.IsNullOrEmpty(rowCell.Text) && rowCell.ExtraParams.DataType != CellDataTypes.Text && beCalculated)
            {
                range.Value = 0;
            }
            else
            {
                range.Value = rowCell.Text;
            }

            return range;
        }

        /// <summary>
        /// Divides numeric amount values by one million when the report is shown in millions and
        /// calculation is on, so 2500000 becomes 2.5. Values that IsConstant flags, non-numeric
        /// values and every other combination get ExcelValue unchanged.
        /// </summary>
        private static ExcelRange SetValueToCell(this ExcelRange range, TableTemplateCellViewModel rowCell, AmountType amountType, bool beCalculated)
        {
            if (amountType == AmountType.Million && rowCell.ExtraParams.DataType == CellDataTypes.Amount && beCalculated)
            {
                var  value = rowCell.ExcelValue.ToString();
                if (value.IsConstant() == false && value.IsNumber() == true)
                {
                    range.Value = decimal.Parse(rowCell.ExcelValue.ToString()) / 1000000; //divided by 1.000.000
                    return range;
                }
            }
            range.Value = rowCell.ExcelValue;

            return range;
        }

        /// <summary>
        /// Attaches the template's comment to the cell with "-" as author; blank or whitespace-only
        /// comments are skipped, and AutoFit sizes the comment box to its text.
        /// </summary>
        private static ExcelRange AddCommentToCell(this ExcelRange range, string comment)
        {
            if (string.IsNullOrWhiteSpace(comment))
            {
                return range;
            }

            range.AddComment(comment, "-").AutoFit = true;

            return range;
        }

        /// <summary>
        /// Builds an Excel number format from the cell's data type, decimal count and
        /// negative-number flags. Only Full and Amount get the thousands-grouped base "#,##0";
        /// other types start from an empty base, so only the decimal part, if any, appears. It runs
        /// after value, formula and style in the chain, so its format is the one left on the range.
        /// </summary>
        private static ExcelRange SetFormatForCell(
            this ExcelRange range,
            ITableTemplateCellParam cellParams,
            object value)
        {
            var format = "";

            switch (cellParams.DataType)
            {
                case CellDataTypes.Full:
                case CellDataTypes.Amount:
                    format = @"#,##0";
                    break;
            }

            // A null value on a non-text cell gets "0;-0;;@": positive and negative numbers plain,
            // an empty zero section so zeros show blank, and text as typed. Decimals and minus
            // flags are ignored in this case.
            if (value == null && cellParams.DataType != CellDataTypes.Text)
            {
                range.Style.Numberformat.Format = @"0;-0;;@";
                return range;
            }

            var decimals = "";

            // Decimals 2 gives ".00", so an Amount cell's base becomes "#,##0.00"; zero or
            // negative counts add nothing.
            if (cellParams.Decimals > 0)
            {
                decimals += ".";
                decimals += new string('0', cellParams.Decimals);
            }

            // Plus display: the two flags pick one of four format strings. With parentheses only,
            // Amount and 2 decimals this gives "#,##0.00;(#,##0.00)", whose second section shows
            // negatives in brackets without a minus sign.
            if (cellParams.ValueDisplay == ValueDisplay.Plus)
            {

                if (cellParams.MinusParenthese && !cellParams.MinusRedText)
                {
                    range.Style.Numberformat.Format = $@"{format}{decimals};({format}{decimals})";
                }
                else if (cellParams.MinusRedText && !cellParams.MinusParenthese)
                {
                    range.Style.Numberformat.Format = $@"[Red]{format}{decimals};{format}{decimals}";
                }
                else if (cellParams.MinusRedText && cellParams.MinusParenthese)
                {
                    range.Style.Numberformat.Format = $@"[Red]({format}{decimals})";
                }
                else
                {
                    range.Style.Numberformat.Format = $@"-{format}{decimals}";
                }
            }
            else
            {
                // Other displays keep the plain pattern in the first section and put the red and
                // bracket markers only on the negative section; red without brackets, Amount and 0
                // decimals gives "#,##0;[Red]#,##0".
                if (cellParams.MinusParenthese && !cellParams.MinusRedText)
                {
                    range.Style.Numberformat.Format = $@"{format}{decimals}_);({format}{decimals})";
                }
                else if (cellParams.MinusRedText && !cellParams.MinusParenthese)
                {
                    range.Style.Numberformat.Format = $@"{format}{decimals};[Red]{format}{decimals}";
                }
                else if (cellParams.MinusRedText && cellParams.MinusParenthese)
                {
                    range.Style.Numberformat.Format =
                        $@"{format}{decimals}_);[Red]({format}{decimals})";
                }
                else
                {
                    // With neither flag a single section is used, so Excel formats negatives with
                    // its own leading minus.
                    range.Style.Numberformat.Format = $@"{format}{decimals}";
                }

                //"0.00_);(0.00)"	123456.789 displays as 123456.79 and -123456.789 displays as (123456.79)
                //"0.00_);[Red](0.00)"	For negative numbers shows the number in red and in parentheses.
            }

            return range;
        }

        /// <summary>
        /// Fills a range with a pattern and colour. A None fill style leaves the existing fill
        /// untouched, and the colour is only applied together with a real pattern.
        /// </summary>
        private static void SetBackgroundForCell(this ExcelRange range, ExcelFillStyle fillStyle, Color backgroundColor)
        {
            if (fillStyle == ExcelFillStyle.None) return;

            range.Style.Fill.PatternType = fillStyle;
            range.Style.Fill.BackgroundColor.SetColor(backgroundColor);
        }
        
        /// <summary>
        /// Writes report rows from startRow down: one sheet row per ReportRow, plus one merged
        /// full-width row per horizontal cell when the profile has a horizontal column. Only the
        /// sheet is returned, not the next free row, so a caller placing a total row after this has
        /// to count the horizontal rows itself.
        /// </summary>
        internal static ExcelWorksheet AddDataRows(this ExcelWorksheet sheet, List<ReportRow> rows, IBaseExcelProfile profile, int startRow = 2)
        {
            var style = profile.CellStyle;

            var displayedColumns = profile.GetDisplayedColumns();

            var horizontalColumn = profile.GetHorizontalColumn();

            var columnsCount = displayedColumns.Count;

            var row = startRow;

            foreach (var datum in rows)
            {
                var col = 1; //start col

                // Cells are placed left to right in the order they appear in datum.Cells, not by
                // their Order. A cell whose Order matches no displayed column is skipped without
                // advancing col, so the next shown cell moves into its place: orders 1, 2 and 3
                // with 2 hidden land in columns A and B.
                foreach (var cell in datum.Cells)
                {
                    var column = displayedColumns.FirstOrDefault(a => a.Order == cell.Order);
                    if(column == null) continue;

                    sheet.Cells[row, col].Value = cell.Value;
                    sheet.Cells[row, col].SetBorderForCell(style.RegularCellBorderStyle, style.RegularCellBorderColor);
                    // The Locked flag only takes effect on a protected sheet, which
                    // SetSheetDefaults sets up when the profile asks for it.
                    sheet.Cells[row, col].Style.Locked = column.Locked;
                    // When the column asks for comments, the cell's own value, as text, is
                    // repeated in a locked comment.
                    if (column.AddComment) sheet.Cells[row, col].AddComment(cell.Value.ToString(), "-").Locked = true;

                    col++; //next col
                }

                row++;

                // Horizontal cells sit below their data row, each as a merged row across all
                // displayed columns. row already points past the data row, so with startRow 2 and
                // two horizontal cells they fill rows 3 and 4, and the next data row is 5.
                if (horizontalColumn != null)
                {
                    foreach (var cell in datum.HorizontalCells)
                    {
                        sheet.Cells[row, 1, row, columnsCount].Merge = true;
                        sheet.Cells[row, 1, row, columnsCount].Value = cell.Value;
                        sheet.Cells[row, 1, row, columnsCount].SetBackgroundForCell(style.HorizontalCellFillStyle, style.HorizontalCellBackgroundColor);
                        sheet.Cells[row, 1, row, columnsCount].SetBorderForCell(style.HorizontalCellBorderStyle, style.HorizontalCellBorderColor);
                        row++; //next horizontal row
                    }
                }
            }

            return sheet;
        }

        /// <summary>
        /// Writes a total row: values for columns flagged HasTotalSum go to the sheet column equal
        /// to their Order, then a fixed caption goes in column 1, optionally merged over
        /// FirstColSpan extra columns. Nothing is written when the style hides the row. Because the
        /// caption is written after the values, a total that falls in column 1 or inside the merged
        /// span is replaced by the caption.
        /// </summary>
        internal static ExcelWorksheet AddTotalSumRow(this ExcelWorksheet sheet, ReportRow totalSumRow, BaseExcelProfile profile, int rowNumber)
        {
            var style = profile.TotalSumStyle;
            if (!style.ShowRow) return sheet;

            var columns = profile.GetDisplayedColumns().Where(a => a.HasTotalSum).ToList();
            var columnsCount = columns.Count;

            using (var row = sheet.Cells[rowNumber, 1, rowNumber, columnsCount])
            {
                foreach (var column in columns)
                {
                    // Totals are looked up by Order in totalSumRow; a missing total cell leaves
                    // the sheet cell empty through the null-conditional.
                    row[rowNumber, column.Order].Value = totalSumRow.Cells.FirstOrDefault(a => a.Order == column.Order)?.Value;
                    row[rowNumber, column.Order].SetBorderForCell(style.BorderStyle, style.BorderColor);
                }

                // With FirstColSpan 2 the caption spans columns 1 to 3 (A to C) as one merged
                // cell.
                if (style.FirstColSpan > 0)
                {
                    row[rowNumber, 1, rowNumber, 1 + style.FirstColSpan].Merge = true;
                    row[rowNumber, 1, rowNumber, 1 + style.FirstColSpan].Value = "جمع کل";
                    row[rowNumber, 1, rowNumber, 1 + style.FirstColSpan].SetBorderForCell(style.BorderStyle, style.BorderColor);
                }
                else
                {
                    row[rowNumber, 1].Value = "جمع کل";
                    row[rowNumber, 1].SetBorderForCell(style.BorderStyle, style.BorderColor);
                }
            }

            // For any FirstColSpan of zero or more this is columnsCount + 1; with 4 totalled
            // columns the fill covers columns 1 to 5.
            var footerColumns = columnsCount + (style.FirstColSpan > 0 ? 1 : 1 + style.FirstColSpan);

            // Height, bold and alignment are set on the whole sheet row, while the background fill
            // covers only columns 1 to footerColumns.
            sheet.Row(rowNumber).Height = style.Height ?? profile.DefaultProperties.DefaultRowHeight;
            sheet.Row(rowNumber).Style.Font.Bold = style.FontBold;
            sheet.Row(rowNumber).Style.HorizontalAlignment = style.Alignment;
            sheet.Cells[rowNumber, 1, rowNumber, footerColumns].SetBackgroundForCell(style.FillStyle, style.BackgroundColor);

            return sheet;
        }

        /// <summary>
        /// Auto-fits every used column. Dimension is null on a sheet with no cells, so this expects
        /// at least one written cell.
        /// </summary>
        internal static ExcelWorksheet AutoFitColumns(this ExcelWorksheet sheet, bool shouldAutoFit = true)
        {
            if (!shouldAutoFit) return sheet;

            sheet.Cells[sheet.Dimension.Address].AutoFitColumns();

            return sheet;
        }

        /// <summary>
        /// Fills rows 1 to 3 with bold merged bands across colsCount columns: company name and
        /// period name centred, then a caption with today's date from ToPersianDate aligned right.
        /// A single medium black outline is drawn around the three-row block, not between its rows,
        /// and callers start their own content at row 4 or later.
        /// </summary>
        internal static ExcelWorksheet AddAdjustmentItemSpecialHeader(this ExcelWorksheet sheet, int colsCount, string companyName, string periodName)
        {
            //Headers
            sheet.Cells[1, 1, 1, colsCount].Merge = true;
            sheet.Cells[1, 1, 1, colsCount].Value = companyName;
            sheet.Cells[1, 1, 1, colsCount].Style.Font.Bold = true;
            sheet.Cells[1, 1, 1, colsCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            sheet.Cells[2, 1, 2, colsCount].Merge = true;
            sheet.Cells[2, 1, 2, colsCount].Value = periodName;
            sheet.Cells[2, 1, 2, colsCount].Style.Font.Bold = true;
            sheet.Cells[2, 1, 2, colsCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            sheet.Cells[3, 1, 3, colsCount].Merge = true;
            sheet.Cells[3, 1, 3, colsCount].Value = $"تاریخ گزارش : {DateTime.Now.ToPersianDate()}";
            sheet.Cells[3, 1, 3, colsCount].Style.Font.Bold = true;
            sheet.Cells[3, 1, 3, colsCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

            sheet.Cells[1, 1, 3, colsCount].SetBorderForCell(ExcelBorderStyle.Medium, Color.Black);

            return sheet;
        }

        /// <summary>
        /// Builds a one-sheet trial-balance workbook with a fixed eight-column layout: a title row
        /// of four two-column groups, a header row of eight captions, one row per model.List node
        /// from row 3, and a bold filled total row. Returns the saved package bytes.
        /// </summary>
        public static byte[] GenerateWorksheetExcel(WorksheetPageModel model, string sheetName)
        {
            // Same last-hyphen cut as CreateSheet.
            if (sheetName.Contains("-"))
                sheetName = sheetName.Remove(sheetName.LastIndexOf('-'));

            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add(sheetName);

                package.Workbook.WorksheetStyleClasses();

                // The named styles are registered on the workbook just above, before rows 1 and 2
                // refer to them through StyleName below; each call uses a new package, so they are
                // created once per workbook.
                sheet.View.RightToLeft = true;
                sheet.DefaultRowHeight = 12;

                //Title Row
                sheet.Row(1).Height = 20;
                sheet.Row(1).StyleName = FirstHeaderStyle;

                //Header Row
                sheet.Row(2).Height = 18;
                sheet.Row(2).StyleName = SecondHeaderStyle;

                // Row 1 pairs columns A:B, C:D, E:F and G:H, each merged under one caption that
                // sits above the two captions of row 2.
                using (var row1 = sheet.Cells[1, 1, 1, 8])
                {
                    row1[1, 1, 1, 2].Merge = true;
                    row1[1, 1, 1, 2].Value = "شرح";

                    row1[1, 3, 1, 4].Merge = true;
                    row1[1, 3, 1, 4].Value = "تراز آزمایشی";

                    row1[1, 5, 1, 6].Merge = true;
                    row1[1, 5, 1, 6].Value = "تعدیلات و طبقه بندی";

                    row1[1, 7, 1, 8].Merge = true;
                    row1[1, 7, 1, 8].Value = "مانده نهایی";
                }

                using (var row2 = sheet.Cells[2, 1, 2, 8])
                {
                    row2[2, 1].Value = "کد درخت حساب";
                    row2[2, 2].Value = "عنوان حساب";
                    row2[2, 3].Value = "مانده بدهکار";
                    row2[2, 4].Value = "مانده بستانکار";
                    row2[2, 5].Value = "گردش بدهکار";
                    row2[2, 6].Value = "گردش بستانکار";
                    row2[2, 7].Value = "مانده بدهکار";
                    row2[2, 8].Value = "مانده بستانکار";
                }


                var rowNumber = 3;
                foreach (var node in model.List)
                {
                    sheet.Cells[rowNumber, 1].Value = node.Code;
                    sheet.Cells[rowNumber, 2].Value = node.Name;
                    // The account path is kept as a comment on the name cell rather than in a
                    // column of its own.
                    sheet.Cells[rowNumber, 2].AddComment(node.Path, "-");
                    // Amount cells hold whatever DecimalToShowFormat returns for 2 decimals, not
                    // the raw decimal.
                    sheet.Cells[rowNumber, 3].Value = node.TotalDebtor.DecimalToShowFormat(2,true);
                    sheet.Cells[rowNumber, 4].Value = node.TotalCreditor.DecimalToShowFormat(2, true);
                    sheet.Cells[rowNumber, 5].Value = node.DebtorFlow.DecimalToShowFormat(2, true);
                    sheet.Cells[rowNumber, 6].Value = node.CreditorFlow.DecimalToShowFormat(2, true);
                    sheet.Cells[rowNumber, 7].Value = node.DebtorBalance.DecimalToShowFormat(2, true);
                    sheet.Cells[rowNumber, 8].Value = node.CreditorBalance.DecimalToShowFormat(2, true);
                    rowNumber++;
                }

                // rowNumber is advanced once more before the total, which leaves one empty row:
                // with 10 nodes the data fills rows 3 to 12, row 13 stays empty and the totals go
                // on row 14.
                var total = rowNumber = rowNumber + 1;
                using (var rowTotal = sheet.Cells[total, 1, total, 8])
                {
                    rowTotal[total, 1, total, 2].Merge = true;
                    rowTotal[total, 1, total, 2].Value = "جمع کل";
                    rowTotal[total, 3].Value = model.TotalDebtor.DecimalToShowFormat(2, true);
                    rowTotal[total, 4].Value = model.TotalCreditor.DecimalToShowFormat(2, true);
                    rowTotal[total, 5].Value = model.TotalDebtorFlow.DecimalToShowFormat(2, true);
                    rowTotal[total, 6].Value = model.TotalCreditorFlow.DecimalToShowFormat(2, true);
                    rowTotal[total, 7].Value = model.TotalDebtorBalance.DecimalToShowFormat(2, true);
                    rowTotal[total, 8].Value = model.TotalCreditorBalance.DecimalToShowFormat(2, true);
                }

                // Centres every amount column, C to H, from the first data row through the total
                // row.
                using (var rowRange = sheet.Cells[3, 3, total, 8])
                {
                    rowRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                }

                //Set Footer Row
                sheet.Row(total).Height = 16;
                sheet.Row(total).Style.Font.Bold = true;
                sheet.Row(total).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                sheet.Row(total).Style.Fill.PatternType = ExcelFillStyle.Solid;
                sheet.Row(total).Style.Fill.BackgroundColor.SetColor(Color.AliceBlue);

                // Widths are fitted after all values are in place, so each column fits its longest
                // caption or amount.
                sheet.Cells[sheet.Dimension.Address].AutoFitColumns();

                return package.GetAsByteArray();
            }
        }
        
        /// <summary>
        /// Builds a consolidated worksheet: one four-column block per company, one for the group,
        /// and a six-column integrated block at the right. Rows follow
        /// IntegratedBalanceReport.List; each company and the group are matched to those rows by
        /// node Id, and nodes they lack show 0.
        /// </summary>
        public static byte[] GenerateComplexWorksheetExcel(CategorizedWorksheetModel model, string sheetName)
        {
            if (sheetName.Contains("-"))
                sheetName = sheetName.Remove(sheetName.LastIndexOf('-'));

            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add(sheetName);

                package.Workbook.WorksheetStyleClasses();

                sheet.View.RightToLeft = true;
                sheet.DefaultRowHeight = 12;

                var companiesCount = model.CompaniesBalanceReports.Count;
                // Two label columns, four columns for each company plus one block for the group,
                // and six integrated columns. With 2 companies this is 2 + 3*4 + 6 = 20: the
                // companies use C:F and G:J, the group K:N and the integrated block O:T.
                var colsCount = ((companiesCount + 1) * 4) + 8;

                // Three header rows come before the data, so rowsCount is also the sheet row of
                // the last node: 10 nodes give data rows 4 to 13 and the total on row 14.
                var rowsCount = model.IntegratedBalanceReport.List.Count + 3;

                CreateComplexWorksheetHeaders(sheet, rowsCount, colsCount);


                // The integrated block uses the last six columns, counted back from colsCount;
                // index walks IntegratedBalanceReport.List in step with sheet rows 4 to rowsCount.
                using (var cRows = sheet.Cells[1, 1, rowsCount + 1, colsCount])
                {
                    var index = 0;
                    for (int i = 4; i <= rowsCount; i++)
                    {
                        sheet.Cells[i, 1].Value = model.IntegratedBalanceReport.List[index].Code;
                        sheet.Cells[i, 2].Value = model.IntegratedBalanceReport.List[index].Name;
                        sheet.Cells[i, 2].AddComment(model.IntegratedBalanceReport.List[index].Path, "-");
                        sheet.Cells[i, colsCount - 5].Value = model.IntegratedBalanceReport.List[index].TotalDebtor.DecimalToShowFormat(2,true);
                        sheet.Cells[i, colsCount - 4].Value = model.IntegratedBalanceReport.List[index].TotalCreditor.DecimalToShowFormat(2,true);
                        sheet.Cells[i, colsCount - 3].Value = model.IntegratedBalanceReport.List[index].DebtorFlow.DecimalToShowFormat(2,true);
                        sheet.Cells[i, colsCount - 2].Value = model.IntegratedBalanceReport.List[index].CreditorFlow.DecimalToShowFormat(2,true);
                        sheet.Cells[i, colsCount - 1].Value = model.IntegratedBalanceReport.List[index].DebtorBalance.DecimalToShowFormat(2,true);
                        sheet.Cells[i, colsCount].Value = model.IntegratedBalanceReport.List[index].CreditorBalance.DecimalToShowFormat(2,true);
                        index++;
                    }

                    //Total Row
                    cRows[rowsCount + 1, colsCount - 5].Value = model.IntegratedBalanceReport.TotalDebtor.DecimalToShowFormat(2,true);
                    cRows[rowsCount + 1, colsCount - 4].Value = model.IntegratedBalanceReport.TotalCreditor.DecimalToShowFormat(2,true);
                    cRows[rowsCount + 1, colsCount - 3].Value = model.IntegratedBalanceReport.TotalDebtorFlow.DecimalToShowFormat(2,true);
                    cRows[rowsCount + 1, colsCount - 2].Value = model.IntegratedBalanceReport.TotalCreditorFlow.DecimalToShowFormat(2,true);
                    cRows[rowsCount + 1, colsCount - 1].Value = model.IntegratedBalanceReport.TotalDebtorBalance.DecimalToShowFormat(2,true);
                    cRows[rowsCount + 1, colsCount].Value = model.IntegratedBalanceReport.TotalCreditorBalance.DecimalToShowFormat(2,true);
                    
                }

                // First pass over the companies: a merged company-name caption over its four
                // columns in row 1 and the company totals on the total row. index follows
                // CompaniesBalanceReports in order, so block k (counting from 0) starts at column
                // 3 + 4k.
                using (var cRows = sheet.Cells[1, 3, rowsCount + 1, (companiesCount * 4) + 2])
                {
                    var index = 0;
                    for (int i = 3; i <= (companiesCount * 4) + 2; i += 4)
                    {
                        cRows[1, i, 1, i + 3].Merge = true;
                        cRows[1, i, 1, i + 3].Value = model.CompaniesBalanceReports[index].CompanyName;
                        cRows[rowsCount + 1, i].Value = model.CompaniesBalanceReports[index].TotalDebtor.DecimalToShowFormat(2,true);
                        cRows[rowsCount + 1, i + 1].Value = model.CompaniesBalanceReports[index].TotalCreditor.DecimalToShowFormat(2,true);
                        cRows[rowsCount + 1, i + 2].Value = model.CompaniesBalanceReports[index].TotalDebtorFlow.DecimalToShowFormat(2,true);
                        cRows[rowsCount + 1, i + 3].Value = model.CompaniesBalanceReports[index].TotalCreditorFlow.DecimalToShowFormat(2,true);
                        index++;
                    }


                    // Second pass over the companies: for every integrated row, the company node
                    // with the same Id is looked up, and a missing node writes 0 in all four
                    // columns so rows stay aligned with the integrated list. The lookup is a
                    // linear search per row and company.
                    index = 0;
                    for (int i = 3; i <= (companiesCount * 4) + 2; i += 4)
                    {
                        for (int j = 4; j <= rowsCount; j++)
                        {
                            var nodeId = model.IntegratedBalanceReport.List[j - 4].Id;

                            var data = model.CompaniesBalanceReports[index].List.FirstOrDefault(a => a.Id == nodeId);
                            cRows[j, i].Value = (data?.Debtor ?? 0).DecimalToShowFormat(2,true);
                            cRows[j, i + 1].Value = (data?.Creditor ?? 0).DecimalToShowFormat(2,true);
                            cRows[j, i + 2].Value = (data?.DebtorFlow ?? 0).DecimalToShowFormat(2,true);
                            cRows[j, i + 3].Value = (data?.CreditorFlow ?? 0).DecimalToShowFormat(2,true);
                        }

                        index++;
                    }
                }

                // The group block follows the last company block; the loop below runs exactly
                // once, since its bound is groupBalanceIndex + 4 with a step of 4.
                var groupBalanceIndex = companiesCount * 4 + 3;
                using (var cRows = sheet.Cells[1, groupBalanceIndex, rowsCount + 1, groupBalanceIndex + 3])
                {
                    for (int i = groupBalanceIndex; i < groupBalanceIndex + 4; i += 4)
                    {
                        cRows[1, i, 1, i + 3].Merge = true;
                        cRows[1, i, 1, i + 3].Value = model.GroupBalanceReport.CompanyName;
                        cRows[rowsCount + 1, i].Value = model.GroupBalanceReport.TotalDebtor.DecimalToShowFormat(2, true);
                        cRows[rowsCount + 1, i + 1].Value = model.GroupBalanceReport.TotalCreditor.DecimalToShowFormat(2, true);
                        cRows[rowsCount + 1, i + 2].Value = model.GroupBalanceReport.TotalDebtorFlow.DecimalToShowFormat(2, true);
                        cRows[rowsCount + 1, i + 3].Value = model.GroupBalanceReport.TotalCreditorFlow.DecimalToShowFormat(2, true);
                        
                    }

                    for (int j = 4; j <= rowsCount; j++)
                    {
                        var nodeId = model.IntegratedBalanceReport.List[j - 4].Id;

                        var data = model.GroupBalanceReport.List.FirstOrDefault(a => a.Id == nodeId);
                        cRows[j, groupBalanceIndex].Value = (data?.Debtor ?? 0).DecimalToShowFormat(2, true);
                        cRows[j, groupBalanceIndex + 1].Value = (data?.Creditor ?? 0).DecimalToShowFormat(2, true);
                        cRows[j, groupBalanceIndex + 2].Value = (data?.DebtorFlow ?? 0).DecimalToShowFormat(2, true);
                        cRows[j, groupBalanceIndex + 3].Value = (data?.CreditorFlow ?? 0).DecimalToShowFormat(2, true);
                    }
                }

                // Colouring runs after all values and header merges and paints whole blocks,
                // header and total rows included.
                ColorComplexWorksheet(sheet, rowsCount, colsCount);

                // Centres the values of the data rows only; the header and total rows were already
                // centred in CreateComplexWorksheetHeaders.
                sheet.Cells[4, 3, rowsCount, colsCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                sheet.Cells[sheet.Dimension.Address].AutoFitColumns();

                return package.GetAsByteArray();
            }
        }

        /// <summary>
        /// Writes the three header rows and the total caption of the consolidated sheet, then
        /// bolds, centres and outlines rows 1, 2 and 3 and the total row. rowsCount is the last
        /// data row and columnsCount is the full width, both from GenerateComplexWorksheetExcel.
        /// </summary>
        private static void CreateComplexWorksheetHeaders(ExcelWorksheet sheet, int rowsCount, int columnsCount)
        {
            //Title Row
            sheet.Row(1).Height = 20;

            //Header Rows
            sheet.Row(2).Height = 18;
            sheet.Row(3).Height = 18;
            sheet.Row(rowsCount + 1).Height = 18;
            // FreezePanes(4, 1) keeps rows 1 to 3 in view while scrolling; no column is frozen.
            sheet.View.FreezePanes(4, 1);

            using (var cells = sheet.Cells[1, 1, rowsCount + 1, columnsCount])
            {
                cells[1, 1, 1, 2].Merge = true;
                cells[1, 1, 1, 2].Value = "شرح";

                // The integrated caption spans the last six columns; its second row is split into
                // three two-column groups below.
                cells[1, columnsCount - 5, 1, columnsCount].Merge = true;
                cells[1, columnsCount - 5, 1, columnsCount].Value = "تلفیق";

                cells[2, columnsCount - 5, 2, columnsCount - 4].Merge = true;
                cells[2, columnsCount - 5, 2, columnsCount - 4].Value = "تراز آزمایشی";

                cells[2, columnsCount - 3, 2, columnsCount - 2].Merge = true;
                cells[2, columnsCount - 3, 2, columnsCount - 2].Value = "تعدیلات و طبقه بندی";

                cells[2, columnsCount - 1, 2, columnsCount].Merge = true;
                cells[2, columnsCount - 1, 2, columnsCount].Value = "مانده نهایی";

                cells[3, 1].Value = "کد درخت حساب";
                cells[3, 2].Value = "عنوان حساب";
                cells[3, columnsCount - 5].Value = "مانده بدهکار";
                cells[3, columnsCount - 4].Value = "مانده بستانکار";
                cells[3, columnsCount - 3].Value = "گردش بدهکار";
                cells[3, columnsCount - 2].Value = "گردش بستانکار";
                cells[3, columnsCount - 1].Value = "مانده بدهکار";
                cells[3, columnsCount].Value = "مانده بستانکار";

                cells[rowsCount + 1, 1, rowsCount + 1, 2].Merge = true;
                cells[rowsCount + 1, 1, rowsCount + 1, 2].Value = "جمع کل";

                sheet.Cells[1, 1, 1, columnsCount].Style.Font.Bold = true;
                sheet.Cells[1, 1, 1, columnsCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                // Each of the four bands gets one outline of its own rather than borders on every
                // cell.
                sheet.Cells[1, 1, 1, columnsCount].Style.Border.BorderAround(ExcelBorderStyle.Medium, Color.Black);

                sheet.Cells[2, 1, 2, columnsCount].Style.Font.Bold = true;
                sheet.Cells[2, 1, 2, columnsCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                sheet.Cells[2, 1, 2, columnsCount].Style.Border.BorderAround(ExcelBorderStyle.Medium, Color.Black);

                sheet.Cells[3, 1, 3, columnsCount].Style.Font.Bold = true;
                sheet.Cells[3, 1, 3, columnsCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                sheet.Cells[3, 1, 3, columnsCount].Style.Border.BorderAround(ExcelBorderStyle.Medium, Color.Black);

                sheet.Cells[rowsCount + 1, 1, rowsCount + 1, columnsCount].Style.Font.Bold = true;
                sheet.Cells[rowsCount + 1, 1, rowsCount + 1, columnsCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                sheet.Cells[rowsCount + 1, 1, rowsCount + 1, columnsCount].Style.Border.BorderAround(ExcelBorderStyle.Medium, Color.Black);


                // Repeats the two second-row captions and four third-row captions for every
                // four-column block from column 3. The last pass can reach the integrated block,
                // where it writes the same captions that block already holds.
                for (int i = 3; i <= columnsCount - 2; i += 4)
                {
                    cells[2, i, 2, i + 1].Merge = true;
                    cells[2, i, 2, i + 1].Value = "تراز آزمایشی";

                    cells[2, i + 2, 2, i + 3].Merge = true;
                    cells[2, i + 2, 2, i + 3].Value = "تعدیلات و طبقه بندی";

                    cells[3, i].Value = "مانده بدهکار";
                    cells[3, i + 1].Value = "مانده بستانکار";
                    cells[3, i + 2].Value = "گردش بدهکار";
                    cells[3, i + 3].Value = "گردش بستانکار";
                }
            }
        }

        /// <summary>
        /// Paints the integrated block grey and each company and group block with the next colour
        /// from PreferredColors, in list order. themeColorsRepeat equals the number of four-column
        /// blocks for widths built by GenerateComplexWorksheetExcel, and the list is repeated until
        /// it has at least that many entries, so index stays inside it.
        /// </summary>
        private static void ColorComplexWorksheet(ExcelWorksheet sheet, int rowsCount, int columnsCount)
        {
            var themeColorsRepeat = (columnsCount - 8) / 4;
            var colors = new List<string>();
            colors.AddRange(PreferredColors);
            while (themeColorsRepeat > colors.Count)
            {
                colors.AddRange(PreferredColors);
            }

            using (var total = sheet.Cells[1, 1, rowsCount + 1, columnsCount])
            {

                total[1, columnsCount - 5, rowsCount + 1, columnsCount].Style.Fill.PatternType =
                    ExcelFillStyle.Solid;

                total[1, columnsCount - 5, rowsCount + 1, columnsCount].Style.Fill.BackgroundColor.SetColor(
                    Color.Gainsboro);

                var index = 0;
                // Blocks start at column 3 and stop before the integrated block at columnsCount -
                // 5; with 20 columns the starts are 3, 7 and 11, using three colours.
                for (int i = 3; i < columnsCount - 5; i += 4)
                {
                    total[1, i, rowsCount + 1, i + 3].Style.Fill.PatternType =
                        ExcelFillStyle.Solid;

                    total[1, i, rowsCount + 1, i + 3].Style.Fill.BackgroundColor.SetColor(
                        GetColor(colors[index]));

                    index++;
                }
            }
        }

        /// <summary>
        /// Writes one edited table template to a sheet: column widths from pixel sizes, cell values
        /// with merges, column-total formulas rebuilt from short forms, cell styles and charts.
        /// Cells are processed column by column; OrderBy is stable, so within a column their order
        /// in ReportRows is kept. This lets firstNumeralRow track where the current column's
        /// numbers start.
        /// </summary>
        public static byte[] TableTemplateEdited(TableTemplateDataViewModel model)
        {
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add(model.Name);

                sheet.View.RightToLeft = true;
                sheet.Cells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                sheet.Cells.Style.VerticalAlignment = ExcelVerticalAlignment.Top;

                for (var i = 0; i < model.ColsWidth.Count; i++)
                {
                    // Widths come from entries with Id 1 to ColsWidth.Count, with "px" removed and
                    // scaled by 0.145, so "200px" gives a width of 29. An Id missing from the list
                    // makes FirstOrDefault return null, and reading Size then throws.
                    string size = model.ColsWidth.FirstOrDefault(a => a.Id == i + 1).Size.Replace("px", "");
                    sheet.Column(i + 1).Width = Convert.ToDouble(size) * 0.145;
                }

                var cells = model.ReportRows.SelectMany(a => a.RowCells).OrderBy(a => a.Col).ToList();

                // Starting values for the column tracking: the first cell's row and address, or 0
                // and an empty address when there are no cells.
                var firstNumeralRow = cells.Count > 0 ? cells[0].Row : 0;
                var lastAddress = cells.Count > 0 ? cells[0].Address : "";

                foreach (var rowCell in cells)
                {
                    var lastRow = rowCell.Row;
                    var lastCol = rowCell.Col;
                    object value = rowCell.ExcelValue;
                    if (rowCell.ColSpan > 1)
                    {
                        lastCol = rowCell.Col + rowCell.ColSpan - 1;
                    }
                    if (rowCell.RowSpan > 1)
                    {
                        lastRow = rowCell.Row + rowCell.RowSpan - 1;
                    }

                    if (rowCell.RowSpan > 1 || rowCell.ColSpan > 1)
                    {
                        sheet.Cells[rowCell.Row, rowCell.Col, lastRow, lastCol].Merge = true;
                    }

                    // A null ExcelValue falls back to the cell's text; the value goes to the
                    // whole, possibly merged, range.
                    sheet.Cells[rowCell.Row, rowCell.Col, lastRow, lastCol].Value = value == null ? rowCell.Text : value;

                    // A cell in a different column from the last recorded address that holds a
                    // numeric-looking value becomes the new start row, and later formula cells in
                    // that column total from it. Numbers starting on row 3 of column C, followed
                    // by "=Sum(C)" on row 10, give "=SUM(C3:C9)".
                    if (!IsCellAddressSame(lastAddress, rowCell.Address) && rowCell.ExcelValue != null && CheckValidCellValue(value))
                    {
                        firstNumeralRow = rowCell.Row;
                        lastAddress = rowCell.Address;
                    }

                    // Formula text from Value takes over from the literal just written; the range
                    // ends on the row above the formula cell.
                    if (HasFormula(rowCell.Value))
                    {
                        sheet.Cells[rowCell.Row, rowCell.Col, lastRow, lastCol].Formula =
                            CorrectFormula(rowCell.Value, rowCell.Text, firstNumeralRow, rowCell.Row - 1);
                    }

                    if (rowCell.Style != null)
                    {
                        CellStyle(sheet.Cells[rowCell.Row, rowCell.Col, lastRow, lastCol], rowCell.Style);
                    }
                }



                model.ReportRows = model.ReportRows.OrderBy(a => a.RowNumber).ToList();
                if (model.ChartList.Any())
                {
                    foreach (var chart in model.ChartList)
                    {
                        DrawChart(sheet, chart);
                    }
                }

                return package.GetAsByteArray();
            }
        }

        /// <summary>
        /// True when the value's text matches the shared number pattern; the caller only passes
        /// values whose ExcelValue is not null.
        /// </summary>
        private static bool CheckValidCellValue(object value)
        {
            return RegexHandler.IsMatch(value.ToString(), GeneralPatterns.NumberPattern, false);
        }

        /// <summary>
        /// Builds one sheet per template, in list order, passing every cell through the chain of
        /// value, comment, formula, link, style, number format and calculate. beCalculated turns on
        /// formula rebuilding and zero-filling, hyperLinke turns on cross-sheet links, applyHidden
        /// hides the listed rows and columns, and AmountType.Million rescales amounts. SetLink also
        /// uses ExcelSheetName to target other sheets.
        /// </summary>
        public static byte[] TableTemplate(List<TableTemplateDataViewModel> models, bool beCalculated, bool hyperLinke, bool applyHidden, AmountType amountType)
        {
            using (var package = new ExcelPackage())
            {
                foreach (var model in models)
                {
                    var sheet = package.Workbook.Worksheets.Add(model.ExcelSheetName);

                    sheet.View.RightToLeft = true;
                    sheet.Cells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    sheet.Cells.Style.VerticalAlignment = ExcelVerticalAlignment.Top;

                    for (var i = 0; i < model.ColsWidth.Count; i++)
                    {
                        string size = model.ColsWidth.FirstOrDefault(a => a.Id == i + 1).Size.Replace("px", "");
                        sheet.Column(i + 1).Width = Convert.ToDouble(size) * 0.145;
                    }

                    // Rows are sorted by RowNumber, and below each row's cells are sorted by Col,
                    // so FindFirstNumeralCellOfColumns sees cells top to bottom and left to right.
                    // cells is the flat list that formula rewriting searches by address, so its
                    // order does not matter.
                    model.ReportRows = model.ReportRows.OrderBy(a => a.RowNumber).ToList();
                    var cells = model.ReportRows.SelectMany(a => a.RowCells).ToList();

                    // Holds, per column letter, the address of the first non-text cell met so far;
                    // it is shared by all rows of this sheet and starts empty for each template.
                    var firstColsList = new List<string>();
                    foreach (var row in model.ReportRows)
                    {
                        row.RowCells = row.RowCells.OrderBy(a => a.Col).ToList();
                        foreach (var rowCell in row.RowCells)
                        {
                            // The current cell is registered before its own formula is rebuilt, so
                            // a non-text formula cell at the top of its column becomes that
                            // column's start address.
                            firstColsList = FindFirstNumeralCellOfColumns(rowCell, firstColsList);

                            // Each step returns the same range, so the order matters.
                            // SetFormatForCell comes after CellStyle and reads ExcelValue again,
                            // and Calculate evaluates the cell once everything else is set. Cells
                            // in later rows or on later sheets do not exist yet when an earlier
                            // cell is calculated.
                            sheet
                                .GetCellRange(row.RowNumber, rowCell.Col, rowCell.RowSpan, rowCell.ColSpan)
                                .AddValueToCell(rowCell, beCalculated,amountType)
                                .AddCommentToCell(rowCell.ExcelComment)
                                .SetFormulaToCell(rowCell, firstColsList, cells, beCalculated, amountType)
                                .SetLink(rowCell, model.ExcelLinks, models, hyperLinke)
                                .CellStyle(rowCell.Style)
                                .SetFormatForCell(rowCell.ExtraParams, rowCell.ExcelValue)
                                .Calculate();
                        }
                    }

                    sheet.HideColumns(model, applyHidden);
                    sheet.HideRows(model, applyHidden);

                    if (model.ChartList.Any())
                    {
                        foreach (var chart in model.ChartList)
                        {
                            DrawChart(sheet, chart);
                        }
                    }
                }

                package.Save();
                package.Workbook.Calculate();
                // The whole workbook has just been calculated again, so formula cells that
                // referenced cells written later, or on later sheets, carry values in the returned
                // bytes.
                return package.GetAsByteArray();
            }
        }

        /// <summary>
        /// Turns a template cell into an internal hyperlink when hyperlinks are on and one of the
        /// links names the cell's address as its destination; only the first matching link is used.
        /// The target is the source template's sheet and cell: sheet "Balance" and cell "C5" give
        /// the relative link "#Balance!C5". No link, an unknown source template or a blank sheet
        /// name leave the range unchanged.
        /// </summary>
        private static ExcelRange SetLink(
            this ExcelRange range,
            TableTemplateCellViewModel rowCell,
            List<TableTemplateExcelLinkModel> excelLinks,
            List<TableTemplateDataViewModel> sourceTemplates,
            bool hyperLinke
            )
        {
            if (excelLinks == null || !excelLinks.Any()  || !hyperLinke)
            {
                return range;
            }

            var link = excelLinks.Find(a => a.DestinationCellAddress == rowCell.Address);

            if (link == null)
            {
                return range;
            }

           var sheetName = sourceTemplates.FirstOrDefault(a => a.Id == link.SourceTableTemplateId)?.ExcelSheetName;
            if(string.IsNullOrWhiteSpace(sheetName))
            {
                return range;
            }

            range.Hyperlink = new Uri($"#{sheetName}!{link.SourceCellAddress}", UriKind.Relative);

            return range;

        }

        /// <summary>
        /// When applyHidden is set, hides each sheet column whose number is in HiddenCols;
        /// otherwise the list is ignored.
        /// </summary>
        private static ExcelWorksheet HideColumns(
            this ExcelWorksheet sheet,
            TableTemplateDataViewModel model,
            bool applyHidden)
        {
            if (applyHidden)
            {
                foreach (int colNumber in model.HiddenCols)
                {
                    sheet.Column(colNumber).Hidden = true;
                }
            }
            return sheet;

        }

        /// <summary>
        /// Row counterpart of HideColumns: each number in HiddenRows is a sheet row number.
        /// </summary>
        private static ExcelWorksheet HideRows(
            this ExcelWorksheet sheet,
            TableTemplateDataViewModel model,
            bool applyHidden)
        {
            if (applyHidden)
            {
                foreach (int rowNumber in model.HiddenRows)
                {
                    sheet.Row(rowNumber).Hidden = true;
                }
            }
            return sheet;

        }

        /// <summary>
        /// Records the address of the first non-text cell for each column letter; text cells and
        /// columns already present are skipped. The same list is updated in place and returned.
        /// </summary>
        private static List<string> FindFirstNumeralCellOfColumns(TableTemplateCellViewModel rowCell, List<string> firstColsList)
        {
            if(rowCell.ExtraParams.DataType == CellDataTypes.Text)
            {
                return firstColsList;
            }

            var letter = GetLetterOfCellAddress(rowCell.Address);
            if (firstColsList.Find(c =>c.Contains(letter)) == null)
            {
                firstColsList.Add(rowCell.Address);
            }

            return firstColsList;
        }

        /// <summary>
        /// Returns the first run of capital letters: "AB12" gives "AB"; an address without capitals
        /// gives a single space.
        /// </summary>
        private static string GetLetterOfCellAddress(string address)
        {
            var pattern = @"([A-Z]+)";
            var letter = " ";
            var r = Regex.Match(address, pattern);
            if (r.Success)
            {
                letter = r.Groups[1].Value;
            }

            return letter;
        }

        /// <summary>
        /// Keeps only the digits: "D12" gives "12".
        /// </summary>
        private static string GetDigitOfCellAddress(string address)
        {
            return Regex.Replace(address, @"\D", "");
        }
        /// <summary>
        /// Rebuilds and evaluates the formula of a formula cell when calculation is on; blank
        /// Value, beCalculated false and non-formula cells return the range untouched. Any
        /// exception while rebuilding or calculating clears the formula, which leaves the cell
        /// empty, since AddValueToCell skipped it.
        /// </summary>
        private static ExcelRange SetFormulaToCell(
            this ExcelRange range,
            TableTemplateCellViewModel rowCell,
            List<string> firstColList,
            List<TableTemplateCellViewModel> cells,
            bool beCalculated, AmountType amountType)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(rowCell.Value) || !beCalculated)
                {
                    return range;
                }

                if (rowCell.CellValueType == CellValueType.GeneralFormula ||
                    rowCell.CellValueType == CellValueType.ConstantFormula)
                {
                    // After the table has been sorted, references in the formula still use
                    // pre-sort addresses, so they are mapped to the cells' current addresses
                    // first; this rewrites rowCell.Value in the model.
                    if (rowCell.Address != rowCell.AddressBeforeSort && rowCell.AddressBeforeSort != null)
                    {
                        rowCell.Value = CorrectSortedCellFormula(rowCell.Value, rowCell, cells);
                    }

                    range.Formula = CorrectFormula(rowCell, firstColList, cells, amountType);
                    // The formula is evaluated immediately, against whatever the referenced cells
                    // hold at this point in the sheet build.
                    range.Calculate();
                }

                return range;
            }
            catch
            {
                range.Formula = null;
                return range;
            }
        }

        /// <summary>
        /// Replaces each address in CellsInFormula with the current address of the cell that had it
        /// before sorting. For example, "=A2+A3" becomes "=A5+A3" when the cell that was at A2 now
        /// sits at A5. This is plain text replacement in list order.
        /// </summary>
        private static string CorrectSortedCellFormula(string value, TableTemplateCellViewModel rowCell, List<TableTemplateCellViewModel> cells)
        {
            foreach (var item in rowCell.CellsInFormula)
            {
                // A reference with no matching cell is removed from the text, because Replace with
                // a null replacement deletes it.
                var address = cells.FirstOrDefault(c => c.AddressBeforeSort == item)?.Address;
                value = value.Replace(item, address);
            }
            return value;
        }
        /// <summary>
        /// Chooses a rewrite by which function name the text contains, checked in the order Avg,
        /// AVG, Min, Max, then Sum or SUM; anything else is treated as cell arithmetic. Average,
        /// Min and Max short forms are expanded to a column range by CorrectTotalFormula. Sum has
        /// its own rules, and the rest goes through CorrectedFormulaBasedOnAccountType; an empty
        /// result from those last two becomes "0".
        /// </summary>
        private static string CorrectFormula(TableTemplateCellViewModel cell, List<string> firstColList, List<TableTemplateCellViewModel> cells, AmountType amountType)
        {
            var value = cell.Value;
            var row = cell.Row;
            if (value.Contains("Avg"))
            {
                value = value.Replace("Avg", "AVERAGE");
                value = CorrectTotalFormula(value, firstColList, row);
            }
            else if (value.Contains("AVG"))
            {
                value = value.Replace("AVG", "AVERAGE");
                value = CorrectTotalFormula(value, firstColList, row);
            }
            else if (value.Contains("Min"))
            {
                value = value.Replace("Min", "MIN");
                value = CorrectTotalFormula(value, firstColList, row);
            }
            else if (value.Contains("Max"))
            {
                value = value.Replace("Max", "MAX");
                value = CorrectTotalFormula(value, firstColList, row);
            }
            else if (value.Contains("Sum") || value.Contains("SUM"))
            {
                value = CorrectSumFormula(cell, firstColList, cells);
                value = string.IsNullOrEmpty(value) ? "0" : value;
            }
            else
            {
                value = CorrectedFormulaBasedOnAccountType(cell, cells, amountType);
                value = string.IsNullOrEmpty(value) ? "0" : value;
            }

            return value;
        }

        /// <summary>
        /// Picks one of three Sum rewrites. A +-joined list of the referenced cells is used when
        /// the account type is DebtorCreditor or CreditorDebtor, or when FormulaMustBeExtended
        /// holds. The three-part colon form "SUM(C:3:9)" becomes "SUM(C3:C9)", keeping any text
        /// after the bracket. Otherwise a column short form is expanded by CorrectTotalFormula.
        /// </summary>
        private static string CorrectSumFormula(TableTemplateCellViewModel cell, List<string> firstColList, List<TableTemplateCellViewModel> cells)
        {
            var value = cell.Value;
            var row = cell.Row;
            if (cell.ExtraParams.AccountType == AccountType.DebtorCreditor ||
                cell.ExtraParams.AccountType == AccountType.CreditorDebtor || 
                cell.FormulaMustBeExtended(cells))
            {
                return ExtendSumFormulaBasedOnAccountType(cell, cells);
            }
            else if (value.Contains(':'))
            {
                // Only the first bracket pair is examined; a two-part range such as "SUM(C3:C9)"
                // has no third part and is returned as written.
                var start = value.IndexOf('(');
                var end = value.IndexOf(')');
                var parts = value.Substring(start + 1, end - start - 1).Split(':');
                if (parts.Length > 2)
                {
                    value = value.Substring(0, start) + '(' + parts[0] + parts[1] + ':' + parts[0] + parts[2] + ')' + value.Substring(end + 1);
                }

                return value;
            }

            return CorrectTotalFormula(value, firstColList, row);
        }

        /// <summary>
        /// Joins the referenced cells that CellForFormulaIsValid accepts with "+", negating
        /// creditor cells when the account type is CreditorDebtor: references A1 and A2, with A2
        /// holding a creditor value, give "A1+(-A2)". The result has no leading "="; when no cell
        /// is accepted it is empty, and CorrectFormula turns it into "0".
        /// </summary>
        private static string ExtendSumFormulaBasedOnAccountType(TableTemplateCellViewModel cell, List<TableTemplateCellViewModel> cells)
        {
            var isCreditor = false;
            string extendedFormula = "";
            foreach (var item in cell.CellsInFormula)
            {
                if (CellForFormulaIsValid(cell, cells, item))
                {
                    var itemCell = cells.Find(c => c.Address == item);
                    // A cell counts as creditor whenever its CreditorValue is set, whatever that
                    // value is.
                    isCreditor = itemCell.CreditorValue != null ;

                    if (cell.ExtraParams.AccountType == AccountType.CreditorDebtor && isCreditor)
                    {
                        extendedFormula = extendedFormula + "+(-" + item + ")";
                    }
                    else
                    {
                        extendedFormula = extendedFormula + "+" + item;
                    }
                }
            }

            return extendedFormula.TrimStart('+');
        }
        /// <summary>
        /// Rebuilds a cell-arithmetic formula. A purely numeric expression is only rescaled.
        /// Otherwise the accepted cell references and the operators between them are kept, and the
        /// leftover numeric constants are appended, rescaled to millions when that applies.
        /// </summary>
        private static string CorrectedFormulaBasedOnAccountType(TableTemplateCellViewModel cell, List<TableTemplateCellViewModel> cells, AmountType amountType)
        {
            string formula = cell.Value;

            // Matches one signed integer, optionally followed by an operator and another, such as
            // "=5", "=-12" or "=3000000+500000". The "=" is removed before rescaling and is not
            // added back on this path.
            Regex constantFormulaRegex = new Regex(@"^=([-+]?\d+)([+-]([-+]?\d+))?$");
            if (constantFormulaRegex.IsMatch(formula))
            {
                //remove the = symbol
                formula = formula.Replace('=', ' ');
                return SetFormulaBaseonAmountType(formula.Trim(), amountType, cell.ExtraParams.DataType);
            }
            #region String Builder

            // Tokens are cell references or single operator characters. Inside the class, "+-/" is
            // a range from '+' to '/', so ',' and '.' also become tokens, which the Contains check
            // below ignores.
            Regex rg = new Regex(@"([A-Z]+[0-9]+|[+-/*])");
            var matches = rg.Matches(formula);
            var operators = string.Empty;
            var lastCell = string.Empty;

            for (int i = 0; i < matches.Count; i++)
            {
                string temp = matches[i].Value;
                // References the model lacks or rejects are dropped, but the operators around them
                // are not: "=A1+B2-C3" with B2 rejected gives "A1+-C3".
                if (Regex.IsMatch(temp, "[A-Z]\\d+"))
                {
                    if (CellForFormulaIsValid(cell, cells, temp))
                    {
                        operators += temp;
                        lastCell = temp;
                    }
                }
                else
                {
                    // Operators before the first accepted cell are dropped, and an operator equal
                    // to the last character kept is not added twice.
                    if ("+-*/".Contains(temp) && !string.IsNullOrEmpty(lastCell))
                    {
                        if (operators.Length > 0)
                        {
                            if (operators[operators.Length - 1] != temp[0])
                                operators += temp;
                        }
                    }
                }
            }

            // Trailing operators and spaces are trimmed, so "A1+" ends as "A1".
            string validFormula = operators.TrimEnd(' ', '+', '-', '*', '/');
            #endregion

            #region Constants

            // The constants are whatever remains once the kept cell text is removed from the
            // original. For "=A1*2" the kept part is "A1", the remainder is "=*2", and the
            // collected constants are "*2".
            var constants = string.Empty;
            Regex constantsRegex = new Regex(@"([-+]?\d+|[A-Z]\d+|[+-/*])");
            matches = constantsRegex.Matches(cell.Value.Replace(validFormula, ""));


            for (int i = 0; i < matches.Count; i++)
            {
                string temp = matches[i].Value;
                if (!Regex.IsMatch(temp, "[A-Z]\\d+"))
                {
                    constants += temp;
                }
            }

            // With no accepted cell, validFormula is empty and indexing it throws;
            // SetFormulaToCell's catch then leaves the cell without a formula. For "A1" with
            // constants "*2" the constants are appended, giving "A1*2".
            var operatorsLastChar = validFormula[validFormula.Length - 1];
            if (new[] { '+', '-', '*', '/' }.Contains(operatorsLastChar) == false)
            {
                validFormula += SetFormulaBaseonAmountType(constants, amountType,cell.ExtraParams.DataType);
            }
            else
            {
                validFormula = SetFormulaBaseonAmountType(constants, amountType, cell.ExtraParams.DataType) + validFormula;
            }

            #endregion

            // Operators and spaces are trimmed from both ends before "=" is added, so no stray
            // operator reaches Excel at the start or end.
            return "=" + validFormula.Trim(' ', '+', '-', '*', '/');
        }

        /// <summary>
        /// For Amount cells in a Million report, divides every number in a constant expression by
        /// one million, so "3000000+500000" becomes "3+0.5"; other cases return the text unchanged.
        /// The lookarounds replace whole numbers only, so replacing "5" leaves "15" and "5.2"
        /// alone. A token that decimal.Parse rejects ends the loop and returns the text rewritten
        /// so far.
        /// </summary>
        private static string SetFormulaBaseonAmountType(string formula, AmountType amountType, CellDataTypes type)
        {
            var splittedFormula = formula.Split('+', '-', '*', '/');
            var formulaMillion = "";
            try
            {
                foreach (var num in splittedFormula)
                {
                    if (!string.IsNullOrEmpty(num) && amountType == AmountType.Million && type == CellDataTypes.Amount)
                    {
                        formulaMillion = (decimal.Parse(num) / 1000000).ToString();
                        formula = Regex.Replace(formula, @"(?<![\d.])" + Regex.Escape(num) + @"(?![\d.])", formulaMillion);
                    }
                }


                return formula;
            }
            catch
            {
                return formula;
            }
        }

        /// <summary>
        /// Decides whether a referenced address may be used in a rebuilt formula. Unknown
        /// addresses, formula cells and select cells are rejected, while value cells of type Amount
        /// are accepted. Other value cells are accepted only when their text is numeric, and cells
        /// of any other value type are accepted.
        /// </summary>
        private static bool CellForFormulaIsValid(this TableTemplateCellViewModel cell, List<TableTemplateCellViewModel> cells, string address)
        {
            var itemCell = cells.Find(c => c.Address == address);
            if (itemCell == null)
            {
                return false;
            }
            else if (itemCell != null && itemCell.CellValueType == CellValueType.Value)
            {
                if (itemCell != null && itemCell.ExtraParams.DataType == CellDataTypes.Amount)
                {
                    return true;
                }
                else if ((itemCell != null && itemCell.ExtraParams.DataType != CellDataTypes.Text) && !itemCell.Text.IsNumber())
                {
                    return false;
                }
                else if (itemCell != null && itemCell.ExtraParams.DataType == CellDataTypes.Text && !itemCell.Text.IsNumber())
                {
                    return false;
                }
            }
            else if (itemCell != null && itemCell.CellValueType == CellValueType.GeneralFormula ||
                     itemCell != null && itemCell.CellValueType == CellValueType.ConstantFormula ||
                     itemCell != null && itemCell.CellValueType == CellValueType.Select)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when any referenced cell that exists is a formula, a select cell or a non-text
        /// value cell with numeric text; CorrectSumFormula then builds an explicit +-joined sum
        /// instead of a range.
        /// </summary>
        private static bool FormulaMustBeExtended(this TableTemplateCellViewModel cell, List<TableTemplateCellViewModel> cells)
        {
            var items = cell.CellsInFormula.Select(item =>
                  cells.FirstOrDefault(s => s.Address == item)).ToList();

            return items.Exists(s => s != null &&
                (s.CellValueType == CellValueType.GeneralFormula ||
                s.CellValueType == CellValueType.ConstantFormula ||
                s.CellValueType == CellValueType.Select ||
                (s.CellValueType == CellValueType.Value && s.ExtraParams.DataType != CellDataTypes.Text && s.Text.IsNumber())));
        }

        private static string BuildSumExpression(string sumPart, bool isPositive)
        {
            if (string.IsNullOrEmpty(sumPart)) return "";

            if (!isPositive)
            {
                return "-(" + sumPart + ")";
            }

            return "(" + sumPart + ")";
        }

        /// <summary>
        /// Expands a column short form into a range from the column's first non-text cell to the
        /// row above the formula. With "D5" recorded and the formula on row 12, "=AVERAGE(D)"
        /// becomes "=AVERAGE(D5:D11)". Only the first bracket pair is rewritten. An unrecorded
        /// column returns the text unchanged, and a failure such as missing brackets returns null.
        /// </summary>
        private static string CorrectTotalFormula(string value, List<string> firstColList, int row)
        {
            try
            {
                var start = value.IndexOf('(');
                var end = value.IndexOf(')');
                var letter = value.Substring(start + 1, end - start - 1);
                var startAddress = firstColList.Find(c => c.Contains(letter));

                if (startAddress == null)
                {
                    return value;
                }

                var range = letter + GetDigitOfCellAddress(startAddress) + ":" + letter + (row - 1);
                value = value.Substring(0, start) + "(" + range + ")" + value.Substring(end + 1);
                return value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Compares only the column letters of two addresses, so "C3" and "C9" match and "C3" and
        /// "D3" do not; an empty or null address on either side gives false.
        /// </summary>
        private static bool IsCellAddressSame(string add1, string add2)
        {
            if (!string.IsNullOrEmpty(add1) && !string.IsNullOrEmpty(add2))
            {
                var char1 = "";
                var char2 = "";
                (char1, _) = GetAddressSeparated(add1);
                (char2, _) = GetAddressSeparated(add2);

                return (char1 == char2);
            }

            return false;
        }

        /// <summary>
        /// Splits the first letters-then-digits match: "AB12" gives ("AB", 12); no match gives ("",
        /// 0).
        /// </summary>
        private static (string, int) GetAddressSeparated(string address)
        {
            var str = "";
            var num = 0;
            var tempRegex = new Regex(@"([A-Z]+)(\d+)");
            var match = tempRegex.Match(address);
            if (match.Success)
            {
                str = match.Groups[1].Value;
                num = int.Parse(match.Groups[2].Value);
            }

            return (str, num);
        }

        /// <summary>
        /// Any '=' anywhere in the text marks it as a formula.
        /// </summary>
        private static bool HasFormula(string value)
        {
            return value.Contains("=") ? true : false;
        }

        /// <summary>
        /// Rewrites the short total forms used by TableTemplateEdited. "=Sum(C:3:9)" becomes
        /// "=SUM(C3:C9)" and drops any text after the closing bracket; a single column, "=Sum(C)",
        /// becomes a range from startIndex to endIndex through CompleteFormula. Only mixed-case
        /// Max, Min, Sum and Avg trigger a rewrite, and a two-part range is returned as written.
        /// </summary>
        private static string CorrectFormula(string value, string text, int startIndex, int endIndex)
        {
            var start = 0;
            var end = value.Length;
            if (value.Contains("="))
            {
                if (value.Contains("Max") || value.Contains("Min") || value.Contains("Sum") || value.Contains("Avg"))
                {
                    start = value.IndexOf('(');
                    end = value.IndexOf(')');
                    var res = value.Substring(start + 1, end - start - 1);

                    var cols = res.Split(':');
                    if (cols.Length > 2)
                    {
                        value = value.Substring(0, start).ToUpper() + "(" + cols[0] + cols[1] + ":" + cols[0] + cols[2] + ")";
                    }
                    else if (cols.Length == 1)
                    {
                        value = CompleteFormula(value.ToUpper(), res, startIndex, endIndex);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Replaces the whole formula with the function found plus the range, checking AVG, SUM,
        /// MAX and MIN in that order. With range "C", 3 and 9 and a SUM text the result is
        /// "=SUM(C3:C9)"; text naming none of them is returned as given.
        /// </summary>
        private static string CompleteFormula(string value, string range, int startIndex, int endIndex)
        {
            var res = "(" + range + startIndex + ":" + range + endIndex + ")";
            if (value.Contains("AVG"))
            {
                value = "=AVERAGE" + res;
            }
            else if (value.Contains("SUM"))
            {
                value = "=SUM" + res;
            }
            else if (value.Contains("MAX"))
            {
                value = "=MAX" + res;
            }
            else if (value.Contains("MIN"))
            {
                value = "=MIN" + res;
            }

            return value;
        }

        #endregion

        #region NodeLeafUsageReport

        /// <summary>
        /// Builds the node-usage workbook: an overall sheet, a settings sheet, then one sheet per
        /// company in groupedUsages order, returned as bytes. Company sheets are named by
        /// CompanyName exactly as given.
        /// </summary>
        public static byte[] ConsolidateNodesReport(
            List<ConsolidateNodeUsage> allUsages,
            List<ConsolidateCompanyUsageReport> groupedUsages,
            List<ConsolidateNodeUsage> settingUsages)
        {
            using (var package = new ExcelPackage())
            {
                package.Workbook.CreateNodeReportSheetForAll(allUsages);

                package.Workbook.CreateSettingReportSheet(settingUsages);

                foreach (var companyUsage in groupedUsages)
                {
                    package.Workbook.CreateNodeReportSheetForSingleCompany(companyUsage);
                }

                return package.GetAsByteArray();
            }
        }

        /// <summary>
        /// Overall sheet: six captions in row 1, then one row per usage from row 2, with the path
        /// both as the column 6 value and as a locked comment on that cell. The header row is
        /// always written, so AutoFit always has a used range.
        /// </summary>
        private static void CreateNodeReportSheetForAll(this ExcelWorkbook workbook, List<ConsolidateNodeUsage> allUsages)
        {
            var sheet = workbook.Worksheets.Add("گزارش کلی");

            sheet.Cells.Style.Font.Name = "tahoma";
            sheet.Cells.Style.Font.Size = 10;

            sheet.View.RightToLeft = true;
            sheet.DefaultRowHeight = 12;

            using (var row = sheet.Cells[1, 1, 1, 6])
            {
                row[1, 1].Value = "کد";
                row[1, 2].Value = "عنوان";
                row[1, 3].Value = "نوع کاربرد";
                row[1, 4].Value = "دوره مالی";
                row[1, 5].Value = "شرکت/گروه";
                row[1, 6].Value = "مسیر";
            }

            var row1 = 2;
            foreach (var usage in allUsages)
            {
                sheet.Cells[row1, 1].Value = usage.NodeCode;
                sheet.Cells[row1, 2].Value = usage.NodeName;
                sheet.Cells[row1, 3].Value = usage.ItemName;
                sheet.Cells[row1, 4].Value = usage.PeriodName;
                sheet.Cells[row1, 5].Value = usage.CompanyName;
                sheet.Cells[row1, 6].Value = usage.Path;
                sheet.Cells[row1, 6].AddComment(usage.Path, "-").Locked = true;
                row1++;
            }

            sheet.Cells[sheet.Dimension.Address].AutoFitColumns();
        }

        /// <summary>
        /// Three-column list of setting usages under fixed captions from row 2; unlike the usage
        /// sheets it carries no code, name or path.
        /// </summary>
        private static void CreateSettingReportSheet(this ExcelWorkbook workbook, List<ConsolidateNodeUsage> settingUsages)
        {
            var sheet = workbook.Worksheets.Add("گزارش تنظیمات درختواره");

            sheet.Cells.Style.Font.Name = "tahoma";
            sheet.Cells.Style.Font.Size = 10;

            sheet.View.RightToLeft = true;
            sheet.DefaultRowHeight = 12;

            using (var row = sheet.Cells[1, 1, 1, 3])
            {
                row[1, 1].Value = "شرکت مشمول تلفیق";
                row[1, 2].Value = "شرکت/گروه";
                row[1, 3].Value = "دوره مالی";
            }

            var row1 = 2;
            foreach (var setting in settingUsages)
            {
                sheet.Cells[row1, 1].Value = setting.ItemName;
                sheet.Cells[row1, 2].Value = setting.CompanyName;
                sheet.Cells[row1, 3].Value = setting.PeriodName;
                row1++;
            }

            sheet.Cells[sheet.Dimension.Address].AutoFitColumns();
        }

        /// <summary>
        /// Same layout as the overall sheet, limited to one company's usages and named after that
        /// company.
        /// </summary>
        private static void CreateNodeReportSheetForSingleCompany(this ExcelWorkbook workbook, ConsolidateCompanyUsageReport companyUsage)
        {
            var sheet = workbook.Worksheets.Add(companyUsage.CompanyName);

            sheet.Cells.Style.Font.Name = "tahoma";
            sheet.Cells.Style.Font.Size = 10;

            sheet.View.RightToLeft = true;
            sheet.DefaultRowHeight = 12;

            using (var row = sheet.Cells[1, 1, 1, 6])
            {
                row[1, 1].Value = "کد";
                row[1, 2].Value = "عنوان";
                row[1, 3].Value = "نوع کاربرد";
                row[1, 4].Value = "دوره مالی";
                row[1, 5].Value = "شرکت/گروه";
                row[1, 6].Value = "مسیر";
            }

            var row1 = 2;
            foreach (var usage in companyUsage.Usages)
            {
                sheet.Cells[row1, 1].Value = usage.NodeCode;
                sheet.Cells[row1, 2].Value = usage.NodeName;
                sheet.Cells[row1, 3].Value = usage.ItemName;
                sheet.Cells[row1, 4].Value = usage.PeriodName;
                sheet.Cells[row1, 5].Value = usage.CompanyName;
                sheet.Cells[row1, 6].Value = usage.Path;
                sheet.Cells[row1, 6].AddComment(usage.Path, "-").Locked = true;
                row1++;
            }

            sheet.Cells[sheet.Dimension.Address].AutoFitColumns();
        }

        #endregion

        #region Template

        /// <summary>
        /// Registers the three named styles on the workbook. FirstHeaderStyle is bold and centred
        /// with a Gainsboro fill, SecondHeaderStyle is the same with AliceBlue, and TotalRowStyle
        /// is created with no settings. It has to run before any row's StyleName refers to these
        /// names.
        /// </summary>
        public static void WorksheetStyleClasses(this ExcelWorkbook workbook)
        {
            var firstRow = workbook.Styles.CreateNamedStyle(FirstHeaderStyle);
            var secondRow = workbook.Styles.CreateNamedStyle(SecondHeaderStyle);
            workbook.Styles.CreateNamedStyle(TotalRowStyle);

            firstRow.Style.Font.Bold = true;
            firstRow.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            firstRow.Style.Fill.PatternType = ExcelFillStyle.Solid;
            firstRow.Style.Fill.BackgroundColor.SetColor(Color.Gainsboro);

            secondRow.Style.Font.Bold = true;
            secondRow.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            secondRow.Style.Fill.PatternType = ExcelFillStyle.Solid;
            secondRow.Style.Fill.BackgroundColor.SetColor(Color.AliceBlue);
        }

        /// <summary>
        /// Parses a CSS-like colour: "rgb(10,20,30)" becomes Color.FromArgb(10,20,30), and any
        /// other text goes to ColorTranslator.FromHtml, which takes forms like "#B2EBF2" or a
        /// colour name. The rgba test comes first because "rgba" also contains "rgb".
        /// </summary>
        public static Color GetColor(string code)
        {
            if (code.Contains("rgba"))
            {
                code = code.Replace("rgba", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty);
                var rgbArray = code.Split(',');
                rgbArray[3] = rgbArray[3].Contains("0.") ? rgbArray[3].Replace("0.", string.Empty) : rgbArray[3];
                return Color.FromArgb(int.Parse(rgbArray[3]), int.Parse(rgbArray[0]), int.Parse(rgbArray[1]), int.Parse(rgbArray[2]));
            }

            if (code.Contains("rgb"))
            {
                code = code.Replace("rgb", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty);
                var rgbArray = code.Split(',');
                return Color.FromArgb(int.Parse(rgbArray[0]), int.Parse(rgbArray[1]), int.Parse(rgbArray[2]));
            }

            return ColorTranslator.FromHtml(code);
        }

        /// <summary>
        /// Maps a CSS border-style word to an EPPlus style: "dashed", "dotted" and "double" match
        /// exactly, and anything else, "solid" included, gives Thin.
        /// </summary>
        public static ExcelBorderStyle GetBorderStyle(string type)
        {
            switch (type)
            {
                case "dashed":
                    return ExcelBorderStyle.Dashed;
                case "dotted":
                    return ExcelBorderStyle.Dotted;
                case "double":
                    return ExcelBorderStyle.Double;
                default:
                    return ExcelBorderStyle.Thin;
            }
        }

        /// <summary>
        /// Maps a CSS text-align word to an EPPlus alignment; unknown values, null or "justify"
        /// among them, give Right.
        /// </summary>
        public static ExcelHorizontalAlignment GetAlignment(string align)
        {
            switch (align)
            {
                case "right":
                    return ExcelHorizontalAlignment.Right;
                case "left":
                    return ExcelHorizontalAlignment.Left;
                case "center":
                    return ExcelHorizontalAlignment.Center;
                default:
                    return ExcelHorizontalAlignment.Right;
            }
        }

        /// <summary>
        /// Applies a template cell style: font family and size, bold, italic and underline, text
        /// colour, alignment, a solid background and borders. A missing family or size keeps the
        /// range's current font name and size, so only the fields given change; a null style
        /// returns the range as is.
        /// </summary>
        public static ExcelRange CellStyle(this ExcelRange range, ITableTemplateCellStyle style)
        {
            if (style == null)
            {
                return range;
            }

            var fontSize = range.Style.Font.Size;
            var fontName = range.Style.Font.Name;

            if (!string.IsNullOrEmpty(style.TextFontFamily))
            {
                // Family names get a "B " prefix, so a family "Tahoma" becomes "B Tahoma"; the
                // same prefix is used for chart legend and title fonts.
                fontName = ("B " + style.TextFontFamily.Trim());
            }

            if (!string.IsNullOrEmpty(style.TextFontSize))
            {
                // Sizes are CSS pixel strings taken as points with no conversion: "12px" gives 12.
                fontSize = float.Parse(style.TextFontSize.Replace("px", ""));
            }

            range.Style.Font.SetFromFont(fontName, fontSize, style.TextBold, style.TextItalic, style.TextUnderline);
            // EPPlus 4.5.3.3 has no Font.Charset (178, Arabic): range.Style.Font.Charset = 178;

            if (!string.IsNullOrEmpty(style.TextColor))
            {
                range.Style.Font.Color.SetColor(GetColor(style.TextColor));
            }

            if (!string.IsNullOrEmpty(style.TextAlign))
            {
                range.Style.HorizontalAlignment = GetAlignment(style.TextAlign);
            }

            if (!string.IsNullOrEmpty(style.BackColor))
            {
                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(GetColor(style.BackColor));
            }

            range.ExtractCellBorder(style);

            return range;
        }

        /// <summary>
        /// Reads a CSS-style border shorthand into a CellBorder and applies it. With no border
        /// style nothing is drawn, even when a colour is given. A single-value style outlines the
        /// range with BorderAround and colours all four edges; otherwise each side that was set is
        /// applied on its own.
        /// </summary>
        public static void ExtractCellBorder(this ExcelRange cell, ITableTemplateCellStyle style)
        {
            var cellBorder = new CellBorder();

            if (string.IsNullOrEmpty(style.BorderStyle)) return;

            cellBorder.ExtractBorderStyle(style);
            if (!string.IsNullOrEmpty(style.BorderColor))
            {
                cellBorder.ExtractBorderColor(style);
            }

            if (cellBorder.All.HasValue)
            {
                cell.Style.Border.BorderAround(cellBorder.All.Value);
                if (cellBorder.AllColor.HasValue)
                {
                    cell.Style.Border.Left.Color.SetColor(cellBorder.AllColor.Value);
                    cell.Style.Border.Top.Color.SetColor(cellBorder.AllColor.Value);
                    cell.Style.Border.Bottom.Color.SetColor(cellBorder.AllColor.Value);
                    cell.Style.Border.Right.Color.SetColor(cellBorder.AllColor.Value);
                }
            }
            else
            {
                if (cellBorder.Top.HasValue)
                {
                    cell.Style.Border.Top.Style = cellBorder.Top.Value;
                    if (cellBorder.TopColor.HasValue)
                        cell.Style.Border.Top.Color.SetColor(cellBorder.TopColor.Value);
                }

                // The parsed right side is written to the Excel left edge and the parsed left side
                // to the Excel right edge, each coloured with the colour stored for the Excel edge
                // it lands on.
                if (cellBorder.Right.HasValue)
                {
                    cell.Style.Border.Left.Style = cellBorder.Right.Value;
                    if (cellBorder.LeftColor.HasValue)
                        cell.Style.Border.Left.Color.SetColor(cellBorder.LeftColor.Value);
                }

                if (cellBorder.Left.HasValue)
                {
                    cell.Style.Border.Right.Style = cellBorder.Left.Value;
                    if (cellBorder.RightColor.HasValue)
                        cell.Style.Border.Right.Color.SetColor(cellBorder.RightColor.Value);
                }

                if (cellBorder == null) return;
                if (cellBorder.Bottom.HasValue)
                {
                    cell.Style.Border.Bottom.Style = cellBorder.Bottom.Value;
                    if (cellBorder.BottomColor.HasValue)
                        cell.Style.Border.Bottom.Color.SetColor(cellBorder.BottomColor.Value);
                }
            }
        }

        /// <summary>
        /// Follows the CSS shorthand order: one value for all sides; two for top/bottom then
        /// left/right; three for top, left/right, bottom; four for top, right, bottom, left. A
        /// "none" token leaves that side unset, and more than four tokens set nothing. For example,
        /// "dotted none" sets only top and bottom to Dotted.
        /// </summary>
        private static void ExtractBorderStyle(this CellBorder model, ITableTemplateCellStyle style)
        {
            var borders = style.BorderStyle.Split(' ').Where(a => !string.IsNullOrEmpty(a)).Select(a => a.Trim()).ToList();
            switch (borders.Count)
            {
                case 1:
                    model.All = GetBorderStyle(style.BorderStyle);
                    break;

                case 2:
                    if (borders[0] != "none")
                    {
                        model.Top = GetBorderStyle(borders[0]);
                        model.Bottom = GetBorderStyle(borders[0]);
                    }
                    if (borders[1] != "none")
                    {
                        model.Right = GetBorderStyle(borders[1]);
                        model.Left = GetBorderStyle(borders[1]);
                    }
                    break;

                case 3:
                    if (borders[0] != "none")
                    {
                        model.Top = GetBorderStyle(borders[0]);
                    }
                    if (borders[1] != "none")
                    {
                        model.Right = GetBorderStyle(borders[1]);
                        model.Left = GetBorderStyle(borders[1]);
                    }
                    if (borders[2] != "none")
                    {
                        model.Bottom = GetBorderStyle(borders[2]);
                    }
                    break;

                case 4:
                    if (borders[0] != "none")
                    {
                        model.Top = GetBorderStyle(borders[0]);
                    }
                    if (borders[1] != "none")
                    {
                        model.Right = GetBorderStyle(borders[1]);
                    }
                    if (borders[2] != "none")
                    {
                        model.Bottom = GetBorderStyle(borders[2]);
                    }
                    if (borders[3] != "none")
                    {
                        model.Left = GetBorderStyle(borders[3]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the same shorthand order for colours; "transparent" and "undefined", and "none" for
        /// multi-value input, leave that side's colour unset.
        /// </summary>
        private static void ExtractBorderColor(this CellBorder model, ITableTemplateCellStyle style)
        {
            var colors = style.BorderColor.Split(' ').Where(a => !string.IsNullOrEmpty(a)).Select(a => a.Trim()).ToList();
            switch (colors.Count)
            {
                case 1:
                    if (style.BorderColor != "transparent" && style.BorderColor != "undefined")
                    {
                        model.AllColor = GetColor(style.BorderColor);
                    }
                    break;

                case 2:
                    if (colors[0] != "none" && colors[0] != "transparent" && colors[0] != "undefined")
                    {
                        model.TopColor = GetColor(colors[0]);
                        model.BottomColor = GetColor(colors[0]);
                    }
                    if (colors[1] != "none" && colors[1] != "transparent" && colors[1] != "undefined")
                    {
                        model.RightColor = GetColor(colors[1]);
                        model.LeftColor = GetColor(colors[1]);
                    }
                    break;

                case 3:
                    if (colors[0] != "none" && colors[0] != "transparent" && colors[0] != "undefined")
                    {
                        model.TopColor = GetColor(colors[0]);
                    }
                    if (colors[1] != "none" && colors[1] != "transparent" && colors[1] != "undefined")
                    {
                        model.RightColor = GetColor(colors[1]);
                        model.LeftColor = GetColor(colors[1]);
                    }
                    if (colors[2] != "none" && colors[2] != "transparent" && colors[2] != "undefined")
                    {
                        model.BottomColor = GetColor(colors[2]);
                    }
                    break;

                case 4:
                    if (colors[0] != "none" && colors[0] != "transparent" && colors[0] != "undefined")
                    {
                        model.TopColor = GetColor(colors[0]);
                    }
                    if (colors[1] != "none" && colors[1] != "transparent" && colors[1] != "undefined")
                    {
                        model.RightColor = GetColor(colors[1]);
                    }
                    if (colors[2] != "none" && colors[2] != "transparent" && colors[2] != "undefined")
                    {
                        model.BottomColor = GetColor(colors[2]);
                    }
                    if (colors[3] != "none" && colors[3] != "transparent" && colors[3] != "undefined")
                    {
                        model.LeftColor = GetColor(colors[3]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds a chart under the template's id and type, sizes it and places it in pixels
        /// (SetPosition takes top, then left), then sets the legend, title, series and, when
        /// enabled, data labels. Labels come last because SetChartSeries may add further chart
        /// types to the plot area, and SetChartLabels walks all of them.
        /// </summary>
        private static void DrawChart(this ExcelWorksheet sheet, ChartViewModel chart)
        {
            var excelChart = sheet.Drawings.AddChart(chart.Id, chart.ExcelChartType);

            excelChart.SetSize(Convert.ToInt32(chart.Width), Convert.ToInt32(chart.Height));
            excelChart.SetPosition(Convert.ToInt32(chart.Top), Convert.ToInt32(chart.Left));

            //1 - Legends
            excelChart.SetChartLegend(chart.Options.Legend);

            //2 - Title
            excelChart.SetChartTitle(chart.Options.Title);

            //3 - Series
            excelChart.SetChartSeries(chart);

            //4 - Lables
            if (chart.Options.DataLabels.Enabled)
            {
                SetChartLabels(excelChart);
            }
        }

        /// <summary>
        /// Shows the legend at the bottom when the position is "bottom" and at the top for any
        /// other value, using the prefixed font at size 9; when the legend is off it is removed.
        /// </summary>
        private static void SetChartLegend(this ExcelChart chart, ChartLegendViewModel legendOptions)
        {
            if (legendOptions.Show)
            {
                chart.Legend.Add();

                chart.Legend.Position = legendOptions.Position == "bottom" ? eLegendPosition.Bottom : eLegendPosition.Top;

                chart.Legend.Font.SetFromFont("B " + legendOptions.FontFamily, 9);
            }
            else
            {
                chart.Legend.Remove();
            }
        }

        /// <summary>
        /// When displayed, the title is set outside the plot area (Overlay false), with a prefixed
        /// family and a pixel size taken as points, so "14px" gives 14. Otherwise the title text is
        /// set empty.
        /// </summary>
        private static void SetChartTitle(this ExcelChart chart, ChartTitleViewModel titleOptions)
        {
            if (titleOptions.Display)
            {
                chart.Title.Text = titleOptions.Text;
                chart.Title.Overlay = false;
                chart.Title.Font.SetFromFont("B " + titleOptions.Style.FontFamily, float.Parse(titleOptions.Style.FontSize.Replace("px", "")));
            }
            else
            {
                chart.Title.Text = string.Empty;
            }
        }

        /// <summary>
        /// Turns on value labels for bar, line, pie and radar chart types in the plot area; other
        /// chart kinds are skipped.
        /// </summary>
        private static void SetChartLabels(ExcelChart chart)
        {
            foreach (var chartType in chart.PlotArea.ChartTypes)
            {
                var dataLabel = (chartType as ExcelBarChart)?.DataLabel ?? (chartType as ExcelLineChart)?.DataLabel ??
                                (chartType as ExcelPieChart)?.DataLabel ?? (chartType as ExcelRadarChart)?.DataLabel;
                if (dataLabel != null)
                {
                    dataLabel.ShowValue = true;
                }
            }
        }

        /// <summary>
        /// Adds each enabled series over its column between the chart's first and last data rows,
        /// against the shared x-axis range; column "C" with rows 5 and 10 gives "C5:C10". A series
        /// of the chart's own type joins the main chart, while a different type adds a new chart
        /// type to the plot area, giving a combined chart. The series header is the value of the
        /// cell at series.Address.
        /// </summary>
        private static void SetChartSeries(this ExcelChart chart, ChartViewModel chartOptions)
        {
            foreach (var series in chartOptions.Series)
            {
                if (series.Enable)
                {
                    var addressList = $"{series.ColumnName}{chartOptions.ExcelDataFirstRow}:{series.ColumnName}{chartOptions.ExcelDataLastRow}";
                    ExcelChartSerie serie;
                    if (chartOptions.ChartType == series.Type)
                        serie = chart.Series.Add(addressList, chartOptions.ExcelXAxisAddress);
                    else
                        serie = chart.PlotArea.ChartTypes.Add(series.SeriesChartType).Series.Add(addressList, chartOptions.ExcelXAxisAddress);
                    serie.Header = chart.WorkSheet.Cells[series.Address].Value.ToString();
                }
            }
        }

        /// <summary>
        /// Saves the bytes under "~/Files/Excel/" through FileUtility.GenerateFile and returns that
        /// path with RemoveTilde applied. An empty path is reported as SaveFileError, with Model
        /// left as an empty string.
        /// </summary>
        private static ReturnModel<string> GenerateExcel(byte[] binaryData, string fileName)
        {
            var response = new ReturnModel<string> { Model = "" };
            var modelPath = FileUtility.GenerateFile(binaryData, "~/Files/Excel/", fileName).RemoveTilde();
            if (string.IsNullOrEmpty(modelPath))
            {
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.SaveFileError });
                return response;
            }

            response.Model = modelPath;
            return response;
        }

        #endregion Template

        #region Excel Styles

        /// <summary>
        /// از الویت بالاتر به پایین‌تر
        /// </summary>
        private static readonly List<string> PreferredColors = new List<string>()
        {
            "#B2EBF2", "#B2DFDB", "#C8E6C9", "#DCEDC8", "#F0F4C3", "#FFF9C4", "#FFECB3",
            "#FFE0B2", "#F5CBA7", "#EDBB99", "#80DEEA", "#80CBC4", "#A5D6A7", "#C5E1A5", "#E6EE9C", "#FFF59D",
            "#FFE082", "#FFCC80", "#F0B27A", "#E59866"
        };

        #endregion
    }
}
