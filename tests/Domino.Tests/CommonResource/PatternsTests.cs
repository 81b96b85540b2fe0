/*
 * Checks the regular expressions in Domino.CommonResource.Patterns against sample inputs: node
 * formulas, tree-node references in report cells, mapping-rule conditions, enum and date formats
 * of dynamic table columns, and IP addresses or ranges.
 */
using System.Text.RegularExpressions;
using Domino.CommonResource.Patterns;
using Xunit;

namespace Domino.Tests.CommonResource
{
    public class PatternsTests
    {
        [Theory]
        [InlineData("F12", true)]
        [InlineData("F12$", true)]
        [InlineData("F", false)]
        [InlineData("F12+F13", false)]
        public void JustNodeFormulaAcceptsOneNodeCode(string formula, bool expected)
        {
            // IsMatch accepts a match anywhere in the input, so "F12+F13" failing shows that
            // JustNodeFormula anchors itself to the whole input.
            Assert.Equal(expected, Regex.IsMatch(formula, FormulaGeneratorPatterns.JustNodeFormula));
        }

        [Fact]
        public void TreeNodePatternFindsEveryNodeOfAReportCell()
        {
            // Only bracketed [node:'n'] tokens count, so the plain 2 is not a match; matches come
            // back in text order.
            var matches = Regex.Matches("[node:'12'] + [node:'7'] * 2", ReportGeneratorPatterns.TreeNodePattern);

            Assert.Equal(2, matches.Count);
            Assert.Equal("[node:'12']", matches[0].Value);
        }

        [Theory]
        [InlineData("c(101),lg(3)~Variantb", true)]
        [InlineData("c(101)", true)]
        [InlineData("x(101)", false)]
        public void MappingRuleConditionAggregation(string rule, bool expected)
        {
            // The rule is run with IgnoreCase, so "x(101)" fails on its prefix letter, not on its
            // case.
            Assert.Equal(expected, Regex.IsMatch(rule, MappingRulePatterns.ConditionAggregation, RegexOptions.IgnoreCase));
        }

        [Theory]
        [InlineData("IntEnum(a,b)", true)]
        [InlineData("StrEnumList(a,b)", true)]
        [InlineData("Enum(a,b)", false)]
        public void EnumFormatOfDynamicTableColumns(string format, bool expected)
        {
            Assert.Equal(expected, Regex.IsMatch(format, DynamicTablesPatterns.AcceptableEnumFormat));
        }

        [Theory]
        [InlineData("MM/dd/yyyy", true)]
        [InlineData("dd/MM/yyyy-MMMM", true)]
        [InlineData("hh:mm", false)]
        public void DateFormatOfDynamicTableColumns(string format, bool expected)
        {
            Assert.Equal(expected, Regex.IsMatch(format, DynamicTablesPatterns.AcceptableDateFormat, RegexOptions.IgnoreCase));
        }

        [Theory]
        [InlineData("10.0.0.1", true)]
        [InlineData("10.0.0.0/24", true)]
        [InlineData("localhost", false)]
        public void IpPatternAcceptsAddressesAndRanges(string ip, bool expected)
        {
            // The pattern is wrapped in ^ and $ here so the whole string, not just part of it,
            // must be an address or a range.
            Assert.Equal(expected, Regex.IsMatch(ip, "^" + GeneralPatterns.IpPattern + "$"));
        }
    }
}
