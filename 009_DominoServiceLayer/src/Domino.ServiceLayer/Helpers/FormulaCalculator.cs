using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MathosParser;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// محاسبه فرمول ها: جایگذاری مقدار کدهای فرمول ([node:...]، (%..-..-..)، [n]{...}) و محاسبه عبارت حسابی
    /// </summary>
    public static class FormulaCalculator
    {
        /// <summary>
        /// مقدار فرمول با مقادیر کدهای آن (کلید: عبارت کد در فرمول)؛ اگر مقدار یکی از کدها عدد نباشد یا عبارت حساب پذیر نباشد، تهی
        /// </summary>
        /// <param name="formula">فرمول</param>
        /// <param name="values">مقدار هر عبارت کد فرمول</param>
        /// <param name="hasPercentages">مقادیر درصد مالکیت (مانند 60.00 %) دارد که باید به کسر تبدیل شوند</param>
        public static decimal? Calculate(string formula, Dictionary<string, string> values, bool hasPercentages)
        {
            if (string.IsNullOrWhiteSpace(formula))
                return null;

            var numbers = new Dictionary<string, string>();
            // One non-numeric value makes the whole result null, even when its key does not occur
            // in the formula.
            foreach (var item in values ?? new Dictionary<string, string>())
            {
                var number = ToNumber(item.Value, hasPercentages);
                if (!number.HasValue)
                    return null;

                // Values are wrapped in parentheses and written invariantly so signs survive
                // substitution. For example, a-b with 3 and -5 becomes (3)-(-5). With percentages,
                // "60.00 %" becomes (0.6).
                numbers[item.Key] = $"({number.Value.ToString(CultureInfo.InvariantCulture)})";
            }

            var expression = ReplaceFormulaPlaceholdersWithValues(formula, numbers);
            try
            {
                return new MathParser().Parse(expression);
            }
            catch (Exception exception) when (exception is FormatException || exception is DivideByZeroException || exception is OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// جایگذاری مقدار هر عبارت کد در متن فرمول یا شرط (عبارت های بلندتر پیش از عبارت های درون آن ها)
        /// </summary>
        public static string ReplaceFormulaPlaceholdersWithValues(string formula, Dictionary<string, string> values)
        {
            if (string.IsNullOrEmpty(formula) || values == null)
                return formula;

            // Longer keys go first so a key contained in another, such as A1 inside A12, cannot
            // break the longer key. Empty keys are skipped because Replace rejects them.
            foreach (var item in values.Where(v => !string.IsNullOrEmpty(v.Key)).OrderByDescending(v => v.Key.Length))
                formula = formula.Replace(item.Key, item.Value);

            return formula;
        }

        /// <summary>
        /// درستی شرط دو مقدار با عملگر (>، <، =، <>، >=، <=)؛ برای مقدار غیر عددی یا عملگر ناشناخته تهی
        /// </summary>
        public static bool? IsConditionTrue(string leftValue, string rightValue, string conditionalOperator)
        {
            // Percent signs are not stripped here, so "60 %" does not parse and the result is
            // null.
            var left = ToNumber(leftValue, false);
            var right = ToNumber(rightValue, false);
            if (!left.HasValue || !right.HasValue)
                return null;

            // The operator is trimmed. A null operator gives null.
            switch (conditionalOperator?.Trim())
            {
                case ">":
                    return left > right;
                case "<":
                    return left < right;
                case "=":
                    return left == right;
                case "<>":
                    return left != right;
                case ">=":
                    return left >= right;
                case "<=":
                    return left <= right;
                default:
                    return null;
            }
        }

        private static decimal? ToNumber(string value, bool hasPercentages)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            var text = value.Trim();
            var isPercent = hasPercentages && text.Contains("%");
            if (isPercent)
                text = text.Replace("%", string.Empty).Trim();

            decimal number;
            // Invariant culture is tried first, so "1,234" reads as 1234. NumberStyles.Any also
            // accepts forms like "(5)", which parses as -5.
            if (!decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out number) &&
                !decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out number))
                return null;

            // For example, "60.00 %" becomes 60.00 / 100 = 0.6.
            return isPercent ? number / 100 : number;
        }
    }
}
