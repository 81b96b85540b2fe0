/*
 * Rewrites spreadsheet-style template expressions held as strings. ReplaceAddressesWithValues puts
 * numeric values from a dictionary in place of cell addresses, removes addresses that got no
 * value, and then tidies leftover commas with CleanExpression. BuildColumnFunction expands each
 * column-function match into an explicit list of cells in that column, and BuildSumFunction turns
 * a colon-separated range into an explicit =SUM list.
 */
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels.Utility
{
    /// <summary>
    /// Table Template Expression Builder Extensions.
    /// This extensions is responsible to handle extra functions on column,
    /// Replace cell address with its data.
    /// </summary>
    public static class TableTemplateExpressionBuilderExtensions
    {
        #region Methods

        /// <summary>
        /// Replaces the address with values.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="values">The values.</param>
        /// <param name="isFormula">if set to <c>true</c> [isFormula].</param>
        /// <returns></returns>
        public static string ReplaceAddressesWithValues(this string expression, Dictionary<string, string> values, bool isFormula)
        {
            // Brackets are split away. Parts containing ":'" are rebuilt with their brackets, and
            // every other part is upper-cased, so dictionary keys must be upper case to match.
            // Example: "=a1+[x:'b']" becomes "=A1+[x:'b']".
            List<string> splitted = expression.Trim().Split('[', ']').ToList();

            string finalStr = "";
            splitted.ForEach(part =>
            {
                if (part.Contains(":'"))
                {
                    finalStr += "[" + part + "]";
                }
                else
                {
                    finalStr += part.ToUpper();
                }
            });

            expression = finalStr;

            foreach (var value in values)
            {
                // This is only a substring pre-check; the regexes below decide where a replacement
                // actually happens.
                if (expression.Contains(value.Key))
                {
                    var valueToAssign = value.Value;

                    // Only values that match the amount pattern are used. Null, empty or other
                    // text becomes empty, which removes the address from the expression.
                    if (!string.IsNullOrEmpty(value.Value) &&
                        value.Value.IsMatch(GeneralPatterns.OnlyAmountPattern))
                    {
                        // Example: "(1,200)" loses its commas to give "(1200)", and the bracket
                        // check turns it into "(-1200)". A plain "-5" is wrapped as "(-5)" so it
                        // still parses after an operator.
                        if (valueToAssign.Contains(","))
                        {
                            valueToAssign = valueToAssign.Replace(",", string.Empty);
                        }

                        if (valueToAssign.StartsWith("(") && valueToAssign.EndsWith(")"))
                        {
                            valueToAssign = valueToAssign.Replace("(", "(-");
                        }

                        if (valueToAssign.StartsWith("-"))
                        {
                            valueToAssign = $"({valueToAssign})";
                        }
                    }
                    else
                    {
                        valueToAssign = string.Empty;
                    }

                    if (isFormula)
                    {
                        // The key must follow =, +, -, *, / or "(" and be followed by an operator,
                        // ")" or the end of the string, so A1 is not matched inside A10. Only the
                        // key inside each match is swapped, so the surrounding operators stay.
                        var pattern = $@"([=+\-\*/\(]{{1}}{value.Key}[+\-\*/)]{{1}})|([=+\-\*/\(]{{1}}{value.Key}$)";
                        var addresses = expression.FindMatches(pattern);
                        foreach (var address in addresses)
                        {
                            var value2 = address.Replace(value.Key, valueToAssign);
                            expression = expression.Replace(address, value2);
                        }
                    }
                    else
                    {
                        // These four patterns cover the key as the only argument at the end, the
                        // first argument, a middle argument and the last argument of a call.
                        expression = expression.ReplacePattern($@"\({value.Key}\)$", $"({valueToAssign})");
                        expression = expression.ReplacePattern($@"\({value.Key},", $"({valueToAssign},");
                        expression = expression.ReplacePattern($@",{value.Key},", $",{valueToAssign},");
                        expression = expression.ReplacePattern($@",{value.Key}\)$", $",{valueToAssign})");
                    }
                }
            }

            // Any address still left had no usable value. In formula mode it is deleted together
            // with a neighbouring operator; otherwise its argument slot is emptied for
            // CleanExpression to collapse.
            foreach (var address in expression.GetCellAddresses())
            {
                if (isFormula)
                {
                    var pattern2 = $@"([=]{{1}}{address}[+\-\*/)]{{1}})|([+\-\*/]{{1}}{address})|((?<=\(){address}[+\-\*/]?)|([=+\-\*/\(]{{1}}{address}$)";
                    expression = expression.ReplacePattern(pattern2, "");
                }
                else
                {
                    expression = expression.ReplacePattern($@"\({address}\)$", $"()");
                    expression = expression.ReplacePattern($@"\({address},", $"(");
                    expression = expression.ReplacePattern($@",{address},", $",,");
                    expression = expression.ReplacePattern($@",{address}\)$", $")");
                }
            }

            return expression.CleanExpression();
        }

        /// <summary>
        /// Builds the column function.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="row">The row.</param>
        /// <returns></returns>
        public static string BuildColumnFunction(this string expression, int row)
        {
            var matches = expression.FindMatches(ReportGeneratorPatterns.MiddleColumnFunctionPattern);

            foreach (var match in matches)
            {
                var functionColumn = match.GetColumnName();

                string finalFunction = "";

                // Rows 1 to row-1 are listed, so row 4 gives "B1,B2,B3". A row of 1 or less leaves
                // the argument list empty.
                for (int i = 1; i < row; i++)
                {
                    finalFunction += $"{functionColumn}{i},";
                }

                if (finalFunction.EndsWith(","))
                {
                    finalFunction = finalFunction.Remove(finalFunction.LastIndexOf(",", StringComparison.Ordinal));
                }

                // Everything in the match after its first "(" is dropped and replaced by the built
                // list.
                var finalValue = match.Remove(match.IndexOf("(", StringComparison.Ordinal) + 1);
                finalValue += finalFunction + @")";

                if (expression.Contains(match))
                {
                    expression = expression.Replace(match, finalValue);
                }
            }
         
            return expression;
        }

        public static string BuildSumFunction(this string expression)
        {
            // The text after the first "(" must hold column:start:end. Example: "X(B:2:4)" gives
            // "=SUM(B2,B3,B4)". If start is greater than end the result is "=SUM()". Non-numeric
            // bounds make int.Parse throw.
            var start1Index = expression.IndexOf("(", StringComparison.Ordinal) + 1;
            var values = expression.Substring(start1Index).Replace(")", "").Split(':');
            var index1 = int.Parse(values[1]);
            var index2 = int.Parse(values[2]);
            string cells = "";
            for (var i = index1; i <= index2; i++)
            {
                if (i == index2)
                {
                    cells += $"{values[0]}{i}";
                }
                else
                {
                    cells += $"{values[0]}{i},";
                }
                
            }
            return $"=SUM({cells})";
        }
        internal static string CleanExpression(this string expression)
        {
            // Example: "(,,A1,,B2,)" becomes "(,A1,B2,)", then "(A1,B2,)", then "(A1,B2)".
            expression = expression.ReplacePattern(",+", ",");
            expression = expression.ReplacePattern(@"\(,+", "(");
            expression = expression.ReplacePattern(@",+\)", ")");
            return expression;
        }

        #endregion Methods
    }
}
