/*
 * Evaluates report-template cell expressions into fixed-point strings. Node references matched by
 * the tree-node pattern are replaced with parenthesised values, and the fiscal variant also flips
 * signs by account type. Trailing operators are then trimmed, and MathosParser computes the
 * result, which is formatted with eleven decimal places. A separate path first evaluates function
 * calls embedded in a formula, then checks the remainder against the arithmetic pattern before
 * parsing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.Utility.Helper;
using MathosParser;
using Newtonsoft.Json;

namespace Domino.ViewModels.Utility
{
    public static class TableTemplateCalculator
    {
        #region Calculate Mapping Fiscal Values

        /// <summary>
        /// Walks the matches in order while tracking each one's position in the original
        /// expression, so the one-character neighbours on either side can be read. A reference with
        /// no matching node becomes 0. A found value is negated when its account type differs from
        /// the cell's and it sits in an additive context. That means a lone + or - neighbour at the
        /// start or end, or neighbours on both sides with neither being * or /. Example:
        /// "[node:'5']+[node:'6']", where node 5 has another type and holds 100, starts as
        /// "(-100)+".
        /// </summary>
        public static string CalculateMappingFiscalValues(this string expression, List<ReportTreeNode> values, AccountType cellAccountType)
        {
            var result = expression;

            var sentences = RegexHandler.FindMatches(expression, ReportGeneratorPatterns.TreeNodePattern);

            var searchStart = 0;
            for (int i = 0; i < sentences.Count; i++)
            {
                var match = sentences[i];

                // searchStart moves past each match, so a reference repeated in the expression
                // resolves to its next occurrence rather than the first.
                var matchIndex = expression.IndexOf(match, searchStart, StringComparison.Ordinal);
                searchStart = matchIndex + match.Length;
                var prefix = matchIndex == 0 ? "" : expression.Substring(matchIndex - 1, 1);
                var suffix = matchIndex + match.Length >= expression.Length ? "" : expression.Substring(matchIndex + match.Length, 1);
                var value = values.FirstOrDefault(a => $"[node:'{a.Id}']" == match);

                if (value == null)
                {
                    // Replace swaps every occurrence of an unmatched reference at once.
                    result = result.Replace(match, "0");
                    continue;
                }
                var isMinus = false;
                if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(suffix))
                {
                    isMinus = false;
                }
                else if (string.IsNullOrEmpty(prefix))
                {
                    isMinus = (suffix == "+" || suffix == "-") && value.AccountType != cellAccountType;
                }
                else if (string.IsNullOrEmpty(suffix))
                {
                    isMinus = (prefix == "+" || prefix == "-") && value.AccountType != cellAccountType;
                }
                else
                {
                    isMinus = prefix != "*" && suffix != "*" && prefix != "/" && suffix != "/" && value.AccountType != cellAccountType;
                }

                var replaceValue = isMinus ? $"({decimal.MinusOne * decimal.Parse(value.Value)})" : $"({value.Value})";

                // Earlier matches have already been replaced in result, so the first remaining
                // occurrence is the one being handled.
                var resultIndex = result.IndexOf(match, StringComparison.Ordinal);
                result = result.Remove(resultIndex, match.Length).Insert(resultIndex, replaceValue);
            }

            // check format
            if (result.EndsWith("+"))
            {
                result = result.Remove(result.LastIndexOf("+", StringComparison.Ordinal));
            }
            if (result.EndsWith("-"))
            {
                result = result.Remove(result.LastIndexOf("-", StringComparison.Ordinal));
            }
            if (result.EndsWith("*"))
            {
                result = result.Remove(result.LastIndexOf("*", StringComparison.Ordinal));
            }
            if (result.EndsWith("/"))
            {
                result = result.Remove(result.LastIndexOf("/", StringComparison.Ordinal));
            }

            var parser = new MathParser();
            var value2 = parser.Parse(result);
            // A null parse result yields an empty string.
            return value2?.ToString("F11") ?? "";
        }

        #endregion

        #region Calculate Numeral Values

        /// <summary>
        /// Replaces each reference with the first dictionary value whose key occurs inside the
        /// reference text. When no key matches, the default pair's null value leaves "()" in its
        /// place. Trailing operators are then trimmed and the result parsed as in the fiscal
        /// variant.
        /// </summary>
        public static string CalculateNumeralValues(this string expression, Dictionary<string, string> values)
        {
            var sentences = RegexHandler.FindMatches(expression, ReportGeneratorPatterns.TreeNodePattern);

            foreach (var match in sentences)
            {
                var value = values.FirstOrDefault(a => match.Contains(a.Key));
                expression = expression.Replace(match, $"({value.Value})");
            }

            // check format
            if (expression.EndsWith("+"))
            {
                expression = expression.Remove(expression.LastIndexOf("+", StringComparison.Ordinal));
            }
            if (expression.EndsWith("-"))
            {
                expression = expression.Remove(expression.LastIndexOf("-", StringComparison.Ordinal));
            }
            if (expression.EndsWith("*"))
            {
                expression = expression.Remove(expression.LastIndexOf("*", StringComparison.Ordinal));
            }
            if (expression.EndsWith("/"))
            {
                expression = expression.Remove(expression.LastIndexOf("/", StringComparison.Ordinal));
            }

            var parser = new MathParser();
            var value2 = parser.Parse(expression);
            return value2?.ToString("F11") ?? "";
        }

        #endregion

        #region Calculate Non Numeral Values

        /// <summary>
        /// Joins non-numeric cell values with single spaces.
        /// </summary>
        public static string CalculateNonNumeralValues(this List<string> values)
        {
            return string.Join(" ", values);
        }

        #endregion

        #region Calculate Function

        /// <summary>
        /// Returns null for empty input; otherwise lower-cases the text and drops every = before
        /// parsing.
        /// </summary>
        public static string CalculateFunction(this string expression)
        {
            if (string.IsNullOrEmpty(expression))
                return null;

            expression = expression.ToLower();
            if (expression.Contains("="))
                expression = expression.Replace("=", string.Empty);

            var parser = new MathParser();

            var value = parser.Parse(expression);

            return value?.ToString("F11") ?? "";
        }

        /// <summary>
        /// Evaluates each embedded function found by the middle-function pattern, strips commas
        /// from its result and splices it back into the expression. It then removes =, cleans the
        /// expression and hands it to Calculate, which may still return null.
        /// </summary>
        public static string CalculateFormula(this string expression)
        {
            if (RegexHandler.IsMatch(expression, ReportGeneratorPatterns.MiddleFunctionPattern))
            {
                var innerFunctions = RegexHandler.FindMatches(expression, ReportGeneratorPatterns.MiddleFunctionPattern);
                foreach (var innerFunction in innerFunctions)
                {
                    var funRes = innerFunction.CalculateFunction();
                    if (funRes.Contains(","))
                        funRes = funRes.Replace(",", string.Empty);

                    if (expression.Contains(innerFunction))
                    {
                        expression = expression.Replace(innerFunction, funRes);
                    }
                }

            }

            if (expression.Contains("="))
                expression = expression.Replace("=", string.Empty);

            expression = expression.CleanExpression();

            return Calculate(expression);
        }

        #endregion

        #region Calculate Arithmetic

        /// <summary>
        /// Returns null when the expression is empty or fails the arithmetic pattern, so only text
        /// that passes the pattern reaches the parser.
        /// </summary>
        internal static string Calculate(string expression)
        {
            if (string.IsNullOrEmpty(expression))
                return null;
            if (!expression.IsArithmetic())
                return null;

            var parser = new MathParser();

            var value = parser.Parse(expression);

            return value?.ToString("F11") ?? "";
        }

        #endregion

        #region Is Arithmetic

        /// <summary>
        /// With no access modifier, this method is private to the class.
        /// </summary>
        static bool IsArithmetic(this string expression)
        {
            return Domino.Utility.Helper.RegexHandler.IsMatch(expression, Domino.CommonResource.Patterns.GeneralPatterns.ArithmeticPattern);
        }

        #endregion
    }
}
