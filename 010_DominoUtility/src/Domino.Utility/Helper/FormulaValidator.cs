/*
 * Checks whether a formula string is well formed by normalising it step by step and testing each
 * stage against FormulaGeneratorPatterns through RegexHandler. Both validators strip spaces,
 * validate and then remove square brackets, and strip operator symbols. They then check percent
 * signs and finish with the arithmetic test; the dynamic-items variant also validates and removes
 * braces. A check runs only when its character is present, so a formula with no brackets passes
 * that stage.
 */
using System.Linq;
using Domino.CommonResource.Patterns;

namespace Domino.Utility.Helper
{
    public static class FormulaValidator
    {
        /// <summary>
        /// forGroup selects the group bracket pattern and is also passed to the arithmetic test;
        /// null or empty input is rejected at once.
        /// </summary>
        public static bool IsValidFormula(this string expression, bool forGroup)
        {
            if (string.IsNullOrEmpty(expression)) return false;

            var formula = RemoveSpaces(expression);

            if (!IsValidBrackets(formula, forGroup)) return false;

            // Brackets are removed only after they pass validation, so the later checks see only
            // the text inside them.
            var temp = FormulaExtractor.RemoveBrackets(formula);

            temp = RemoveSymbols(temp);

            if (!IsValidPercent(temp)) return false;

            return IsArithmetic(temp, forGroup);
        }

        public static bool IsValidFormulaForDynamicItems(this string expression)
        {
            if (string.IsNullOrEmpty(expression)) return false;

            var formula = RemoveSpaces(expression);

            if (!IsValidBrackets(formula, false)) return false;

            // Braces are checked on the space-free text, which still holds its brackets.
            if (!IsValidBraces(formula)) return false;

            var temp = FormulaExtractor.RemoveBrackets(formula);
            temp = RemoveBraces(temp);

            temp = RemoveSymbols(temp);

            if (!IsValidPercent(temp)) return false;
            return IsArithmetic(temp, false);
        }

        public static bool IsFormulaJustNode(this string expression)
        {
            // Every pattern match in this class passes false as the third RegexHandler argument.
            return RegexHandler.IsMatch(expression, FormulaGeneratorPatterns.JustNodeFormula, false);
        }

        public static bool IsFormulaJustColumn(this string expression)
        {
            return RegexHandler.IsMatch(expression, FormulaGeneratorPatterns.JustTableColumnFormula, false);
        }

        internal static string RemoveSpaces(string expression)
        {
            return RegexHandler.RemoveSpaces(expression);
        }

        internal static string RemoveSymbols(string expression)
        {
            return RegexHandler.RemoveFormulaSymbols(expression);
        }

        internal static string RemoveBraces(string expression)
        {
            // Testing Contains before Replace only skips a needless call; the result is the same
            // either way.
            if (expression.Contains("{")) expression = expression.Replace("{", string.Empty);
            if (expression.Contains("}")) expression = expression.Replace("}", string.Empty);

            return expression;
        }

        internal static bool IsValidBrackets(string expression, bool forGroup)
        {
            // Text with no square bracket passes; one stray bracket of either kind triggers the
            // full pattern match.
            return expression.Contains('[') || expression.Contains(']') ?
                forGroup ? RegexHandler.IsMatch(expression, FormulaGeneratorPatterns.CheckDoubleBracketsForGroup, false) :
                RegexHandler.IsMatch(expression, FormulaGeneratorPatterns.CheckDoubleBrackets, false) :
                true;
        }

        internal static bool IsValidBraces(string expression)
        {
            return expression.Contains("{") || expression.Contains("}") ?
                  RegexHandler.IsMatch(expression, FormulaGeneratorPatterns.TableColumn, false) : true;
        }

        internal static bool IsValidPercent(string expression)
        {
            return expression.Contains("%") ? RegexHandler.IsMatch(expression, FormulaGeneratorPatterns.CheckPercentage, false) : true;
        }

        internal static bool IsArithmetic(string expression, bool forGroup)
        {
            return RegexHandler.IsArithmeticFormula(expression, forGroup);
        }
    }
}
