/*
 * Reads Excel workbooks, converts legacy workbooks to the Open XML format, and turns an EPPlus
 * worksheet into a table template model. Conversion runs in one of three ways: through a
 * COM-activated Excel instance, by copying cell values read with ExcelDataReader into a new EPPlus
 * package, or by rewriting the file text as XML. The template extension methods take the same list
 * of TableTemplateCell objects, fill sizes, text, formulas, styles, spans and hidden rows or
 * columns into it, and return the worksheet so calls can be chained. Order matters here.
 * SetCellsStyle has to run before CheckMergedCellsStyle, which splits the four-token border
 * strings it writes. CheckMergedCellsStyle also needs the merged cells still in the list, and
 * ChangeMergedCells removes them. The rest of the file reads XBRL concept sheets, builds Bson
 * elements and loads a sheet into a DataTable.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using System.Xml;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Patterns;
using Domino.FileIO.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using ExcelDataReader;
using Microsoft.Office.Interop.Excel;
using MongoDB.Bson;
using OfficeOpenXml;
using ExcelRangeBase = OfficeOpenXml.ExcelRangeBase;
using ExcelReaderFactory = ExcelDataReader.ExcelReaderFactory;
using IExcelDataReader = ExcelDataReader.IExcelDataReader;
using Color = System.Drawing.Color;
using DataTable = System.Data.DataTable;

#endregion

namespace Domino.FileIO.Excel
{
    /// <summary>
    /// Static extension methods only; the class holds no fields, so every call works solely on the
    /// arguments it is given.
    /// </summary>
    public static class ExcelReaderHelper
    {
        /// <summary>
        /// Chooses the ExcelDataReader reader by format: the binary reader for Xls and the Open XML
        /// reader for Xlsx, each with a null configuration. Any other FileType leaves the result
        /// null, and callers such as ReadXbrlConceptsOfCbiFile test for that null.
        /// </summary>
        public static IExcelDataReader ReadExcelFile(this Stream file, FileType fileType)
        {
            IExcelDataReader excelReader= null;
            
            switch (fileType)
            {
                    case FileType.Xls:
                        excelReader = ExcelReaderFactory.CreateBinaryReader(file,null);
                        break;
                    case FileType.Xlsx:
                        excelReader = ExcelReaderFactory.CreateOpenXmlReader(file, null);
                        break;
            }

            return excelReader;
        }

        /// <summary>
        /// Decodes the Base64 text, which throws FormatException when the input is not valid
        /// Base64. The bytes go to a temp file, pass through the path-based ConvertXlsToXlsx text
        /// rewrite, and come back as the bytes of the rewritten file. Both temp files are deleted
        /// before returning.
        /// </summary>
        public static byte[] ReadBase64String(this string base64String)
        {
            byte[] bytes = Convert.FromBase64String(base64String);

            // GetTempFileName creates an empty .tmp file and returns its path, so each call gets
            // its own file name.
            string tempFilePath = Path.GetTempFileName();
            File.WriteAllBytes(tempFilePath, bytes);

            string convertedFilePath = ConvertXlsToXlsx(tempFilePath);

            byte[] _byteDoc = File.ReadAllBytes(convertedFilePath);

            File.Delete(tempFilePath);
            File.Delete(convertedFilePath);

            return _byteDoc;
        }
        // Method to convert xls to xlsx
        public static string ConvertXlsToXlsx(string xlsFilePath)
        {
            // The output sits beside the input with only the extension swapped; for example,
            // tmpAB12.tmp becomes tmpAB12.xlsx.
            string xlsxFilePath = Path.ChangeExtension(xlsFilePath, "xlsx");

            using (FileStream fs = new FileStream(xlsFilePath, FileMode.Open, FileAccess.Read))
            {
                // Reads the whole file as text with the platform's default encoding, so this path
                // only makes sense for text-based (XML) spreadsheet files, not binary ones.
                using (StreamReader sr = new StreamReader(fs, Encoding.Default))
                {
                    string a = sr.ReadToEnd();
                    // Removes every occurrence of this namespace URI from the text before it is
                    // written out again.
                    a = a.Replace("urn:schemas-microsoft-com:office:spreadsheet", "");

                    // The text goes to the new path with a UTF-8 writer. WriteRaw emits it
                    // unchanged, so the Formatting and Indentation settings do not reflow the
                    // rewritten content.
                    using (XmlTextWriter tw = new XmlTextWriter(xlsxFilePath, Encoding.UTF8))
                    {
                        tw.Formatting = Formatting.Indented;
                        tw.Indentation = 2;
                        tw.WriteRaw(a);
                    }
                }
            }

            return xlsxFilePath;
        }
        // Method to convert excel 97-2003 file to byte to excel 2007 file to byte
        public static byte[] ConvertXlsToXlsx(this byte[] xlsBytes)
        {
			// Activates the COM class with the given CLSID and casts it to the interop Excel
			// Application. The bytes are written to a temp file, opened in that instance, saved as
			// an Open XML workbook next to it, and read back. This requires Excel to be registered
			// on the machine running the code.
			Microsoft.Office.Interop.Excel.Application app = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));

			// Excel opens a file path rather than a stream, so the bytes have to be written to
			// disk first.
			string xlsTempFilePath = Path.GetTempFileName();
			System.IO.File.WriteAllBytes(xlsTempFilePath, xlsBytes);

			//variable of type Microsoft.Office.Interop.Excel.Application previously declared  
			Workbook workBook = app.Workbooks.Open(xlsTempFilePath, Type.Missing,  Type.Missing,  Type.Missing,
			Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
			Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

			// SaveAs targets the same temp name with an .xlsx extension, so the two temp files
			// differ only by extension.
			string xlsxTempFilePath = Path.ChangeExtension(xlsTempFilePath,"xlsx");

			workBook.SaveAs(xlsxTempFilePath, XlFileFormat.xlOpenXMLWorkbook,
				System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
				XlSaveAsAccessMode.xlNoChange, System.Type.Missing, System.Type.Missing,
				System.Type.Missing, System.Type.Missing, System.Type.Missing);

			// The workbook is closed and Excel is quit before the COM references are released, and
			// the workbook is released before the application that owns it.
			workBook.Close(Type.Missing, Type.Missing, Type.Missing);  
			app.Quit();

			Marshal.ReleaseComObject(workBook);
			Marshal.ReleaseComObject(app); 

			// The converted file is read only after Excel has closed it, so the bytes reflect the
			// completed save.
			byte[] xlsxBytes = System.IO.File.ReadAllBytes(xlsxTempFilePath);

			System.IO.File.Delete(xlsTempFilePath);
			System.IO.File.Delete(xlsxTempFilePath);

			return xlsxBytes;
		}
        /// <summary>
        /// Detects the format with ExcelDataReader.CreateReader and loads every sheet into a
        /// DataSet, one DataTable per sheet. Each table is copied value by value into a new EPPlus
        /// package, and the package is returned as bytes. Only cell values survive; formulas,
        /// styles and merges are not carried over.
        /// </summary>
        public static byte[] ConvertExcelType(this byte[] xlsData)
        {
            byte[] res;

            using (var stream = new MemoryStream(xlsData))
            {
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                var resul = reader.AsDataSet();

                using (ExcelPackage pck = new ExcelPackage())
                {
                    foreach (DataTable dt in resul.Tables)
                    {
                        // Each DataTable becomes a worksheet with the same name, so sheet names
                        // from the source are kept.
                        ExcelWorksheet ws = pck.Workbook.Worksheets.Add(dt.TableName);

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            for (int j = 0; j < dt.Columns.Count; j++)
                            {
                                // DataTable indexes are zero-based and EPPlus cells are one-based,
                                // so Rows[0][0] lands in A1 and Rows[2][1] lands in B3.
                                ws.Cells[i + 1, j + 1].Value = dt.Rows[i][j];
                            }
                        }
                    }

                    res = pck.GetAsByteArray();
                }
            }
            }

            return res;
        }
        /// <summary>
        /// Opens the file at the given path in a COM-activated Excel instance and saves it in Open
        /// XML format. The new path is returned and the original file is left in place.
        /// </summary>
        public static string ConvertExcelType(this string file)
        {
            Microsoft.Office.Interop.Excel.Application xlApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            var cellWorkbook = (Microsoft.Office.Interop.Excel._Workbook)xlApp.Workbooks.Open(file, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            // The new name is the input path with an x appended, so report.xls becomes
            // report.xlsx.
            string fileNameServer = file + "x";
            cellWorkbook.SaveAs(fileNameServer, XlFileFormat.xlOpenXMLWorkbook,
                System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                XlSaveAsAccessMode.xlNoChange, System.Type.Missing, System.Type.Missing,
                System.Type.Missing, System.Type.Missing, System.Type.Missing);

            cellWorkbook.Close(Type.Missing, Type.Missing, Type.Missing);
            xlApp.Quit();

            return fileNameServer;
        }
        /// <summary>
        /// Writes a pixel width string into the first colCount entries of columns, converting Excel
        /// column widths by a factor of 7.1 and truncating to an int. A width of 8.43 gives 8.43 *
        /// 7.1 = 59.853, which becomes 59px. A width of 0 gives the default of 64px. The columns
        /// list must have at least colCount entries.
        /// </summary>
        public static ExcelWorksheet SetColumnsWidth(this ExcelWorksheet worksheet, List<CellSize> columns, int colCount)
        {
            // worksheet.Column(i) is called for each index 1..colCount, so col[k] is the column
            // object for column k+1.
            var col = Enumerable.Range(1, colCount).Select(worksheet.Column).ToList();
            int cc = 0;
            double def = 64;
            for (int i = 0; i < colCount; i++)
            {
                // cc advances only when a match is found, and a match needs the column object at
                // cc to start at the current zero-based index. When each column object starts at
                // its own index, cc keeps pace with i and every entry gets a size; an entry with
                // no match keeps its earlier Size.
                if (cc <= i && i == col[cc].ColumnMin - 1)
                {
                    var x=(col[cc].Width !=0) ? ((int)(col[cc].Width * 7.1)) : def;
                    columns[i].Size = x + "px";
                    cc += 1;
                }
            }

            return worksheet;
        }
        /// <summary>
        /// Strips every non-digit, so AB12 becomes 12.
        /// </summary>
        private static string GetDigitOfCellAddress(string address)
        {
            return Regex.Replace(address, @"\D", "");
        }
        /// <summary>
        /// Returns the first run of uppercase letters, so AB12 gives AB. When no uppercase letter
        /// exists the result is a single space, not an empty string, and callers compare against
        /// that space.
        /// </summary>
        private static string GetLetterOfCellAddress(string address)
        {
            const string pattern = "([A-Z]+)";
            string letter = " ";
            Match match = Regex.Match(address, pattern);

            // Get the matched string.
            if (match.Success)
            {
                letter = match.Groups[1].Value;
            }

            return letter;
        }
        /// <summary>
        /// Converts each row height from points to pixels by multiplying by 1.3333 and rounding up.
        /// A height of 15 gives 19.9995, which becomes 20px. A height of -1 is treated as unset and
        /// gets the default of 20px. rows is indexed from zero, so it needs at least rowCount
        /// entries.
        /// </summary>
        public static ExcelWorksheet SetRowsHeight(this ExcelWorksheet worksheet, List<TableTemplateRow> rows, int rowCount)
        {
            int def = 20;
            int height = 0;
            for (int i = 1; i <= rowCount; i++)
            {
                height = (worksheet.Row(i).Height != -1) ? ((int)Math.Ceiling(worksheet.Row(i).Height * 1.3333)): def;
                rows[i-1].Height = height + "px";
            }

            return worksheet;
        }
        /// <summary>
        /// Visits cells row by row, left to right, and styles each worksheet cell that has a
        /// template cell with the same address. This order is needed because SetCellBorder reads
        /// the border strings already written for the cell above and the cell to the left. Those
        /// strings must already exist when the current cell is styled.
        /// </summary>
        public static ExcelWorksheet SetCellsStyle(this ExcelWorksheet worksheet, List<TableTemplateCell> cells, int colCount, int rowCount, int dataCols,bool rightToLeft)
        {
            int templateCellIndex = -1;
            for (int rowNo = 1; rowNo <= rowCount; rowNo++)
            {
                for (int colNo = 1; colNo <= colCount; colNo++)
                { 
                    var cell = worksheet.Cells[rowNo, colNo];
                    // FindIndex scans the whole template list for every worksheet cell. Worksheet
                    // cells with no template entry are skipped.
                    templateCellIndex = cells.FindIndex(c => c.Address == cell.Address);
                    if (templateCellIndex >= 0)
                        SetCellStyle(cells, cells[templateCellIndex], cell, dataCols, rightToLeft);
                }
            }   

            return worksheet;
        }
        /// <summary>
        /// Fills Text and Value for each template cell whose address appears in the worksheet. Text
        /// starts as the displayed cell text, and the branches below then replace it. A literal
        /// value containing '[' becomes plain text. A formula becomes either an expression in Value
        /// with Text cleared, or just the displayed text with Value emptied. A cell with a value
        /// but no formula keeps the corrected display text and its existing Value.
        /// </summary>
        public static ExcelWorksheet TableTemplateFillData(this ExcelWorksheet worksheet, List<TableTemplateCell> cells, int colCount, int rowCount, int dataCols)
        {
            int templateCellIndex = -1;

            for (int rowNo = 1; rowNo <= rowCount; rowNo++)
            {
                for (int colNo = 1; colNo <= colCount; colNo++)
                {
                    var cell = worksheet.Cells[rowNo, colNo];
                    templateCellIndex = cells.FindIndex(c => c.Address == cell.Address);
                    if (templateCellIndex >= 0)
                    {
                        cells[templateCellIndex].Text = CorrectText(cell.Text);

                        if (cell.Value != null)
                        {
                            // Only the '[' characters are removed. For example, a value of [Total]
                            // gives the text Total].
                            if (cell.Value.ToString().Contains('['))
                            {
                                cells[templateCellIndex].Text = cell.Value.ToString().Replace("[", "");
                                cells[templateCellIndex].Value = "";
                            }
                            else if (cell.Formula != "")
                            {
                                // These are substring tests, so any formula text containing SUM,
                                // AVERAGE, MIN or MAX enters this branch. SUM is checked first, so
                                // a formula holding both SUM and AVERAGE follows the SUM path.
                                if (cell.Formula.Contains("SUM") || cell.Formula.Contains("AVERAGE") || cell.Formula.Contains("MIN") || cell.Formula.Contains("MAX"))
                                {
                                    cells[templateCellIndex].Text = "";
                                    if(cell.Formula.Contains("SUM"))
                                    {
                                        // A plain single-range SUM, as judged by CheckCorrectSum,
                                        // is rewritten by CorrectFormula, with the last used
                                        // worksheet row minus one passed as the row bound. Any SUM
                                        // mixed with operators or commas is expanded cell by cell
                                        // by ExtentedSumFormula instead.
                                        var newSumFormula = CheckCorrectSum(cell.Formula) ? CorrectFormula(cell.Formula, worksheet.Dimension.End.Row - 1) : ExtentedSumFormula(cell.Formula);
                                        cells[templateCellIndex].Value = newSumFormula;
                                    }
                                    else if (cell.Formula.Contains("AVERAGE"))
                                    {                                                                              
                                        // The template cell's own row is passed as indexEnd, so
                                        // GetAvgFormula can tell whether the average sits directly
                                        // below its range.
                                        cells[templateCellIndex].Value = GetAvgFormula(cell.Formula, cells[templateCellIndex].Row, cells);
                                    }
                                    else if (cell.Formula.Contains("MIN") || cell.Formula.Contains("MAX"))
                                    {
                                        cells[templateCellIndex].Value = GetMinMaxFormula(cell.Formula, cells[templateCellIndex].Row, cells);
                                        // An empty result means the MIN/MAX range was not one
                                        // GetMinMaxFormula could convert. The cell then falls back
                                        // to showing its displayed text.
                                        if (cells[templateCellIndex].Value == "")
                                        {
                                            cells[templateCellIndex].Text = CorrectText(cell.Text);
                                        }
                                    }
                                }
                                else if (IsArithmeticFormula(cell.Formula))
                                {
                                    cells[templateCellIndex].Text = "";
                                    // EPPlus stores the formula without its leading equals sign,
                                    // so A1*B1 becomes =(A1*B1).
                                    cells[templateCellIndex].Value = "=(" + cell.Formula +")";
                                }
                                else if (IsLinkedFormula(cell.Formula))
                                {
                                    // Formulas that point into another sheet keep only their
                                    // computed text, and Value is emptied.
                                    cells[templateCellIndex].Text = cell.Text.ToString();
                                    cells[templateCellIndex].Value = "";
                                }
                                else if (IsFormula(cell.Formula))     
                                {
                                    // A formula that calls a function before any cell reference
                                    // keeps only its displayed text. Other formulas are wrapped as
                                    // an expression in the same way as arithmetic ones.
                                    if(IsComplicatedFormula(cell.Formula))
                                    {
                                        cells[templateCellIndex].Text = cell.Text.ToString();
                                        cells[templateCellIndex].Value = "";
                                    }
                                    else
                                    {
                                        cells[templateCellIndex].Text = "";
                                        cells[templateCellIndex].Value = "=(" + cell.Formula + ")";
                                    }
                                }
                                else
                                {
                                    cells[templateCellIndex].Text = cell.Text.ToString();
                                    cells[templateCellIndex].Value = "";
                                }
                            }
                        }
                    }
                }
            }

            return worksheet;
        }
        /// <summary>
        /// Looks only at the text before the first '('. It reports true when that prefix has no
        /// token of one to three letters followed by digits. IF(A1&gt;0,1,0) has the prefix IF, so
        /// it is complicated. A1+ROUND(B1,2) has the prefix A1+ROUND, which contains A1, so it is
        /// not. A formula with no '(' is never complicated.
        /// </summary>
        private static bool IsComplicatedFormula(string formula)
        {
            var index = formula.IndexOf('(');
            if(index < 0)
            {
                return false;
            }
            string beforeParanthese = formula.Substring(0,index);
            string pattern = @"[A-Za-z]{1,3}\d+";
            return !RegexHandler.IsMatch(beforeParanthese, pattern, false); 
        }
        /// <summary>
        /// Converts an AVERAGE over a single-column range. If the formula sits in the row just
        /// below the range, and the first template cell whose address contains the start letter is
        /// in the range's first row, it returns the whole-column form. For example, AVERAGE(B2:B5)
        /// in row 6 gives =AVG(B). In any other single-column case it returns an explicit sum
        /// divided by the count. Ranges spanning columns, or text with no range, give an empty
        /// string.
        /// </summary>
        private static string GetAvgFormula(string formula, int indexEnd, List<TableTemplateCell> cells)
        {
            var result = GetRanges(formula);
            string startLetter = result.startLetter;
            int startIndex = result.startIndex;
            string endLetter = result.endLetter;
            int endIndex = result.endIndex;

            int cellIndex = 0;
            // This is a substring match on the address, so a start letter of B also matches
            // addresses such as AB4. The first such template cell in list order is used.
            cellIndex = cells.FindIndex(i => i.Address.Contains(startLetter));

            if (endIndex > 0 && startLetter == endLetter)
            {
                if (indexEnd == endIndex + 1 && cells[cellIndex].Row == startIndex)
                {
                    return "=AVG(" + startLetter + ")";
                }
                else
                {
                    return ExtendAvgFormula(startLetter, startIndex, endIndex);
                }
            }
            return "";
        }
        /// <summary>
        /// Follows the same single-column, directly-below test as GetAvgFormula but has no fallback
        /// expansion. Every other case returns an empty string. The function name is chosen by
        /// whether the original formula contains MIN; otherwise Max is used.
        /// </summary>
        private static string GetMinMaxFormula(string formula, int indexEnd, List<TableTemplateCell> cells)
        {
            var result = GetRanges(formula);
            string startLetter = result.startLetter;
            int startIndex = result.startIndex;
            string endLetter = result.endLetter;
            int endIndex = result.endIndex;
            int cellIndex = 0;
            cellIndex = cells.FindIndex(i => i.Address.Contains(startLetter));

            if (endIndex > 0 && startLetter == endLetter)
            {
                if (indexEnd == endIndex + 1 && cells[cellIndex].Row == startIndex)
                {
                    if (!formula.Contains("MIN"))
                    {
                        return "=Max(" + startLetter + ")";
                    }
                    else
                    {
                        return "=Min(" + startLetter + ")";
                    }
                }
            }

            return "";
        }
        /// <summary>
        /// Builds an explicit average. For C, 3 and 5 it gives =(C3+C4+C5)/3, where the divisor is
        /// endIndex - startIndex + 1.
        /// </summary>
        private static string ExtendAvgFormula(string startLetter, int startIndex, int endIndex)
        {
            string formula = startLetter + startIndex.ToString();
            for (int i = startIndex + 1; i <= endIndex; i++)
            {
                formula += "+" + startLetter + i.ToString();
            }
            return "=(" + formula + ")/" + (endIndex - startIndex + 1).ToString();
        }
        /// <summary>
        /// Removes every match of GeneralPatterns.NumbersWithComma from the text. Text with no
        /// match, or null text, is returned unchanged.
        /// </summary>
        private static string CorrectText(string text)
        {
            if (text != null && RegexHandler.IsMatch(text, GeneralPatterns.NumbersWithComma, false))
            {
                text = RegexHandler.ReplacePattern(text, GeneralPatterns.NumbersWithComma, "");
            }
            return text;
        }
        private static bool IsArithmeticFormula(string formula)
        {
            return RegexHandler.IsMatch(formula, GeneralPatterns.ArithmeticPattern, false);
        }
        private static bool IsLinkedFormula(string formula)
        {
            // Matches a digit, '!', one letter and a digit. Sheet1!A5 matches through 1!A5.
            // Sheet1!AB5 does not, because a second letter follows the first.
            var linkedPattern = "\\d!([A-Z]\\d)";
            return RegexHandler.IsMatch(formula, linkedPattern, false);
        }
        private static bool IsFormula(string formula)
        {
            return RegexHandler.IsMatch(formula, FormulaGeneratorPatterns.FormulaPattern, false);
        }
        /// <summary>
        /// Expands the first SUM(...) in the formula into explicit additions. Plain references are
        /// kept, ranges are expanded by GetExtendexSumRange, and the parts are joined with '+'. The
        /// SUM call is then replaced and '=' is prefixed. SUM(A1,B2:B3) becomes =(A1+(B2+B3)), and
        /// SUM(A1:A3)*2 becomes =(A1+A2+A3)*2. If no SUM( or closing ')' is found, the formula is
        /// returned unchanged without a leading '='.
        /// </summary>
        private static string ExtentedSumFormula(string formula)
        {
            var startIndex = formula.IndexOf("SUM(");
            var endIndex = startIndex >= 0 ? formula.IndexOf(")", startIndex) : -1;
            if (startIndex >= 0 && endIndex > 0)
            {
                string newFormula = "";
                // parts is the full SUM(...) call, including the closing bracket, and is what gets
                // replaced. range is only the argument text between the brackets.
                var parts = formula.Substring(startIndex, endIndex - startIndex + 1);
                var range = formula.Substring(startIndex + 4, endIndex - startIndex - 4);
                if (range.Contains(","))
                {
                    string[] indexes = range.Split(',');
                    // Every argument except the last gets a trailing '+', so the joined text never
                    // starts or ends with an operator.
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        if (!indexes[i].Contains(":"))
                        {
                            if (i == 0)
                            {
                                newFormula = indexes[i] + "+";
                            }
                            else if (i == indexes.Length - 1)
                            {
                                newFormula += indexes[i];
                            }
                            else
                            {
                                newFormula += indexes[i] + "+";
                            }
                        }
                        else
                        {
                            if (i == indexes.Length - 1)
                            {
                                newFormula += GetExtendexSumRange(indexes[i]);
                            }
                            else
                            {
                                newFormula += GetExtendexSumRange(indexes[i]) + "+";
                            }
                        }
                    }
                    if (indexes.Length > 1)
                    {
                        return "=" + formula.Replace(parts, "(" + newFormula + ")");
                    }                        
                }
                else
                {
                    newFormula = GetExtendexSumRange(range);
                    return "=" + formula.Replace(parts, newFormula);
                }
            }
            return formula;
        }
        /// <summary>
        /// Takes the text after the first '(' up to and including the first ')' and splits it on
        /// ':'. SUM(B2:B9) gives B2 and B9). When both ends have the same column letters, or there
        /// is no colon, the formula goes to RowSum. When the letters differ, as in SUM(B2:D2), it
        /// goes to ColSum.
        /// </summary>
        private static string CorrectFormula(string formula, int allRow)
        {
            bool correctToRowSum = false;

            var sumIndex = formula.IndexOf('(');
            var colonIndex = formula.IndexOf(')');
            var parts = formula.Substring(sumIndex + 1, colonIndex - sumIndex).Split(':');

            if (parts != null && parts.Length >= 2)
            {
                if (GetLetterOfCellAddress(parts[0]) != GetLetterOfCellAddress(parts[1]))
                {
                    correctToRowSum = true;
                }
            }

            if (!correctToRowSum)
            {
                return RowSum(formula, allRow);
            }
            else
            {
                return ColSum(formula);
            }
        }
        /// <summary>
        /// Rewrites cell references through a closure variable that remembers the last replacement.
        /// The first reference in SUM(B2:B9) becomes B:2. The second shares the letter B, so only
        /// its row number, 9, remains. That gives SUM(B:2:9), which CheckTotalFormula turns into
        /// Sum(B:2:9). With the rows running from 1 to allRow it becomes Sum(B), and the result is
        /// returned with a leading '='.
        /// </summary>
        private static string RowSum(string formula,int allRow)
        {
            string newFormula = "";
            string letters = "=";
            // Letters must be followed directly by digits, so the function name SUM is never
            // matched, because a '(' follows it.
            string pattern = @"([A-Za-z]+)(\d+)";

            newFormula = Regex.Replace(formula, pattern, m =>
            {
                string letter = m.Groups[1].Value;
                string number = m.Groups[2].Value;

                if (letters.Contains(letter))
                {
                    letters = (":" + number).TrimStart(':');
                }
                else
                {
                    letters = (letter + ":" + number).TrimStart(':');
                }

                return letters;
            });

            // check the first and last index of the total range
            newFormula = CheckTotalFormula(newFormula,allRow);
            return "=" + newFormula;
        }
        /// <summary>
        /// Replaces each SUM(...) with the explicit addition that ExpandRange builds, which already
        /// carries its own leading =(. SUM(B2:D2) becomes =(B2+C2+D2), and nothing more is prefixed
        /// here.
        /// </summary>
        private static string ColSum(string formula)
        {
            string pattern = @"SUM\(([^)]+)\)";

            string result = Regex.Replace(formula, pattern, m =>
            {
                string rangeExpanded = ExpandRange(m.Groups[1].Value);
                return rangeExpanded;
            });

          
            return result;
        }
        /// <summary>
        /// Expects exactly one colon. Columns step by the first character of each column's letters,
        /// with columns in the outer loop and rows in the inner loop. B2:C3 gives =(B2+B3+C2+C3).
        /// The array size is (C - B + 1) * (3 - 2 + 1) = 4.
        /// </summary>
        private static string ExpandRange(string range)
        {
            string[] parts = range.Split(':');
            string start = parts[0];
            string end = parts[1];

            string startCol = Regex.Match(start, @"[A-Z]+").Value;
            string endCol = Regex.Match(end, @"[A-Z]+").Value;
            int startRow = int.Parse(Regex.Match(start, @"\d+").Value);
            int endRow = int.Parse(Regex.Match(end, @"\d+").Value);

            var expandedRows = new string[(endCol[0] - startCol[0] + 1) * (endRow - startRow + 1)];
            int k = 0;

            for (char c = startCol[0]; c <= endCol[0]; c++)
            {
                for (int r = startRow; r <= endRow; r++)
                {
                    expandedRows[k] = c.ToString() + r;
                    k++;
                }
            }

            return "=(" + string.Join("+", expandedRows) + ")";
        }
        /// <summary>
        /// Expands a range such as A1:B2 into (A1+A2+B1+B2). Columns are resolved through EPPlus
        /// ExcelAddress, so multi-letter columns count correctly. When GetRanges finds no range, it
        /// returns a single space.
        /// </summary>
        private static string GetExtendexSumRange(string formul)
        {
            var result = GetRanges(formul);
            string startLetter = result.startLetter;
            int startIndex = result.startIndex;
            string endLetter = result.endLetter;
            int endIndex = result.endIndex;
            if (startLetter != " " && endLetter != " ")
            {
                string newFormula = "";
                var address = new ExcelAddress(startLetter + startIndex.ToString() + ":" + endLetter + endIndex.ToString());
                for (int col = address.Start.Column; col <= address.End.Column; col++)
                {
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        // A '+' goes before every address except the first, so the joined text has
                        // no leading operator.
                        newFormula += (newFormula == "" ? "" : "+") + ExcelCellBase.GetAddress(i, col);
                    }
                }
                return "(" + newFormula + ")";
            }
            return " ";
        }
        /// <summary>
        /// Parses the first range written in uppercase as letters, digits, ':', letters, digits.
        /// For example, SUM(B2:C10) gives (B, 2, C, 10). With no match it returns spaces and zeros,
        /// which callers test for as the not-found case.
        /// </summary>
        private static (string startLetter, int startIndex, string endLetter, int endIndex) GetRanges(string formul)
        {
            Regex rx = new Regex(@"([A-Z]+)(\d+):([A-Z]+)(\d+)");
            Match match = rx.Match(formul);

            if (match.Success)
            {
                string startLetter = match.Groups[1].Value;
                int startIndex = int.Parse(match.Groups[2].Value);
                string endLetter = match.Groups[3].Value;
                int endIndex = int.Parse(match.Groups[4].Value);

                return (startLetter, startIndex, endLetter, endIndex);
            }
            return (" ", 0, " ", 0);
        }
        /// <summary>
        /// Returns false only when a formula with SUM and ':' also contains one of + - * / or ','.
        /// SUM(A1:A5) returns true, and SUM(A1:A5)*2 or SUM(A1:A3,B1) return false. A formula
        /// without a colon is always treated as correct.
        /// </summary>
        private static bool CheckCorrectSum(string formula)
        {
            if (formula.Contains("SUM") && formula.Contains(":"))
            {
                if (formula.Contains("+") || formula.Contains("-") || formula.Contains("*") || formula.Contains("/") || formula.Contains(","))
                {
                    return false;
                }
            }
            return true;
            
        }
        /// <summary>
        /// Renames the first matching function keyword in the order AVERAGE, MIN, MAX, SUM. It then
        /// splits the argument text on ':', dropping the final character, which is assumed to be
        /// ')'. With three parts, AVERAGE, MIN and MAX always collapse to the column form, so
        /// Min(B:2:9) becomes Min(B). SUM collapses only when the rows run from 1 to row.
        /// Sum(B:1:20) with row 20 gives Sum(B), and any other span stays as it is.
        /// </summary>
        private static string CheckTotalFormula(string value, int row)
        {
            //Change average keyword error in excel package to AVG
            //Change maximum keyword error in excel package to Max
            //Change Minimum keyword error in excel package to Min
            bool correctToRow = false;
            if (value.Contains("AVERAGE"))
            {
                value = value.Replace("AVERAGE", "AVG");
                correctToRow = true;

            }
            else if (value.Contains("MIN"))
            {
                value = value.Replace("MIN", "Min");
                correctToRow = true;
            }
            else if (value.Contains("MAX"))
            {
                value = value.Replace("MAX", "Max");
                correctToRow = true;
            }
            else if (value.Contains("SUM"))
            {
                value = value.Replace("SUM", "Sum");

            }

            var indexStart = value.IndexOf('(');
            var parts = value.Substring(indexStart + 1, value.Length - indexStart - 2).Split(':');

            if (parts.Length == 3)
            {
                if (!correctToRow)
                {
                    if (parts[1] == "1" && parts[2] == row.ToString())
                    {
                        value = value.Substring(0, indexStart) + "(" + parts[0] + ")"; ;
                    }
                }
                else
                {
                    value = value.Substring(0, indexStart) + "(" + parts[0] + ")"; ;
                }
            }
            return value;
        }
        /// <summary>
        /// Copies background and font colours, as lowercase hex, plus bold, italic, underline, font
        /// size and horizontal alignment onto the template cell's style. Colours are copied only
        /// when EPPlus reports a non-empty RGB value. Font size is written in points with a px
        /// suffix and no conversion. The alignment is the enum name as text.
        /// </summary>
        private static void SetCellStyle(List<TableTemplateCell> cells, TableTemplateCell templateCell, ExcelRange cell, int colsCount, bool rightToLeft)
        {
            cell.Style.Fill.BackgroundColor.LookupColor();

            if (!string.IsNullOrEmpty(System.Convert.ToString(cell.Style.Fill.BackgroundColor.Rgb)))
            {
                templateCell.Style.BackColor = ConvertRgbToHex(System.Convert.ToString(cell.Style.Fill.BackgroundColor.Rgb));
            }

            if (!string.IsNullOrEmpty(System.Convert.ToString(cell.Style.Font.Color.Rgb)))
            {
                templateCell.Style.TextColor = ConvertRgbToHex(System.Convert.ToString(cell.Style.Font.Color.Rgb));
            }

            templateCell.Style.TextBold = Convert.ToBoolean(cell.Style.Font.Bold);
            templateCell.Style.TextItalic = Convert.ToBoolean(cell.Style.Font.Italic);
            templateCell.Style.TextUnderline = Convert.ToBoolean(cell.Style.Font.UnderLine);
            templateCell.Style.TextFontSize = cell.Style.Font.Size + "px";

            templateCell.Style.TextAlign =
                Convert.ToString(cell.Style.HorizontalAlignment);


            // Border style, width and colour come back as space-separated strings, one token per
            // side, in the order top, right, bottom, left.
            var borderStyles= SetCellBorder(cells, templateCell, cell, colsCount,rightToLeft);
            string style = borderStyles.style;
            string width = borderStyles.width;
            string color = borderStyles.color;

            templateCell.Style.BorderStyle = style;
            templateCell.Style.BorderWidth = width;
            templateCell.Style.BorderColor = color;
        }
        /// <summary>
        /// Builds the three border strings for one cell. In right-to-left mode the worksheet's left
        /// border fills the second slot and its right border fills the fourth. A border the
        /// neighbouring template cell already shows in the compared slot is written as none with
        /// 0px, so shared edges are not drawn twice. A cell with thin borders on all sides and no
        /// matching neighbours gives solid solid solid solid and 1px 1px 1px 1px.
        /// </summary>
        private static (string style,string width,string color) SetCellBorder(List<TableTemplateCell> cells, TableTemplateCell templateCell, ExcelRange cell, int colsCount, bool rightToLeft)
        {
            string style = "";
            string width = "";
            string borderStyle = "";
            string borderWidth = "";
            string color = "";
            // The cell's position in the template list decides the first-row test and is used to
            // find neighbours, so the list must already hold the cells in the order SetCellsStyle
            // visits them.
            var index = cells.FindIndex(c => c.Address == templateCell.Address);

            // First-row cells within the first colsCount list entries always keep their top
            // border. Only the side border of a non-first column is compared against a neighbour.
            if (templateCell.Row == 1 && index < colsCount)
            {
                if (templateCell.Col == 1)
                {
                    style = Convert.ToString(cell.Style.Border.Top.Style);
                    (style, width) = ChangeBorderName(style.ToLower());
                    borderStyle = style+" ";
                    borderWidth = width + " ";
             
                    if (!rightToLeft)
                    {
                        style = Convert.ToString(cell.Style.Border.Right.Style);
                        (style, width) = ChangeBorderName(style.ToLower());
                    }
                    else
                    {
                        style = Convert.ToString(cell.Style.Border.Left.Style);
                        (style, width) = ChangeBorderName(style.ToLower());
                    }

                    borderStyle += style + " ";
                    borderWidth += width + " ";
                  
                }
                else
                {
                    style = Convert.ToString(cell.Style.Border.Top.Style);
                    (style, width) = ChangeBorderName(style.ToLower());
                    borderStyle = style + " ";
                    borderWidth = width + " ";
                    if (!rightToLeft)
                    {
                        style = Convert.ToString(cell.Style.Border.Right.Style);
                        (style, width) = ChangeBorderName(style.ToLower());
                    }
                    else
                    {
                        style = Convert.ToString(cell.Style.Border.Left.Style);
                        (style, width) = ChangeBorderName(style.ToLower());
                    }

                    // Compares with the fourth token of the previous list entry, which for a
                    // first-row cell is the cell just before it in the row.
                    if (style != "none" && SepereteStyleNameWords(cells[index - 1].Style.BorderStyle, 3) != style)
                    {
                        borderStyle += style + " ";
                        borderWidth += width + " ";
                    }
                    else
                    {
                        borderStyle += "none" + " ";
                        borderWidth += "0px" + " ";
                    }
                    
                   
                }
            }
            else if (templateCell.Col == 1)
            {
                style = Convert.ToString(cell.Style.Border.Top.Style);
                (style, width) = ChangeBorderName(style.ToLower());
                // For the first column, the cell above is the first template cell in list order
                // whose row is one less, and its third (bottom) token is compared with this cell's
                // top border.
                var c = cells.FirstOrDefault(x => x.Row == cells[index].Row - 1);
                if (style != "none" && SepereteStyleNameWords(c.Style.BorderStyle,2) != style)
                {
                    borderStyle = style + " ";
                    borderWidth = width + " ";
                }
                else
                {
                    // borderStyle is still empty at this point, so appending gives the same result
                    // as assigning.
                    borderStyle += "none" + " ";
                    borderWidth += "0px" + " ";
                }

                if (!rightToLeft)
                {
                    style = Convert.ToString(cell.Style.Border.Right.Style);
                    (style, width) = ChangeBorderName(style.ToLower());
                }
                else
                {
                    style = Convert.ToString(cell.Style.Border.Left.Style);
                    (style, width) = ChangeBorderName(style.ToLower());
                }

                borderStyle += style + " ";
                // ChangeBorderName returns "0" for none and other unmapped styles, and it is
                // rewritten here as 0px.
                borderWidth += (width != "0") ? width + " " : "0px" + " ";
            }
            else
            {
                style = Convert.ToString(cell.Style.Border.Top.Style);
                (style, width) = ChangeBorderName(style.ToLower());
                // Looks for the cell directly above in the same column. Its bottom token must
                // already be filled in, which the row-by-row order of SetCellsStyle ensures.
                var c = cells.FirstOrDefault(x => x.Row == cells[index].Row - 1 && x.Col == cells[index].Col);

                if (style != "none" && SepereteStyleNameWords(c.Style.BorderStyle,2) != style)
                {
                    borderStyle = style + " ";
                    borderWidth = width + " ";
                }
                else
                {                        
                        borderStyle += "none" + " ";
                    borderWidth += "0px" + " ";
                }

                if (!rightToLeft)
                {
                    style = Convert.ToString(cell.Style.Border.Right.Style);
                    (style, width) = ChangeBorderName(style.ToLower());
                }
                else
                {
                    style = Convert.ToString(cell.Style.Border.Left.Style);
                    (style, width) = ChangeBorderName(style.ToLower());
                }

                // The left neighbour in the same row is compared through its fourth token.
                c = cells.FirstOrDefault(x => x.Row == cells[index].Row && x.Col == cells[index].Col - 1);
                if (style != "none" && SepereteStyleNameWords(c.Style.BorderStyle,3) != style)
                {
                    borderStyle += style + " ";
                    borderWidth += width + " ";
                }
                else
                {
                    borderStyle += "none" + " ";
                    borderWidth += "0px" + " ";

                }
            }

            // The bottom border is always written as is, because the cell below has not been
            // styled yet.
            style = Convert.ToString(cell.Style.Border.Bottom.Style);
            (style, width) = ChangeBorderName(style.ToLower());              
            if (style != "none")
            {
                borderStyle += style + " ";
                borderWidth += width + " ";
            }
            else
            {
                borderStyle += "none" + " ";
                borderWidth += "0px" + " ";
            }
            if (!rightToLeft)
            {
                style = Convert.ToString(cell.Style.Border.Left.Style);
                ( style, width) = ChangeBorderName(style.ToLower());
            }
            else
            {
                style = Convert.ToString(cell.Style.Border.Right.Style);
                (style, width) = ChangeBorderName(style.ToLower());
            }

            borderStyle += style;
            borderWidth += (width)!="0" ? width : "0px";

            // Each side's colour falls back to #000000 when EPPlus reports no RGB value, and the
            // colours are mirrored in the same way as the styles in right-to-left mode.
            color = (!string.IsNullOrEmpty(Convert.ToString(cell.Style.Border.Top.Color.Rgb))? ConvertRgbToHex(Convert.ToString(cell.Style.Border.Top.Color.Rgb)): "#000000") + " ";
            if (rightToLeft)
            {
                color += (!string.IsNullOrEmpty(Convert.ToString(cell.Style.Border.Left.Color.Rgb)) ? ConvertRgbToHex(Convert.ToString(cell.Style.Border.Left.Color.Rgb)) : "#000000") + " ";
            }
            else
            {
                color += (!string.IsNullOrEmpty(Convert.ToString(cell.Style.Border.Right.Color.Rgb))? ConvertRgbToHex(Convert.ToString(cell.Style.Border.Right.Color.Rgb)): "#000000") + " ";
            }

            color += (!string.IsNullOrEmpty(Convert.ToString(cell.Style.Border.Bottom.Color.Rgb))? ConvertRgbToHex(Convert.ToString(cell.Style.Border.Bottom.Color.Rgb)): "#000000") + " ";
            
            if (rightToLeft)
            {
                color += (!string.IsNullOrEmpty(Convert.ToString(cell.Style.Border.Right.Color.Rgb))? ConvertRgbToHex(Convert.ToString(cell.Style.Border.Right.Color.Rgb)): "#000000");
            }
            else
            {
                color += (!string.IsNullOrEmpty(Convert.ToString(cell.Style.Border.Left.Color.Rgb)) ? ConvertRgbToHex(Convert.ToString(cell.Style.Border.Left.Color.Rgb)) : "#000000");
            }

            return (borderStyle, borderWidth, color);
        }
        /// <summary>
        /// Spreads border tokens from the last cell of each merged range onto its first cell, which
        /// is the one that stays visible after ChangeMergedCells. It needs the four-token strings
        /// from SetCellsStyle. It also needs both end cells to still be in the template list,
        /// because a merge whose first or last cell is missing is skipped.
        /// </summary>
        public static ExcelWorksheet CheckMergedCellsStyle (this ExcelWorksheet worksheet, List<TableTemplateCell> cells, bool rightToLeft)
        {
            List<ExcelRangeBase> mergedCellsList = new List<ExcelRangeBase>();
            foreach (var mergedCell in worksheet.MergedCells)
            {
                var cell = worksheet.Cells[mergedCell];
                // The merged range is enumerated into EPPlus cell objects. Its first and last
                // entries are treated as the two ends of the merge.
                mergedCellsList = cell.ToList();

                var firstCell = cells.FirstOrDefault(c => c.Address.Equals(mergedCellsList[0].Address));
                var secondCell = cells.FirstOrDefault(c => c.Address.Equals(mergedCellsList[mergedCellsList.Count() - 1].Address));

                if (firstCell != null && secondCell != null)
                {

                    List<string> bb1 = firstCell.Style.BorderStyle.Split(' ').ToList();
                    List<string> bw1 = firstCell.Style.BorderWidth.Split(' ').ToList();
                    List<string> bc1 = firstCell.Style.BorderColor.Split(' ').ToList();

                    List<string> bb2 = secondCell.Style.BorderStyle.Split(' ').ToList();
                    List<string> bw2 = secondCell.Style.BorderWidth.Split(' ').ToList();
                    List<string> bc2 = secondCell.Style.BorderColor.Split(' ').ToList();

                    // The check compares column letters, so it is true when the merge runs down a
                    // single column. In that case the last cell's bottom token is copied, and each
                    // side token is taken from the last cell when the first cell's is none.
                    if (CellsAreInSameRow(mergedCellsList))
                    {
                        if (bb1.Count() > 0 && bb2.Count() > 0)
                        {
                            bb1[2] = bb2[2];
                            bw1[2] = bw2[2];
                            bc1[2] = bc2[2];
                            if (bb1[1] == "none" && bb2[1] != "none")
                            {
                                bb1[1] = bb2[1];
                                bw1[1] = bw2[1];
                                bc1[1] = bc2[1];
                            }
                            if (bb1[3] == "none" && bb2[3] != "none")
                            {
                                bb1[3] = bb2[3];
                                bw1[3] = bw2[3]; 
                                bc1[3] = bc2[3];
                            }
                        }
                    }
                    else
                    {
                        // For a merge across columns, only one side token is copied, depending on
                        // direction, before the bottom token is overwritten below.
                        if (rightToLeft)
                        {
                            if (bb2[3] != "none")
                            {
                                bb1[3] = bb2[3];
                                bw1[3] = bw2[3];
                                bc1[3] = bc2[3];
                            }
                        }
                        else
                        {
                            if (bb1[1] != "none")
                            {
                                bb1[1] = bb2[1];
                                bw1[1] = bw2[1];
                                bc1[1] = bc2[1];
                            }
                        }
                       
                        bb1[2] = bb2[2];
                        bw1[2] = bw2[2];
                        bc1[2] = bc2[2];
                    }

                    // The edited token lists are joined back with single spaces, so the strings
                    // keep the same four-token layout.
                    firstCell.Style.BorderStyle = string.Join(" ", bb1);
                    firstCell.Style.BorderWidth = string.Join(" ", bw1);
                    firstCell.Style.BorderColor = string.Join(" ", bc1);
                }
            }
            return worksheet;
        }
        /// <summary>
        /// Compares the column letters of every cell with those of the first. B2 and B3 give true,
        /// while B2 and C2 give false.
        /// </summary>
        private static bool CellsAreInSameRow(List<ExcelRangeBase> excelRanges)
        {
            var firstRow = GetLetterOfCellAddress(excelRanges[0].Address);
            return excelRanges.All(row => GetLetterOfCellAddress(row.Address).Equals(firstRow));
        }
        /// <summary>
        /// Walks upward from the given cell's row in the same column and returns the nearest
        /// template cell found. If none is found, it returns the cell itself, for example row 2's
        /// entry when rows 3 and 4 of that column are absent.
        /// </summary>
        private static TableTemplateCell FindCellAdressBeforeMerge(List<TableTemplateCell> cells, ExcelRange cell)
        {
            var index = cells.FindIndex(i => i.Address.Equals(cell.Address));
            var rowNo = cells[index].Row;
            var colNo = cells[index].Col;

            for(int i = rowNo - 1; i > 0; i--)
            {
                if (cells.Any(c => c.Row == i && c.Col == colNo))
                {
                    return cells.FirstOrDefault(c => c.Row == i && c.Col == colNo);
                }
            }
            return cells[index];
        }
        /// <summary>
        /// Returns one space-separated token. solid none solid none with index 2 gives solid. The
        /// string must have more than index tokens.
        /// </summary>
        private static string SepereteStyleNameWords(string text,int index)
        {
            string[] parts = text.Split(' ');
            return parts[index];
        }
        /// <summary>
        /// Maps lower-cased EPPlus border style names to a CSS style and pixel width, so
        /// mediumdashdot gives dashed and 3px. Names not listed, including none, are returned
        /// unchanged with width "0", which callers turn into 0px in some slots.
        /// </summary>
        private static (string,string) ChangeBorderName(string style)
        {
            string width = "0";
            switch (style)
            {
                case "thin":
                    style = "solid";
                    width = "1px";
                    break;
                case "solid":
                    style = "solid";
                    width = "2px";
                    break;
                case "medium":
                    style = "solid";
                    width = "3px";
                    break;
                case "dotted":
                    style = "dotted";
                    width = "1px";
                    break;
                case "thindashed":
                case "thindashdot":
                case "thindashdotdot":
                    style = "dashed";
                    width = "1px";
                    break;
                case "dashed":
                case "dashdotdot":
                case "dashdot":
                    style = "dashed";
                    width = "1px";
                    break;
                case "mediumdashed":
                case "mediumdashdot":
                case "mediumdashdotdot":
                    style = "dashed";
                    width = "3px";
                    break;
                case "thindouble":
                    style = "double";
                    width = "2px";
                    break;
                case "double":
                    style = "double";
                    width = "3px";
                    break;               
                case "mediumdouble":
                    style = "double";
                    width = "4px";
                    break;
            }

            return (style, width);
        }
        /// <summary>
        /// Drops the first two characters, the alpha byte of the ARGB hex, and parses the rest as
        /// hex. The colour is then rebuilt as opaque RGB and rendered as lowercase HTML. FF1F4E79
        /// gives #1f4e79.
        /// </summary>
        private static string ConvertRgbToHex(string rgbColor)
        {
            System.Drawing.Color c = System.Drawing.Color.FromArgb(System.Convert.ToInt32(rgbColor.Substring(2), 16));
            return ColorTranslator.ToHtml(Color.FromArgb(Convert.ToInt32(c.R), Convert.ToInt32(c.G), Convert.ToInt32(c.B))).ToLower();
        }
        /// <summary>
        /// Gives the top-left template cell of each merged range its ColSpan and RowSpan. Every
        /// other covered cell is removed from the template list and from its report row in data.
        /// Merging B2:D3 gives B2 a ColSpan of 3 and a RowSpan of 2, and removes the other five
        /// cells.
        /// </summary>
        public static ExcelWorksheet ChangeMergedCells(this ExcelWorksheet worksheet, List<TableTemplateCell> cells, TableTemplateData data)
        {
            foreach (var mergedCell in worksheet.MergedCells)
            {
                var cell = worksheet.Cells[mergedCell];

                var colspan = cell.End.Column - cell.Start.Column + 1;
                var rowspan = cell.End.Row - cell.Start.Row + 1;

                foreach (var item in cell.ToList())
                {
                    if (cells.Any(c => c.Address.Equals(item.Address)))
                    {
                        int templateCellIndex = cells.FindIndex(c => c.Address == item.Address);
                        if (item.Address != cell.Start.Address)
                        {
                            if (templateCellIndex != -1)
                            {
                                var rowNo = cells[templateCellIndex].Row;
                                var colNo = cells[templateCellIndex].Col;

                                // The cell is removed from data.ReportRows before it leaves the
                                // list, while its row and column can still be read.
                                DeleteTableTemplateRow(rowNo, colNo, data);

                                cells.Remove(cells.Find(c => c.Address == item.Address));
                            }
                        }
                        else
                        {
                            if (templateCellIndex != -1)
                            {
                                cells[templateCellIndex].ColSpan = colspan;
                                cells[templateCellIndex].RowSpan = rowspan;
                            }
                        }
                    }
                }
            }
            return worksheet;
        }
        /// <summary>
        /// Appends the one-based numbers of hidden rows to data.HiddenRows. The loop runs from row
        /// 1 up to the number of rows in the used range.
        /// </summary>
        public static ExcelWorksheet CheckHiddenRows(this ExcelWorksheet worksheet,TableTemplateData data)
        {
            for (int i = 1; i <= worksheet.Dimension.Rows; i++)
            {
                if (worksheet.Row(i).Hidden)
                {
                    data.HiddenRows.Add(i);
                }
            }
            return worksheet;
        }
        /// <summary>
        /// Appends the one-based numbers of hidden columns to data.HiddenCols. The loop runs from
        /// column 1 up to the number of columns in the used range.
        /// </summary>
        public static ExcelWorksheet CheckHiddenCols(this ExcelWorksheet worksheet, TableTemplateData data)
        {
            for (int i = 1; i <= worksheet.Dimension.Columns; i++)
            {
                if (worksheet.Column(i).Hidden)
                {
                    data.HiddenCols.Add(i);
                }
            }
            return worksheet;
        }
        /// <summary>
        /// Finds the first report row whose RowNumber matches and removes the first cell in it with
        /// the given row and column. The search stops at that first matching row whether or not a
        /// cell was removed. If no row matches, nothing changes.
        /// </summary>
        private static void DeleteTableTemplateRow(int rowNo, int columnNo, TableTemplateData data)
        {
            int index = 0;
            foreach(var row in data.ReportRows)
            {
                if(row.RowNumber == rowNo)
                {
                    index = row.RowCells.FindIndex(r => r.Row.Equals(rowNo) && r.Col.Equals(columnNo));
                    if (index == -1)
                    {
                        break;
                    }
                    row.RowCells.RemoveAt(index);
                    break;                                 
                }
            }
        }
        /// <summary>
        /// Keeps only the header rows of the first worksheet, saves the file in place, and stores
        /// the column count and header row count on the model.
        /// </summary>
        public static TableTemplateAddModel ClearExcelFile(string path, TableTemplateAddModel model)
        {
            int headerRows = 0;
            int totalCols = 0;
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var worksheet = package.Workbook.Worksheets.First(); // EPPlus 4.5.3.3 counts sheets from 1: Worksheets[0]
                // Groups the existing cells of column A by whether their value is non-empty, with
                // a null value counting as empty, and takes the size of the first group. When A1
                // has a value and A1 to A3 are filled, headerRows is 3.
                headerRows = worksheet.Cells.Where(c =>c.Start.Column == 1 && c.End.Column == 1)
                                              .GroupBy(x => Convert.ToString(x.Value) != "")
                                              .Select(p => p.Count()).ToList()[0];
                totalCols = worksheet.Dimension.End.Column;
                // Rows are deleted from the bottom up, so removing a row never shifts the rows
                // still waiting to be deleted. Row 10 down to row 4 go when headerRows is 3.
                for (int i = worksheet.Dimension.End.Row; i > headerRows; i--)
                {
                    worksheet.DeleteRow(i);
                }
                package.Save();

            }
            model.DefaultColumnNumber = totalCols;
            model.DefaultRowNumber = headerRows;
            return model;
        }
        /// <summary>
        /// Reads the first sheet of an xlsx file into concepts, skipping row 0 and any row whose
        /// first column is blank. Each Id is the taxonomy and the element name joined by an
        /// underscore. Duplicate Ids are then removed. A ParentId is set only when exactly one
        /// concept's ElementName equals the concept's ParentName; with more than one candidate it
        /// stays unset, and execution pauses when a debugger is attached.
        /// </summary>
        public static List<XbrlConcept> ReadXbrlConceptsOfCbiFile(this string filePath)
        {
            var binaryReader = ReadExcelFile(FileUtility.ReadFileStream(File.ReadAllBytes(filePath)), FileType.Xlsx);
            if (binaryReader == null)
                return null;

            var dataSet = binaryReader.AsDataSet();

            List<XbrlConcept> concepts=new List<XbrlConcept>();
            var table = dataSet.Tables[0];

            for (var i = 1; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];

                var shortId=row[0].ToString();
                if (string.IsNullOrWhiteSpace(shortId))
                    continue;

                // there were weird characters in index 0 of the string
                var taxonomy = shortId.Substring(shortId.LastIndexOf("/", StringComparison.Ordinal) + 1);

                var elementName = row[1].ToString();
                var id = taxonomy + "_" + elementName;
                var parentElementName = row[3].ToString();

                XbrlConcept cc = new XbrlConcept
                {
                    Id = id,
                    ElementName = elementName,
                    ParentName = parentElementName,
                    Taxonomy = taxonomy
                };

                concepts.Add(cc);
            }

            concepts = concepts.DistinctBy(a => a.Id).ToList();

            foreach (var concept in concepts)
            {
                var parentMaybe = concepts.Where(a => a.ElementName == concept.ParentName).ToList();
                if (parentMaybe.Any())
                {
                    if (parentMaybe.Count == 1)
                        concept.ParentId = parentMaybe.FirstOrDefault().Id;
                    else if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }

            return concepts;
        }
        /// <summary>
        /// Enriches already-built concepts from a second sheet whose column 1 holds the full Id in
        /// the same taxonomy_element form. Rows with unknown Ids are skipped.
        /// </summary>
        public static void CompleteXbrlConceptsData(this string filePath, List<XbrlConcept> concepts)
        {
            var binaryReader = ReadExcelFile(FileUtility.ReadFileStream(File.ReadAllBytes(filePath)), FileType.Xlsx);
            if (binaryReader == null)
                return;
            
            var dataSet = binaryReader.AsDataSet();
            var table = dataSet.Tables[0];

            for (var i = 1; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];

                var id = row[1].ToString();

                var concept = concepts.FirstOrDefault(a => a.Id == id);
                if (concept != null)
                {
                    concept.StandardLabelEn = row[2].ToString();
                    concept.StandardLabelFa = row[3].ToString();

                    concept.DocumentationLabelEn = row[4].ToString();
                    concept.DocumentationLabelFa = row[5].ToString();
                    // The sheet must have at least 33 columns, because the attribute values are
                    // read from fixed positions 26 and 29 to 32.
                    concept.DataType = row[26].ToString();
                    concept.PeriodType = row[29].ToString();
                    concept.Balance = row[30].ToString();
                    concept.Abstract = row[31].ToString();
                    concept.Nullable = row[32].ToString();
                }
            }
        }

        public static BsonElement BuildPeriodIdElement(this int periodId)
        {
            // The element name is lower-cased, so it is stored as periodid.
            return new BsonElement("periodId".ToLower(), new BsonInt32(periodId));
        }

        /// <summary>
        /// Returns the enabled state by default. For ModeratorF the state is enabled only when
        /// field "1" exists and equals true, and for Tolerance only when field "11" does. A missing
        /// or non-true field gives Disable.
        /// </summary>
        public static BsonElement BuildStateTypeElement(this DynamicTableRole tableRole, BsonDocument record)
        {
            var stateTypeInt = (int) StateType.Enable;

            switch (tableRole)
            {
                case DynamicTableRole.ModeratorF:
                    var check1 = record.TryGetValue("1", out BsonValue value1x);
                    stateTypeInt = (int) (check1 && value1x == BsonBoolean.True
                        ? StateType.Enable
                        : StateType.Disable);
                    break;
                case DynamicTableRole.Tolerance:
                    var check = record.TryGetValue("11", out BsonValue value);
                    stateTypeInt = (int) (check && value == BsonBoolean.True
                        ? StateType.Enable
                        : StateType.Disable);
                    break;
            }

            return new BsonElement(DynamicTitles.StateType, stateTypeInt);
        }

    /// <summary>
    /// Writes the bytes to a temp .xlsx file, maps that file to a physical path, and copies the
    /// displayed text of the first sheet's used range into an untyped DataTable. A used range of
    /// B3:D5 gives a 3 by 3 table whose cell [0][0] holds B3.
    /// </summary>
    public static DataTable GetSheetTable(this byte[] file,string fileName )
        {
            var filePath = HostingEnvironment.MapPath(FileUtility.GenerateFile(file, "~/App_Data/Temp/",fileName + ".xlsx"));


            DataTable dataTable = new DataTable();

            using (var package = new ExcelPackage(new FileInfo(filePath)))
            {
                var currentSheet = package.Workbook.Worksheets.First();
                var workSheetDimension = currentSheet.Dimension;
                var cells=currentSheet.Cells.Worksheet.Cells.ToList();

                for (int i = 0; i < workSheetDimension.Rows; i++)
                {
                    // Rows are added before any columns exist. Adding the columns afterwards
                    // extends each existing row, so every [i][j] slot exists before the fill loop
                    // runs.
                    dataTable.Rows.Add();

                }
                for (int i = 0; i < workSheetDimension.Columns; i++)
                {
                    dataTable.Columns.Add();
                }


                for (int i = 0; i < workSheetDimension.Rows; i++)
                {
                    int rowIndes = i * workSheetDimension.Columns;
                    for (int j = 0; j < workSheetDimension.Columns; j++)
                    {
                        // The used range's start row and column offset the reads, so the table
                        // always begins at the first used cell rather than at A1.
                        dataTable.Rows[i][j] = currentSheet.Cells[workSheetDimension.Start.Row + i, workSheetDimension.Start.Column + j].Text;
                    }
                }
            }

            FileUtility.Delete("~/Files/" + fileName + ".xlsx");

            return dataTable;
        }
    }
}
