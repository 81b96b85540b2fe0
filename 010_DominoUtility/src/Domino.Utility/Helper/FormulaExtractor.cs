using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Domino.CommonResource.Constants;

namespace Domino.Utility.Helper
{
    /// <summary>
    /// استخراج اجزای فرمول ها:
    /// کد گره [node:1101]، کد گره با جزئیات [node:1101-12-FinalValue] (کد-شرکت-منبع مقدار)،
    /// درصد مالکیت (%12-D-15) (شرکت مالک-نوع مالکیت-شرکت سرمایه پذیر)،
    /// ستون جدول [3] و فرمول درون عبارت شرط [2]{...} (نوع جدول و فرمول)
    /// </summary>
    public static class FormulaExtractor
    {
        private static readonly Regex NodeCodeRegex = new Regex(@"\[node:(?<code>[^\[\]]+)\]", RegexOptions.Compiled);

        private static readonly Regex OwnershipRegex = new Regex(@"\(%\s*(?<owner>\d+)-(?<type>[" + FormulaOwnerships.DirectOwnership +
                                                                 FormulaOwnerships.IndirectOwnership + FormulaOwnerships.TotalOwnership +
                                                                 FormulaOwnerships.MinorityPercentage + @"])-(?<affiliate>\d+)\s*\)", RegexOptions.Compiled);

        private static readonly Regex TableColumnRegex = new Regex(@"\[(?<order>\d+)\]", RegexOptions.Compiled);

        private static readonly Regex FormulaRegex = new Regex(@"\[(?<category>\d+)\]\{[^\{\}]*\}", RegexOptions.Compiled);

        private const char CodeDetailSeparator = '-';

        /// <summary>
        /// نام نوع مالکیت برای هر حرف آن در فرمول
        /// </summary>
        private static readonly Dictionary<string, string> OwnershipTypes = new Dictionary<string, string>
        {
            { FormulaOwnerships.DirectOwnership, "DirectOwnerShip" },
            { FormulaOwnerships.IndirectOwnership, "IndirectOwnerShip" },
            { FormulaOwnerships.TotalOwnership, "TotalOwnerShip" },
            { FormulaOwnerships.MinorityPercentage, "MinorityOwnerShip" }
        };

        /// <summary>
        /// کدهای گره: کلید، عبارت کامل در فرمول و مقدار، کد گره
        /// </summary>
        public static List<KeyValuePair<string, string>> ExtractCodes(this string formula)
        {
            if (string.IsNullOrEmpty(formula))
                return new List<KeyValuePair<string, string>>();

            return NodeCodeRegex.Matches(formula).Cast<Match>()
                .Select(match => new KeyValuePair<string, string>(match.Value, match.Groups["code"].Value.Trim()))
                .ToList();
        }

        /// <summary>
        /// کدهای گره با جزئیات: کلید، عبارت کامل در فرمول و مقدار، اجزای آن (کد، شرکت، منبع مقدار)
        /// </summary>
        public static List<KeyValuePair<string, string[]>> ExtractCodeDetails(this string formula)
        {
            return formula.ExtractCodes()
                .Select(code => new KeyValuePair<string, string[]>(code.Key, code.Value.Split(CodeDetailSeparator)))
                .ToList();
        }

        /// <summary>
        /// درصدهای مالکیت: کلید، عبارت کامل در فرمول و مقدار، (شرکت مالک، نوع مالکیت، شرکت سرمایه پذیر)
        /// </summary>
        public static List<KeyValuePair<string, Tuple<int, string, int>>> ExtractOwnerships(this string formula)
        {
            if (string.IsNullOrEmpty(formula))
                return new List<KeyValuePair<string, Tuple<int, string, int>>>();

            return OwnershipRegex.Matches(formula).Cast<Match>()
                .Select(match => new KeyValuePair<string, Tuple<int, string, int>>(match.Value,
                    new Tuple<int, string, int>(int.Parse(match.Groups["owner"].Value),
                                                OwnershipTypes[match.Groups["type"].Value],
                                                int.Parse(match.Groups["affiliate"].Value))))
                .ToList();
        }

        /// <summary>
        /// فرمول های درون یک عبارت شرط، هر کدام به صورت [نوع جدول]{فرمول}
        /// </summary>
        public static List<string> ExtractFormulas(string phrase)
        {
            if (string.IsNullOrEmpty(phrase))
                return new List<string>();

            return FormulaRegex.Matches(phrase).Cast<Match>().Select(match => match.Value).Distinct().ToList();
        }

        /// <summary>
        /// آیا فرمول از دسته (نوع جدول) داده شده است
        /// </summary>
        public static bool IsFormulaCategory<T>(string formula, T category)
        {
            if (string.IsNullOrEmpty(formula))
                return false;

            var match = FormulaRegex.Match(formula);
            if (!match.Success || match.Index != 0)
                return false;

            var categoryValue = category is Enum ? Convert.ToInt64(category).ToString() : Convert.ToString(category);
            return match.Groups["category"].Value == categoryValue;
        }

        /// <summary>
        /// ستون های جدول در فرمول: کلید، عبارت [شماره ستون] و مقدار، شماره ستون
        /// </summary>
        public static List<KeyValuePair<string, int>> ExtractTableColumns(string formula)
        {
            if (string.IsNullOrEmpty(formula))
                return new List<KeyValuePair<string, int>>();

            return TableColumnRegex.Matches(formula).Cast<Match>()
                .Select(match => match.Value)
                .Distinct()
                .Select(column => new KeyValuePair<string, int>(column, int.Parse(column.Trim('[', ']'))))
                .ToList();
        }

        /// <summary>
        /// حذف کروشه ها از فرمول
        /// </summary>
        public static string RemoveBrackets(string expression)
        {
            if (string.IsNullOrEmpty(expression))
                return expression;

            return expression.Replace("[", string.Empty).Replace("]", string.Empty);
        }
    }
}
