using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.ServiceLayer.Reports
{
    /// <summary>How a report template cell is read (node, link, function, text ...), which decides how it is calculated.</summary>
    public class ReportCellTests
    {
        /// <summary>
        /// Text with an empty value is Text. A value is read by its form: "[node:...]", "linked", a
        /// leading "=", or "Convert".
        /// </summary>
        [Theory]
        [InlineData("", "", CellValueType.Empty)]
        [InlineData("عنوان", "", CellValueType.Text)]
        [InlineData("", "[node:'1101']", CellValueType.Tree)]
        [InlineData("", "linked", CellValueType.Linked)]
        [InlineData("", "=sum(A1,A2)", CellValueType.Function)]
        [InlineData("", "Convert", CellValueType.Consolidated)]
        public void CellValueDecidesItsType(string text, string value, CellValueType expected)
        {
            var cell = new TableTemplateCell { Text = text, Value = value };
            Assert.Equal(expected, cell.GetValueType());
        }
    }
}
