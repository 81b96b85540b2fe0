/*
 * Round-trips Excel workbooks through the export and import code. Most tests build a request from
 * a report profile and export it with ExcelWriter into the temporary site. They then read the
 * bytes back and either import them with ExcelReader or open them with EPPlus to check layout and
 * protection. Sheets built by hand with Sheet cover rejected input, where the reader must name the
 * failing row in the error's key values. The TestSite made for each test supplies the folder that
 * exported paths map into, and Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.Excel;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.ViewModels;
using OfficeOpenXml;
using Xunit;
using ValueType = Domino.CommonResource.Enums.ValueType;

namespace Domino.Tests.FileIO
{
    [Collection(nameof(TestSite))]
    public sealed class ExcelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own site
        /// folder.
        /// </summary>
        private readonly TestSite site = new TestSite();

        public void Dispose() => site.Dispose();

        /// <summary>
        /// Cells take a one-based Order from their position, so Row("101", "صندوق") gives cells
        /// with Order 1 and 2 in that sequence.
        /// </summary>
        private static ReportRow Row(params object[] values) =>
            new ReportRow { Cells = values.Select((v, i) => new ReportCell { Order = i + 1, Value = v }).ToList() };

        private byte[] Export(ExcelRequestModel request)
        {
            // Any writer error fails the test here, so later assertions only run against a file
            // that was actually produced.
            var result = new ExcelWriter().GenerateExcel(request);
            Assert.Empty(result.Errors);
            // result.Model is a virtual path, and the site maps it to the file on disk.
            return File.ReadAllBytes(site.MapPath(result.Model));
        }

        /// <summary>
        /// Builds a bare sheet with no header row, unlike the exported ones.
        /// </summary>
        private static byte[] Sheet(params object[][] rows)
        {
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add("Sheet1");
                // The jagged array is zero-based and EPPlus cells are one-based, so rows[0][0]
                // lands in A1.
                for (var r = 0; r < rows.Length; r++)
                    for (var c = 0; c < rows[r].Length; c++)
                        sheet.Cells[r + 1, c + 1].Value = rows[r][c];
                return package.GetAsByteArray();
            }
        }

        [Fact]
        public void NodeValueTemplate_ExportedAndFilled_ImportsTheFilledValues_AndOnlyTheValueColumnIsEditable()
        {
            var profile = new NodeValueExcelProfile();
            var bytes = Export(new ExcelRequestModel
            {
                ExcelType = profile.ReportEntity,
                ReportColumns = profile.ReportColumns,
                ReportRows = { Row("101", "صندوق", "1500", "دارایی/صندوق"), Row("102", "بانک", "", "دارایی/بانک") },
                SheetName = "Tree"
            });

            // Row 102 has an empty value cell and does not come back, so "101=1500" is the single
            // imported entry.
            var rows = new ExcelReader().ImportNodeValues(bytes, FileType.Xlsx, ValueType.Numeral, out var error);

            Assert.Null(error);
            Assert.Equal(new[] { "101=1500" }, rows.Select(a => a.Code + "=" + a.Value));
            using (var package = new ExcelPackage(new MemoryStream(bytes)))
            {
                var sheet = package.Workbook.Worksheets.First();
                // Row 1 carries the profile's Persian column titles, so data rows start at row 2.
                Assert.Equal(profile.ReportColumns.Select(a => a.PersianName), Enumerable.Range(1, 4).Select(c => sheet.Cells[1, c].Text));
                Assert.True(sheet.Protection.IsProtected);
                Assert.True(sheet.View.RightToLeft);
                // The code cell stays locked while the third column is unlocked, so on the
                // protected sheet only values can be typed.
                Assert.True(sheet.Cells[2, 1].Style.Locked);
                Assert.False(sheet.Cells[2, 3].Style.Locked);
                // The fourth column's cell carries a comment.
                Assert.NotNull(sheet.Cells[2, 4].Comment);
            }
        }

        [Fact]
        public void WorksheetTrial_HasHeader_DataRows_AndAMergedTotalRow()
        {
            var profile = new WorksheetCompanyTrialExcelProfile();
            var bytes = Export(new ExcelRequestModel
            {
                ExcelType = profile.ReportEntity,
                ReportColumns = profile.ReportColumns,
                ReportRows = { Row("101", "صندوق", "1,000", "0"), Row("201", "حساب پرداختنی", "0", "1,000") },
                TotalSumRow = new ReportRow { Cells = { new ReportCell { Order = 3, Value = "1,000" }, new ReportCell { Order = 4, Value = "1,000" } } },
                SheetName = "Trial"
            });

            using (var package = new ExcelPackage(new MemoryStream(bytes)))
            {
                var sheet = package.Workbook.Worksheets.First();
                Assert.Equal(profile.ReportColumns.Select(a => a.PersianName), Enumerable.Range(1, 4).Select(c => sheet.Cells[1, c].Text));
                // The two data rows fill rows 2 and 3, so the total row is row 4.
                Assert.Equal("حساب پرداختنی", sheet.Cells[3, 2].Text);
                Assert.Equal("جمع کل", sheet.Cells[4, 1].Text);
                // The total's label is merged across the first two columns, and the sums sit under
                // columns 3 and 4 as given by their Order values.
                Assert.True(sheet.Cells[4, 1, 4, 2].Merge);
                Assert.Equal(new[] { "1,000", "1,000" }, new[] { sheet.Cells[4, 3].Text, sheet.Cells[4, 4].Text });
                // The header row gets a fixed height of 16.
                Assert.Equal(16, sheet.Row(1).Height);
            }
        }

        // The simple sheet has no header row and its data starts at row 2: lines are the sheet's row numbers.
        [Fact]
        public void BalanceSheet_ExportedSimple_ImportsBackRowByRow()
        {
            var profile = new BalanceSheetSimpleExcelProfile();
            var bytes = Export(new ExcelRequestModel
            {
                ExcelType = profile.ReportEntity,
                ReportColumns = profile.ReportColumns,
                ReportRows = { Row("101", "صندوق", "250", ""), Row("201", "سرمایه", "", "250") },
                SheetName = "Balance"
            });

            // The reader returns a tuple: Item1 holds the parsed rows and Item2 the error, and
            // only one of them is set in these tests.
            var result = new ExcelReader().ImportBalanceSheetFromExcel(new MemoryStream(bytes), FileType.Xlsx);

            Assert.Null(result.Item2);
            // Empty debtor or creditor cells read back as 0.
            Assert.Equal(new[] { "2:101|صندوق|250|0", "3:201|سرمایه|0|250" },
                result.Item1.Select(a => $"{a.Line}:{a.Code}|{a.Title}|{a.Debtor}|{a.Creditor}"));
        }

        [Fact]
        public void BalanceSheet_WithTooFewColumns_IsRejectedAtTheFirstRow()
        {
            // A single row of three cells is too narrow for a balance sheet, so import stops at
            // row 1 and returns no rows.
            var result = new ExcelReader().ImportBalanceSheetFromExcel(new MemoryStream(Sheet(new object[] { "101", "صندوق", 10 })), FileType.Xlsx);

            Assert.Null(result.Item1);
            Assert.Equal(ErrorCodes.FileColumnsNotComplete, result.Item2.Code);
            Assert.Equal("1", result.Item2.KeyValues.Single(a => a.Key == "row").Value);
        }

        [Theory]
        [InlineData("10A", "5", ValueType.Numeral, "NonDigitIsInCode")]
        [InlineData("101", "abc", ValueType.Numeral, "DecimalNotAllowed")]
        [InlineData("101", "12x", ValueType.NumbericText, "NonDigitCharacterInValue")]
        public void NodeValues_WithABadRow_AreRejectedWithTheRowNumber(string code, string value, ValueType valueType, string expectedCode)
        {
            // The first row is valid, so the error has to name row 2. Each case breaks a different
            // check in that row: a letter in the code, a non-numeric Numeral value, or a letter in
            // a NumbericText value.
            var bytes = Sheet(new object[] { "100", "ردیف درست", "1" }, new object[] { code, "ردیف بد", value });

            new ExcelReader().ImportNodeValues(bytes, FileType.Xlsx, valueType, out var error);

            // The expected constant is looked up on ErrorCodes by its field name through
            // reflection.
            Assert.Equal(typeof(ErrorCodes).GetField(expectedCode).GetValue(null), error.Code);
            Assert.Equal("2", error.KeyValues.Single(a => a.Key == "row").Value);
        }
    }
}
