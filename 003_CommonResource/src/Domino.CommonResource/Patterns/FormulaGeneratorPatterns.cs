/*
 * Holds the regex strings used to parse formulas: node codes, bracket checks, percentage and
 * ownership phrases, and table-column calls whose arguments are node codes or factors joined by ^
 * or ~. FindArithmeticPhrasePattern builds a new pattern on each call from one of two
 * function-name sets in TablePatterns.
 */
namespace Domino.CommonResource.Patterns
{
    public static class FormulaGeneratorPatterns
    {
        #region FormulaParser

        public static string FormulaSymbols = @"[\s\^\!\*\-\+\(\)]+";

        public static string NodeCode = @"(F\d+"+TokenizationPatterns.TotalWrapperSymbol + "?)";
        /// <summary>
        /// Both node-code forms start with "F" and digits; the detailed form adds an optional ",T"
        /// or ",W".
        /// </summary>
        public static string DetailedNodeCode = @"(F\d+"+TokenizationPatterns.TotalWrapperSymbol + "?(,(T|W))?)";

        public static string JustNodeFormula = "^" + NodeCode + "$";

        // the bracketed operands of a formula ([node:101]*2, [3]): each pair closed, none nested
        public static string CheckDoubleBrackets = @"^[^\[\]]*(\[[^\[\]]+\][^\[\]]*)+$|((^[^\(])+\))+";

        public static string CheckDoubleBracketsForGroup = "(^\\(("+NodeCode+")\\)\\)\\))+|((^[^\\(])+\\))+";

        public static string CheckPercentage = @"[^(\%)]?\%[^(\%\)\)\%)]";

        private static string _factor = TablePatterns.TableColumnName + "|" + GeneralPatterns.NumberPattern;
        public static string OwnershipPhrase = @"\(\%\s*("+_factor+@")\s*\)";

        public static string TableColumn = "(" + @"\(" + TablePatterns.TableColumnName +
                                           @"\[(((((^|~)" + NodeCode + ")+)|(((^|~)" + _factor + @")+))+)\]\)" + ")";


        public static string JustTableColumnFormula = "^" + TableColumn + "$";

        public static string FormulaPattern = @"[^\]\]]+";

        public static string FindArithmeticPhrasePattern(bool complexity = false)
        {
            // complexity picks the general name set. In the first alternative the next character
            // must be outside a character class built from the set's text, or the end; the second
            // alternative rejects a match directly followed by another name through a negative
            // lookahead.
            var pattern = complexity ? TablePatterns.GeneralTableColumnFunctionName : TablePatterns.TableColumnFunctionName;
            return @"(\(?" + "(" + pattern + TablePatterns.Variable +
                   @")\)?([^" + pattern + "]|$)" + "|" + "(" + pattern + TablePatterns.Variable +
                   @")(?!(" + pattern + @"))){1}";
        }

        #endregion
    }
}
