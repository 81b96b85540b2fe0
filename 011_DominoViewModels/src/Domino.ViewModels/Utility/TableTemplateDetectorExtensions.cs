/*
 * Classifies a single expression string by testing it against a regex pattern for each category,
 * mostly taken from the report-generator pattern sets. Each method is an independent predicate
 * with no shared state, so callers can test them in any order. A string can satisfy more than one:
 * anything IsCustomSumFunction accepts also passes IsFunction.
 */
using Domino.CommonResource.Patterns;
using Domino.Utility.Helper;

namespace Domino.ViewModels.Utility
{
    public static class TableTemplateDetectorExtensions
    {
        /// <summary>
        /// Each predicate passes the whole expression and one pattern to RegexHandler.IsMatch;
        /// whether a match must cover the whole string depends on the anchors in that pattern.
        /// </summary>
        public static bool IsConstant(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.ConstantPattern);
        }

        public static bool IsInformation(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.InformationConstants);
        }

        public static bool IsComparativeName(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.ComparativePeriodNameConstants);
        }

        public static bool IsComparativeDate(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.ComparativePeriodDateConstants);
        }

        public static bool IsComparativeYear(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.ComparativePeriodYearConstants);
        }

        public static bool IsConsolidated(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.ConsolidatedPattern);
        }

        public static bool IsTableColumn(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.TableColumnPattern);
        }

        /// <summary>
        /// Uses the same complex pattern as IsComplexNodeList, so the two always agree;
        /// IsSimpleNodeList uses the basic pattern.
        /// </summary>
        public static bool IsTreeNode(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.TreeNodePhraseComplexPattern);
        }

        public static bool IsSimpleNodeList(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.TreeNodePhraseBasicPattern);
        }

        public static bool IsComplexNodeList(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.TreeNodePhraseComplexPattern);
        }

        public static bool IsFunction(this string expression)
        {
            // The second test is the custom sum form, so "=sum(A:1:5)" counts as a function here
            // too.
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.FunctionPattern) || RegexHandler.IsMatch(expression, @"^=(?i)sum\({1}[a-zA-Z]+:[\d]+:[\d]+\)$");
        }

        public static bool IsColumnFunction(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.ColumnFunctionsPattern);
        }

        public static bool IsCustomSumFunction(this string expression)
        {
            // Matches "=", then "sum(" in any case, a run of letters, two colon-separated digit
            // runs and ")", so "=SUM(B:2:10)" matches. Inner spaces, a missing part or a negative
            // number do not.
            return RegexHandler.IsMatch(expression, @"^=(?i)sum\({1}[a-zA-Z]+:[\d]+:[\d]+\)$");
        }

        public static bool IsTotalSumFunction(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.TotalSumFunctionPattern);
        }

        public static bool IsGroupSumFunction(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.GroupSumFunctionPattern);
        }

        public static bool IsFormula(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.FormulaPattern);
        }

        public static bool HasMiddleColumnFunction(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.MiddleColumnFunctionPattern);
        }

        public static bool IsLinked(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.LinkedPattern);
        }

        /// <summary>
        /// A single leading minus sign is allowed in front of the run of digits and commas.
        /// </summary>
        public static bool IsNumber(this string expression)
        {
            // the whole text: digits (with thousands separators) before the number's end, so "Q1" is no number
            return RegexHandler.IsMatch(expression, @"^-?[\d,]*" + GeneralPatterns.NumberPattern);
        }

        public static bool IsNumberWithComma(this string expression)
        {
            return RegexHandler.IsMatch(expression, GeneralPatterns.NumbersWithComma);
        }

        public static bool IsTreeNodeName(this string expression)
        {
            return RegexHandler.IsMatch(expression, ReportGeneratorPatterns.TreeNodeNamePattern);
        }
    }
}
