/*
 * Turns uploaded spreadsheets into application models, reading only the first worksheet of each
 * workbook. Report templates go through EPPlus. Balance sheets, node values and table schemes go
 * through the ExcelDataReader DataSet that ExcelReaderHelper.ReadExcelFile returns. XBRL concepts
 * come from two fixed files on the server. Problems come back as an ErrorMessage with an
 * ErrorCodes value and, where it helps, a "row", "col" or "name" key. The class keeps no fields,
 * so its methods share no state and can be called in any order.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.FileIO.Utility;
using Domino.ViewModels;
using ExcelDataReader;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Domino.Utility.Extensions;
using System.Text.RegularExpressions;
using ValueType = Domino.CommonResource.Enums.ValueType;
using TableEnums = Domino.CommonResource.Enums.TableEnums;

namespace Domino.FileIO.Excel
{
    public class ExcelReader : IExcelReader
    {
        #region Import Custom Report Template
        /// <summary>
        /// Returns null on success and an ErrorMessage otherwise, so callers must test for null
        /// rather than for an error code. Any exception thrown on the way becomes
        /// InvalidCustomReportInfo. Since the only return value is an error, whatever the template
        /// gains here reaches the caller through objects reachable from data.
        /// </summary>
        public ErrorMessage ImportReportTemplate(byte[] file, FileType fileType, TableTemplateData data)
        {
            var error = new ErrorMessage();
            try
            {
                // EPPlus opens only the xlsx format, so an xls upload is converted in memory
                // before it is wrapped in a stream.
                if (fileType == FileType.Xls)
                {
                    file = ExcelReaderHelper.ConvertXlsToXlsx(file);
                }
                var fileStream = FileUtility.ReadFileStream(file);

                var colsWidth = data.ColsWidth;
                var reportRows = data.ReportRows.ToList();
                List<TableTemplateCell> rowCells = data.ReportRows.SelectMany(a => a.RowCells)?.ToList();

                using (ExcelPackage package = new ExcelPackage(fileStream))
                {
                    var worksheet = package.Workbook.Worksheets.First(); // EPPlus 4.5.3.3 counts sheets from 1: Worksheets[0]
                    package.Workbook.Calculate();

                    // Dimension is null when the sheet has no used cells.
                    if (worksheet.Dimension == null)
                    {
                        error.Code = ErrorCodes.ExcelCellsFileAreEmpty;
                        return error;
                    }

                    // Clamps the work area to the smaller of the template size and the sheet's
                    // used range. For example, a template of 20 rows over a sheet whose last used
                    // row is 12 gives maxRows = 12.
                    var maxRows = (data.Rows < worksheet.Dimension.End.Row) ? data.Rows : worksheet.Dimension.End.Row;
                    var maxCols = (data.Cols < worksheet.Dimension.End.Column) ? data.Cols : worksheet.Dimension.End.Column;

                    // Each helper returns the worksheet it was given and the variable is
                    // reassigned. Sizes and hidden rows and columns are applied first, then cell
                    // styles, then merged-cell handling, and the data fill comes last, after the
                    // layout steps.
                    worksheet = ExcelReaderHelper.SetColumnsWidth(worksheet, colsWidth, maxCols);
                    worksheet = ExcelReaderHelper.SetRowsHeight(worksheet, reportRows, maxRows);
                    worksheet = ExcelReaderHelper.CheckHiddenRows(worksheet, data);
                    worksheet = ExcelReaderHelper.CheckHiddenCols(worksheet, data);
                    worksheet = ExcelReaderHelper.SetCellsStyle(worksheet, rowCells, maxCols, maxRows, data.Cols, worksheet.View.RightToLeft);
                    worksheet = ExcelReaderHelper.CheckMergedCellsStyle(worksheet, rowCells, worksheet.View.RightToLeft);
                    worksheet = ExcelReaderHelper.ChangeMergedCells(worksheet, rowCells, data);
                    ExcelReaderHelper.TableTemplateFillData(worksheet, rowCells, maxCols, maxRows, data.Cols);

                    return null;
                }
            }
            catch (Exception)
            {
                error.Code = ErrorCodes.InvalidCustomReportInfo;
                return error;
            }
        }
        #endregion

        #region Import Balance Data To Database
        /// <summary>
        /// Only Xls and Xlsx are handled; any other type yields a tuple whose list and error are
        /// both null.
        /// </summary>
        public Tuple<List<BalanceDataTemp>, ErrorMessage> ImportBalanceSheetFromExcel(Stream fileStream, FileType fileType)
        {
            if (fileType == FileType.Xls
                || fileType == FileType.Xlsx)
                return ImportBalanceSheetFromXls(fileStream, fileType);
            return new Tuple<List<BalanceDataTemp>, ErrorMessage>(null, null);
        }

        /// <summary>
        /// Despite the name, this serves both Xls and Xlsx, because ReadExcelFile receives the file
        /// type. If no reader is produced, it returns a null tuple rather than a tuple holding an
        /// error.
        /// </summary>
        private Tuple<List<BalanceDataTemp>, ErrorMessage> ImportBalanceSheetFromXls(Stream fileStream, FileType fileType)
        {
            var balanceData = new List<BalanceDataTemp>();
            int index = 1;
            var excelReader = ExcelReaderHelper.ReadExcelFile(fileStream, fileType);
            if (excelReader == null)
                return null;
            var dataRows = excelReader.AsDataSet().Tables[0].Rows;
            foreach (DataRow row in dataRows)
            {
                // All rows of one DataTable share the same ItemArray length. This test therefore
                // settles on the first row whether the sheet has at least four columns; if not, it
                // reports FileColumnsNotComplete with row 1.
                if (row.ItemArray.Length >= 4)
                {
                    var count = row.ItemArray.Count(a => !string.IsNullOrEmpty(a.ToString()));
                    if (count > 0)
                    {
                        balanceData.Add(new BalanceDataTemp
                        {
                            Code = row[0].ToString().ClearInput(),
                            Title = row[1].ToString().ClearInput(),
                            Debtor = !string.IsNullOrEmpty(row[2].ToString()) ? row[2].ToString() : "0",
                            Creditor = !string.IsNullOrEmpty(row[3].ToString()) ? row[3].ToString() : "0",
                            Line = index,
                        });
                    }
                }
                else
                {
                    var error = new ErrorMessage(ErrorCodes.FileColumnsNotComplete, new KeyValuePair
                    {
                        Key = "row",
                        Value = index.ToString(),
                    });
                    return new Tuple<List<BalanceDataTemp>, ErrorMessage>(null, error);
                }
                index++;
            }
            return new Tuple<List<BalanceDataTemp>, ErrorMessage>(balanceData, null);
        }

        /// <summary>
        /// An EPPlus-based variant of the same import. Rows with an empty first cell, or with the
        /// exact header text in the first cell, are skipped. Unlike the DataSet path, its index
        /// counts only the rows it keeps.
        /// </summary>
        private Tuple<List<BalanceDataTemp>, ErrorMessage> ImportBalanceSheetFromXlsx(Stream fileStream)
        {
            var balanceData = new List<BalanceDataTemp>();
            int index = 1;
            using (ExcelPackage package = new ExcelPackage(fileStream))
            {
                var worksheet = package.Workbook.Worksheets.First(); // EPPlus 4.5.3.3 counts sheets from 1: Worksheets[0]

                // The column check happens once for the whole sheet, so the reported row is always
                // 1.
                if (worksheet.Dimension.Columns < 4)
                {
                    var error = new ErrorMessage(ErrorCodes.FileColumnsNotComplete, new KeyValuePair
                    {
                        Key = "row",
                        Value = index.ToString(),
                    });
                    return new Tuple<List<BalanceDataTemp>, ErrorMessage>(null, error);
                }
                for (int i = worksheet.Dimension.Start.Row; i <= worksheet.Dimension.End.Row; i++)
                {
                    if (worksheet.Cells[i, 1].Value == null)
                        continue;
                    if (worksheet.Cells[i, 1].Value.ToString() == "کد")
                        continue;
                    var balanceDataTemp = new BalanceDataTemp
                    {
                        Code = worksheet.Cells[i, 1].Value.ToString().ClearInput(),
                        Title = worksheet.Cells[i, 2].Value.ToString().ClearInput(),
                        Debtor = !string.IsNullOrEmpty(worksheet.Cells[i, 3].Value?.ToString())
                            ? worksheet.Cells[i, 3].Value.ToString()
                            : "0",
                        Creditor = !string.IsNullOrEmpty(worksheet.Cells[i, 4].Value?.ToString())
                            ? worksheet.Cells[i, 4].Value.ToString()
                            : "0",
                        Line = index,
                    };
                    balanceData.Add(balanceDataTemp);
                    index++;
                }
            }
            return new Tuple<List<BalanceDataTemp>, ErrorMessage>(balanceData, null);
        }
        #endregion

        #region Import Node Values To Database
        /// <summary>
        /// Reads code and value pairs from the first three columns and validates each value against
        /// treeValueType. The first failing row stops the import; the rows gathered so far are
        /// returned and error names that row. On full success error is set to null. If no reader
        /// could be created, an empty list comes back with a fresh ErrorMessage whose Code was
        /// never assigned.
        /// </summary>
        public List<NodeExcelRow> ImportNodeValues(byte[] file, FileType fileType, ValueType treeValueType, out ErrorMessage error)
        {
            error = new ErrorMessage();
            var nodeValues = new List<NodeExcelRow>();

            var fileStream = FileUtility.ReadFileStream(file);

            var excelReader = ExcelReaderHelper.ReadExcelFile(fileStream, fileType);
            if (excelReader == null)
                return nodeValues;
            // row is the 1-based sheet row reported in errors. It advances on every path through
            // the loop, including skipped header, blank and valueless rows.
            int row = 1;

            var dataRows = excelReader.AsDataSet().Tables[0].Rows;
            foreach (DataRow dRow in dataRows)
            {
                if (dRow.ItemArray.Length >= 3)
                {
                    // Any row whose cleaned first cell contains the header text is treated as a
                    // header and skipped. This is a substring test, not an exact match.
                    if (dRow[0].ToString().ClearInput().Contains("کد"))
                    {
                        row++;
                        continue;
                    }
                    var count = dRow.ItemArray.Count(a => !string.IsNullOrEmpty(a.ToString()));
                    if (count > 0)
                    {
                        // The code column is checked against
                        // GeneralPatterns.UnsignedIntNumberPattern before any value handling.
                        if (!Regex.IsMatch(dRow[0].ToString(), GeneralPatterns.UnsignedIntNumberPattern))
                        {
                            error.Code = ErrorCodes.NonDigitIsInCode;
                            error.KeyValues.Add(new KeyValuePair { Key = "row", Value = row.ToString() });
                            return nodeValues;
                        }

                        // Rows with a code but no value are silently skipped rather than reported.
                        var value = dRow[2].ToString().ClearInput();
                        if (string.IsNullOrEmpty(value))
                        {
                            row++;
                            continue;
                        }
                        decimal dValue = 0;
                        switch (treeValueType)
                        {
                            case ValueType.Numeral:
                                // Thousands separators are dropped before the pattern check, so
                                // "1,250" is tested and parsed as "1250".
                                value = string.IsNullOrEmpty(value) ? "0" : value.Replace(",", string.Empty);
                                if (!Regex.IsMatch(value, GeneralPatterns.IntNumberPattern))
                                {
                                    error.Code = ErrorCodes.DecimalNotAllowed;
                                    error.KeyValues.Add(new KeyValuePair { Key = "row", Value = row.ToString() });
                                    return nodeValues;
                                }

                                // This parse uses the current culture with default integer styles.
                                // A digit string too large for decimal fails here and is reported
                                // as out of range.
                                if (!decimal.TryParse(value, out dValue))
                                {
                                    error.Code = ErrorCodes.OutOfRangeValue;
                                    error.KeyValues.Add(new KeyValuePair { Key = "row", Value = row.ToString() });
                                    return nodeValues;
                                }
                                break;
                            case ValueType.NumbericText:
                                value = string.IsNullOrEmpty(value) ? "0" : value;
                                // These styles accept signs, a decimal point, thousands separators
                                // and exponents under the invariant culture. For example,
                                // "1,234.5" parses to 1234.5 and "1.5E3" to 1500.
                                var parseStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                                 NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                                                 NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                                 NumberStyles.AllowExponent;
                                if (!decimal.TryParse(value, parseStyle, CultureInfo.InvariantCulture, out dValue))
                                {
                                    error.Code = ErrorCodes.NonDigitCharacterInValue;
                                    error.KeyValues.Add(new KeyValuePair { Key = "row", Value = row.ToString() });
                                    return nodeValues;
                                }
                                // Counts the raw characters before the first '.', commas and sign
                                // included. "123456789012345678901.5" has 21 there and is
                                // rejected. A value written with an exponent and no point is
                                // measured as a whole string.
                                if (!string.IsNullOrWhiteSpace(value) && value.Split('.').Length > 0 && value.Split('.')[0].Length > 20)
                                {
                                    error.Code = ErrorCodes.OverflowNumeralNodeValue;
                                    error.KeyValues.Add(new KeyValuePair { Key = "row", Value = row.ToString() });
                                    return nodeValues;
                                }
                                break;
                            case ValueType.Text:
                                // The length limit applies to the raw cell text, before
                                // ClearInput.
                                if (dRow[2].ToString().Length > 255)
                                {
                                    error.Code = ErrorCodes.TooCharactersInValue;
                                    error.KeyValues.Add(new KeyValuePair { Key = "row", Value = row.ToString() });
                                    return nodeValues;
                                }
                                break;
                        }
                        nodeValues.Add(new NodeExcelRow
                        {
                            Code = dRow[0].ToString().ClearInput(),
                            Value = (treeValueType == ValueType.Text) ? value : dValue.ToString(),
                        });
                    }
                }
                else
                {
                    error.Code = ErrorCodes.ExcelColumnsNotComplete;
                    error.KeyValues.Add(new KeyValuePair { Key = "row", Value = row.ToString() });
                    return nodeValues;
                }
                row++;
            }
            error = null;
            return nodeValues;
        }
        #endregion

        #region Import Dynamic Table Scheme
        /// <summary>
        /// Reads a table definition laid out column by column. Row 0 holds field names, row 1
        /// types, row 2 formats (needed only for Date, Time and Numeral), and row 3, when present,
        /// index settings. The table name is taken from the sheet's DataTable name. The first
        /// failing check returns null with that check's ErrorMessage. A missing reader also returns
        /// null, but with an ErrorMessage that has no code.
        /// </summary>
        public TableViewModel ImportDynamicTableScheme(UploadFileModel model, out ErrorMessage error)
        {
            error = new ErrorMessage();
            var fileStream = FileUtility.ReadFileStream(model.FileBytes);
            var excelReader = ExcelReaderHelper.ReadExcelFile(fileStream, model.FileType);

            if (excelReader == null)
                return null;

            var sheetTable = excelReader.AsDataSet().Tables[0];
            if (sheetTable.Rows.Count < 2)
            {
                error.Code = ErrorCodes.SchemeFileShouldHaveAtLeastTwoRows;
                return null;
            }

            var table = new TableViewModel
            {
                Name = sheetTable.TableName.ClearInput(),
            };

            // Each column becomes one field with a 1-based Order. Columns are processed left to
            // right, and the first problem stops the scan.
            for (int i = 0; i < sheetTable.Columns.Count; i++)
            {
                var fieldName = sheetTable.Rows[0][i].ToString();
                var field = new FieldViewModel
                {
                    Order = (i + 1),
                };
                // The table passed here holds only the fields of earlier columns, since the
                // current field is added at the end of the iteration.
                var checkNameResult = field.CheckColumnName(fieldName, i + 1, table);
                if (checkNameResult != null)
                {
                    error = checkNameResult;
                    return null;
                }

                var fieldTypeString = sheetTable.Rows[1][i].ToString();
                // CheckColumnType is expected to set field.DataType, which the switch below reads.
                var checkTypeResult = field.CheckColumnType(fieldTypeString, i + 1);
                if (checkTypeResult != null)
                {
                    error = checkTypeResult;
                    return null;
                }
                switch (field.DataType)
                {
                    case TableEnums.DataType.Date:
                    case TableEnums.DataType.Time:
                    case TableEnums.DataType.Numeral:
                        {
                            if (sheetTable.Rows.Count < 3)
                            {
                                error.Code = ErrorCodes.SchemeColumnNeedsDataFormat;
                                error.KeyValues.Add(new KeyValuePair { Key = "col", Value = (i + 1).ToString() });
                            }
                            else
                            {
                                var fieldFormat = sheetTable.Rows[2][i].ToString();
                                var checkFormatResult = field.CheckColumnFormat(fieldFormat, i + 1);
                                if (checkFormatResult != null)
                                {
                                    error = checkFormatResult;
                                    return null;
                                }
                            }
                        }
                        break;
                }
                // The fourth row is optional; without it, CheckColumnIndex is not called for any
                // column.
                if (sheetTable.Rows.Count >= 4)
                {
                    var fieldIndex = sheetTable.Rows[3][i].ToString();
                    var checkIsPrimaryResult = field.CheckColumnIndex(fieldIndex, i + 1);
                    if (checkIsPrimaryResult != null)
                    {
                        error = checkIsPrimaryResult;
                        return null;
                    }
                }

                table.Fields.Add(field);
            }
            return table;
        }

        #endregion

        #region Xbrl

        /// <summary>
        /// Both workbooks must exist before either is read. A missing one is reported as
        /// SpecificFileNotFound with its file name under the "name" key.
        /// </summary>
        public List<XbrlConcept> ReadXbrlConcepts(out ErrorMessage error)
        {
            error = null;
            var xlsxFilePath = "~/Files/Xbrl/Presentation_Useful_Columns.xlsx";
            var xlsxFilePath2 = "~/Files/Xbrl/Elements.xlsx";
            // MapPath resolves the application-relative paths against the hosting web application,
            // and can return null when no ASP.NET host is running. The null check below covers
            // that case.
            var fullPath = HostingEnvironment.MapPath(xlsxFilePath);
            var fullPath2 = HostingEnvironment.MapPath(xlsxFilePath2);

            if (string.IsNullOrWhiteSpace(fullPath) || !File.Exists(fullPath))
            {
                error = new ErrorMessage
                {
                    Code = ErrorCodes.SpecificFileNotFound,
                };
                error.KeyValues.Add(new KeyValuePair
                {
                    Key = "name",
                    Value = "Presentation_Useful_Columns.xlsx",
                });
                return null;
            }
            if (string.IsNullOrWhiteSpace(fullPath2) || !File.Exists(fullPath2))
            {
                error = new ErrorMessage
                {
                    Code = ErrorCodes.SpecificFileNotFound,
                };
                error.KeyValues.Add(new KeyValuePair
                {
                    Key = "name",
                    Value = "Elements.xlsx",
                });
                return null;
            }
            // The first workbook produces the concept list. The second is then read only for its
            // effect on that list, since the call's result is not used.
            var concepts = ExcelReaderHelper.ReadXbrlConceptsOfCbiFile(fullPath);
            ExcelReaderHelper.CompleteXbrlConceptsData(fullPath2, concepts);
            return concepts;
        }

        #endregion
    }
}
