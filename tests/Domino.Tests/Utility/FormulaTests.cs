/*
 * Checks the parsers that pull parts out of formula text. These cover node references in square
 * brackets, their dash-separated details, ownership phrases in parentheses, numbered table
 * columns, and table-typed sub-formulas in braces. Results pair each exact matched phrase with its
 * parsed parts.
 */
using System;
using System.Linq;
using Domino.Utility.Helper;
using Xunit;

namespace Domino.Tests.Utility
{
    public class FormulaTests
    {
        /// <summary>
        /// Two node references, the second with a company part that starts with a tilde, followed
        /// by one ownership phrase; shared by the detail and ownership tests.
        /// </summary>
        private const string GroupFormula = "([node:1101-12-FinalValue] + [node:1102-~5-BaseValue]) * (%12-D-15)";

        [Fact]
        public void ExtractCodesKeepsEachNodePhraseWithItsCode()
        {
            var codes = "[node:1101] - [node:2201] * 2".ExtractCodes();

            // Keys keep the whole bracketed phrase and values keep only the code, in order of
            // appearance.
            Assert.Equal(new[] { "[node:1101]", "[node:2201]" }, codes.Select(c => c.Key));
            Assert.Equal(new[] { "1101", "2201" }, codes.Select(c => c.Value));
        }

        [Fact]
        public void ExtractCodeDetailsSplitsCodeCompanyAndValueSource()
        {
            var details = GroupFormula.ExtractCodeDetails();

            Assert.Equal(2, details.Count);
            // The three dash-separated parts come back in order: code, company part and value
            // source.
            Assert.Equal(new[] { "1102", "~5", "BaseValue" }, details[1].Value);
            Assert.Equal("[node:1102-~5-BaseValue]", details[1].Key);
        }

        [Fact]
        public void ExtractOwnershipsReadsOwnerTypeAndAffiliate()
        {
            var ownership = GroupFormula.ExtractOwnerships().Single();

            Assert.Equal("(%12-D-15)", ownership.Key);
            // The percentage, the letter D read as DirectOwnerShip, and the affiliate number.
            Assert.Equal(Tuple.Create(12, "DirectOwnerShip", 15), ownership.Value);
        }

        [Fact]
        public void TableColumnsAreDistinctColumnOrders()
        {
            // The repeated column 20 appears once, and first-seen order is kept.
            var columns = FormulaExtractor.ExtractTableColumns("[20]+[2]-[20]/[3]");

            Assert.Equal(new[] { 20, 2, 3 }, columns.Select(c => c.Value));
        }

        /// <summary>
        /// A formula belongs to a category when it is written as that category's bracketed number
        /// followed by braces. A bare node reference has no category.
        /// </summary>
        [Theory]
        [InlineData("[2]{[node:1101]+[node:1102]}", 2, true)]
        [InlineData("[1]{[node:1101]}", 2, false)]
        [InlineData("[node:1101]", 2, false)]
        public void FormulaCategoryIsItsTableType(string formula, int category, bool expected)
        {
            Assert.Equal(expected, FormulaExtractor.IsFormulaCategory(formula, category));
        }

        [Fact]
        public void ExtractFormulasFindsEachFormulaOfAConditionPhrase()
        {
            // Comparison operators and bare column references outside braces are skipped, and each
            // [n]{...} block is returned whole.
            var formulas = FormulaExtractor.ExtractFormulas("[3] > [2]{[node:1101]*2} && [4] == [1]{[5]}");

            Assert.Equal(new[] { "[2]{[node:1101]*2}", "[1]{[5]}" }, formulas);
        }

        /// <summary>
        /// Null and empty text fail both validity checks.
        /// </summary>
        [Theory]
        [InlineData(null, false)]
        [InlineData("", false)]
        public void EmptyFormulaIsNotValid(string formula, bool expected)
        {
            Assert.Equal(expected, formula.IsValidFormula(false));
            Assert.Equal(expected, formula.IsValidFormulaForDynamicItems());
        }
    }
}
