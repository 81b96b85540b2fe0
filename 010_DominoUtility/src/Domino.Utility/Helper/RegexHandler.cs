/*
 * Wraps System.Text.RegularExpressions in string extension methods that test, find, replace or
 * strip text. The whitespace and arithmetic checks reuse Regex objects built once from the shared
 * pattern classes, while the other methods construct a Regex on each call, mostly from a pattern
 * the caller passes. Overloads taking placeholders first run the pattern through
 * BuildDynamicPattern and then behave like their plain counterparts. The testing and finding
 * methods trim the input and answer false, an empty list or an empty string for null or empty
 * input. ReplacePattern, RemoveSpaces and RemoveFormulaSymbols neither trim nor guard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Domino.CommonResource.Patterns;

namespace Domino.Utility.Helper
{
    public static class RegexHandler
    {
        // ستون و سطر آدرس سلول جدول، مانند AB12
        public const string TABLE_CELL_ADDRESS_COLUMN = @"^[A-Za-z]+";
        public const string TABLE_CELL_ADDRESS_ROW = @"\d+$";

        /// <summary>
        /// \s matches any single whitespace character, tabs and line breaks included, and each one
        /// is handled separately: "a \t b" with "_" becomes "a___b".
        /// </summary>
        private static readonly Regex SpaceRegex = new Regex(@"\s", RegexOptions.Compiled);

        /// <summary>
        /// These three are compiled once, during type initialization. If a pattern from the pattern
        /// classes were invalid, every member of this class would fail with a
        /// TypeInitializationException.
        /// </summary>
        private static readonly Regex BasicArithmetic =
            new Regex(GeneralPatterns.ArithmeticPattern, RegexOptions.Compiled);

        private static readonly Regex SimpleArithmetic =
            new Regex(FormulaGeneratorPatterns.FindArithmeticPhrasePattern(false), RegexOptions.Compiled);

        private static readonly Regex ComplexArithmetic =
            new Regex(FormulaGeneratorPatterns.FindArithmeticPhrasePattern(true), RegexOptions.Compiled);

        public static bool IsMatch(this string expression, string pattern, bool ignoreCase = false)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return false;
            }

            if (!ignoreCase)
            {
                return Regex.IsMatch(expression.Trim(), pattern, RegexOptions.Compiled);
            }

            return Regex.IsMatch(expression.Trim(), pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
        }

        public static bool IsMatch(this string expression, string pattern,
            Dictionary<string, string> placeHolders, bool ignoreCase = false)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return false;
            }

            pattern = BuildDynamicPattern(pattern, placeHolders);

            if (!ignoreCase)
            {
                return Regex.IsMatch(expression.Trim(), pattern, RegexOptions.Compiled);
            }

            return Regex.IsMatch(expression.Trim(), pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Unlike the matching methods, there is no null check and no trimming here. Every match is
        /// replaced, using a Regex built for this call.
        /// </summary>
        public static string ReplacePattern(this string expression, string pattern, string replacement)
        {
            var regex = new Regex(pattern, RegexOptions.Compiled);

            return regex.Replace(expression, replacement);
        }

        public static string ReplacePattern(this string expression, string pattern, string replacement,
            Dictionary<string, string> placeHolders)
        {
            pattern = BuildDynamicPattern(pattern, placeHolders);

            var regex = new Regex(pattern, RegexOptions.Compiled);

            return regex.Replace(expression, replacement);
        }

        public static string RemoveSpaces(this string expression)
        {
            return SpaceRegex.Replace(expression, "");
        }
        
        public static string RemoveFormulaSymbols(this string expression)
        {
            var regex = new Regex(FormulaGeneratorPatterns.FormulaSymbols);

            return regex.Replace(expression, "");
        }

        /// <summary>
        /// Blank input, whitespace-only text included, comes back unchanged, so "  " stays "  "
        /// instead of turning into replacement text.
        /// </summary>
        public static string ReplaceSpaces(this string expression, string replacement)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return expression;
            }

            return SpaceRegex.Replace(expression, replacement);
        }

        /// <summary>
        /// Unlike IsMatch, whitespace-only input returns false here before any regex runs.
        /// </summary>
        public static bool IsArithmetic(this string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return false;
            }

            return BasicArithmetic.IsMatch(expression.Trim());
        }

        public static bool IsArithmeticFormula(this string expression, bool complex)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return false;
            }

            if (!complex)
            {
                return SimpleArithmetic.IsMatch(expression.Trim());
            }

            return ComplexArithmetic.IsMatch(expression.Trim());
        }

        public static List<string> FindMatches(this string expression, string pattern)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return new List<string>();
            }

            var regex = Regex.Matches(expression.Trim(), pattern, RegexOptions.Compiled);

            return regex.Cast<Match>().Select(match => match.Value).ToList();
        }
        
        public static List<string> FindMatches(this string expression, string pattern,
            Dictionary<string, string> placeHolders)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return new List<string>();
            }

            pattern = BuildDynamicPattern(pattern, placeHolders);

            var regex = Regex.Matches(expression.Trim(), pattern, RegexOptions.Compiled);

            return regex.Cast<Match>().Select(match => match.Value).ToList();
        }

        /// <summary>
        /// Only the first match is returned, or an empty string when there is none, which a caller
        /// cannot tell apart from a zero-length match.
        /// </summary>
        public static string FindMatch(this string expression, string pattern, bool ignoreCase = false)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return string.Empty;
            }

            var options = ignoreCase
                ? RegexOptions.Compiled | RegexOptions.IgnoreCase
                : RegexOptions.Compiled;

            var regex = Regex.Match(expression.Trim(), pattern, options);

            return regex.Success ? regex.Value : string.Empty;
        }

        /// <summary>
        /// Keys are swapped by plain text replacement in the dictionary's enumeration order, and
        /// values are not escaped: "{c}\d+" with {"{c}": "[A-Z]+"} becomes "[A-Z]+\d+". A value
        /// that contains a later key is substituted again, and a null dictionary throws in the
        /// foreach.
        /// </summary>
        private static string BuildDynamicPattern(this string pattern, Dictionary<string, string> placeHolders)
        {
            foreach (var placeHolder in placeHolders)
            {
                pattern = pattern.Replace(placeHolder.Key, placeHolder.Value);
            }

            return pattern;
        }


    }
}
