/*
 * Holds the message keys and an amount format used when reading balance sheets, plus CsvReader.
 * CsvReader reads a CSV stream line by line, splits each line with SplitLine, skips blank and
 * header lines, and turns the first four cells of each other line into a BalanceDataTemp. It
 * returns either the rows or an error, never both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Domino.CommonResource.Constants;
using Domino.Utility.Extensions;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// کلیدهای مقادیر پیام های خطای خواندن تراز
    /// </summary>
    public static class Constant
    {
        public const string LineErrorField = "LineErrorField";
        public const string DiffTransaction = "DiffTransaction";
        public const string AccountType = "AccountType";
    }

    /// <summary>
    /// کلیدهای عمومی مقادیر پیام های خطا
    /// </summary>
    public static class GeneralKeys
    {
        public const string Code = "Code";
    }

    /// <summary>
    /// قالب های نمایش مقادیر
    /// </summary>
    public static class ApplicationData
    {
        /// <summary>
        /// قالب مبلغ با جداکننده هزارگان
        /// </summary>
        public const string AmountFormat = "#,##0.##";
    }

    /// <summary>
    /// خواندن تراز از پرونده CSV: ستون های کد، عنوان، بدهکار و بستانکار (همان ستون های پرونده اکسل تراز)
    /// </summary>
    public static class CsvReader
    {
        /// <summary>
        /// index counts every physical line from 1, including skipped ones, so Line and the error
        /// row refer to the line number in the file. Disposing the reader also disposes fileStream.
        /// </summary>
        public static Tuple<List<BalanceDataTemp>, ErrorMessage> ImportBalanceSheetFromCsv(Stream fileStream)
        {
            var balanceData = new List<BalanceDataTemp>();
            int index = 1;
            // The final argument lets a byte-order mark override UTF-8.
            using (var reader = new StreamReader(fileStream, Encoding.UTF8, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var cells = SplitLine(line);
                    // cells[0] always exists, because SplitLine returns at least one cell. A
                    // header is recognised only by the trimmed first cell "کد".
                    if (cells.All(string.IsNullOrWhiteSpace) || cells[0].Trim() == "کد")
                    {
                        index++;
                        continue;
                    }

                    if (cells.Count < 4)
                    {
                        var error = new ErrorMessage(ErrorCodes.FileColumnsNotComplete, new KeyValuePair
                        {
                            Key = "row",
                            Value = index.ToString(),
                        });
                        return new Tuple<List<BalanceDataTemp>, ErrorMessage>(null, error);
                    }

                    balanceData.Add(new BalanceDataTemp
                    {
                        Code = cells[0].ClearInput(),
                        Title = cells[1].ClearInput(),
                        Debtor = !string.IsNullOrWhiteSpace(cells[2]) ? cells[2].Trim() : "0",
                        Creditor = !string.IsNullOrWhiteSpace(cells[3]) ? cells[3].Trim() : "0",
                        Line = index,
                    });
                    index++;
                }
            }

            return new Tuple<List<BalanceDataTemp>, ErrorMessage>(balanceData, null);
        }

        /// <summary>
        /// جدا کردن خانه های یک سطر با ویرگول (خانه های درون نقل قول دوتایی می توانند ویرگول داشته باشند)
        /// </summary>
        private static List<string> SplitLine(string line)
        {
            // Splits on commas that are outside double quotes. Quote marks themselves are dropped,
            // and a doubled quote inside a quoted cell becomes one literal quote. For example,
            // "a,b",c gives the cells a,b and c. A trailing comma adds an empty last cell.
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char character = line[i];
                if (character == '"')
                {
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                }
                else if (character == ',' && !quoted)
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else
                {
                    cell.Append(character);
                }
            }

            cells.Add(cell.ToString());
            return cells;
        }
    }
}
