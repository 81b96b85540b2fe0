/*
 * Checks the calculator that evaluates template formula cells and node expressions, whose results
 * come back as strings with eleven decimal places.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Xunit;

namespace Domino.Tests.ViewModels
{
    public class TableTemplateCalculatorTests
    {
        /// <summary>
        /// Functions are evaluated before the arithmetic around them, including a unary minus, and
        /// a plain number returns null.
        /// </summary>
        [Theory]
        [InlineData("=sum(10,20)+5", "35.00000000000")]
        [InlineData("=AVG(2,4)*3", "9.00000000000")]
        [InlineData("=max(1,7)-min(3,2)", "5.00000000000")]
        [InlineData("=(1.5+2)*-4/8", "-1.75000000000")]
        [InlineData("=12", null)]
        public void FormulaCellsEvaluateFunctionsThenArithmetic(string formula, string expected)
        {
            Assert.Equal(expected, TableTemplateCalculator.CalculateFormula(formula));
        }

        [Fact]
        public void MappedNodesOfTheOtherAccountTypeAreSubtractedAndMissingNodesCountZero()
        {
            var values = new List<ReportTreeNode>
            {
                new ReportTreeNode { Id = 1, Value = "100", AccountType = AccountType.Debtor },
                new ReportTreeNode { Id = 2, Value = "30", AccountType = AccountType.Creditor }
            };

            // Node 1 is Debtor like the requested type and is added, node 2 is Creditor and is
            // subtracted, and node 9 is missing and counts as zero: 100 - 30 + 0 = 70. The
            // trailing plus does not spoil the result.
            var result = "[node:'1'] + [node:'2'] + [node:'9'] +".CalculateMappingFiscalValues(values, AccountType.Debtor);

            Assert.Equal("70.00000000000", result);
        }

        [Fact]
        public void NumeralCellsReplaceEachNodeByItsValue()
        {
            var values = new Dictionary<string, string> { { "'a'", "6" }, { "'b'", "-2" } };

            // Each node name is looked up in the map with its quotes: 6 / -2 = -3, and the
            // trailing operator is ignored.
            Assert.Equal("-3.00000000000", "[node:'a'] / [node:'b'] *".CalculateNumeralValues(values));
        }
    }
}
