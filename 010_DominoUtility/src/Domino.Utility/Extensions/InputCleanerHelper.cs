using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

// ReSharper disable once CheckNamespace
namespace Domino.Utility.Extensions
{
    public static class InputCleanerHelper
    {
        /// <summary>
        /// Only these ten digit characters are mapped. Every other character passes through
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<char, char> ArabicToEnglishNumbers = new Dictionary<char, char>
        {
            {'۰', '0'},
            {'۱', '1'},
            {'۲', '2'},
            {'۳', '3'},
            {'۴', '4'},
            {'۵', '5'},
            {'۶', '6'},
            {'۷', '7'},
            {'۸', '8'},
            {'۹', '9'}
        };

        private static readonly Regex ChromeWhiteSpace
            = new Regex(@"style=""white-space\s*:\s*pre\s*;\s*""", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Only comments with a space after "&lt;!--" and before "--&gt;" match. CR/LF pairs right
        /// after the comment are removed with it.
        /// </summary>
        private static readonly Regex HtmlComments
            = new Regex(@"((<!-- )((?!<!-- ).)*( -->))(\r\n)*", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex HtmlTagExpression
            = new Regex(@"(?'tag_start'</?)(?'tag'\w+)((\s+(?'attr'(?'attr_name'\w+)(\s*=\s*(?:"".*?""|'.*?'|[^'"">\s]+))))*\s*)(?'tag_end'/?[\D\d\w\W\s\S]?>)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly List<string> UnallowedTags
            = new List<string>
            {
                "script",
                "style"
            };

        private const char ArabicYeChar = 'ي';
        private const char PersianYeChar = 'ی';
        private const char ArabicKeChar = 'ك';
        private const char PersianKeChar = 'ک';

        /// <summary>
        /// پاکسازی و حذف تگ های مضر
        /// </summary>
        public static string ClearInput(this string input, bool applyHalfSpace = true)
        {
            // Null or whitespace-only input is returned as given, so null stays null rather than
            // becoming empty.
            if (string.IsNullOrWhiteSpace(input))
                return input;

            // ClearInput reduces the input to plain text. CleanInput (below) keeps markup and only
            // drops script/style tags and spaced comments. The half-space defaults also differ:
            // true here, false there.
            return input.CleanPersianInput(applyHalfSpace).ClearHtml();
        }

        /// <summary>
        /// پاکسازی
        /// </summary>
        public static string CleanInput(this string input, bool applyHalfSpace = false)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;

            return input.CleanPersianInput(applyHalfSpace).CleanHtml();
        }

        /// <summary>
        /// Apply Persian String Cleaner Rules
        /// </summary>
        private static string CleanPersianInput(this string input, bool applyHalfSpace)
        {
            if (!string.IsNullOrWhiteSpace(input))
                return input.Trim().ApplyPersianRules(applyHalfSpace).ApplyNumberRules();

            return string.Empty;
        }

        /// <summary>
        /// Apply Persian String Cleaner Rules
        /// </summary>
        private static object CleanPersianInput(this object input)
        {
            if (input == null)
                return null;

            // Non-string values, DBNull included, are returned untouched.
            return input is string
                ? input.ToString().CleanPersianInput(true).ApplyNumberRules() 
                : input;
        }

        /// <summary>
        /// پاک سازی ورودی ها
        /// </summary>
        /// <param name="command"></param>
        /// <param name="applyHalfSpace"></param>
        public static void CleanStringInput(this DbCommand command, bool applyHalfSpace)
        {
            // The command text is normalized too, so Persian digits inside SQL literals become
            // ASCII digits.
            command.CommandText = command.CommandText.CleanPersianInput(applyHalfSpace);

            foreach (DbParameter parameter in command.Parameters)
            {
                // Only string-like and Xml parameters are cleaned. Other types keep their values.
                switch (parameter.DbType)
                {
                    case DbType.AnsiString:
                    case DbType.String:
                    case DbType.AnsiStringFixedLength:
                    case DbType.StringFixedLength:
                    case DbType.Xml:
                        parameter.Value = CleanPersianInput(parameter.Value);
                        break;
                }
            }
        }
        
        /// <summary>
        ///    حذف کاراکترهای در نظر گرفته شده
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string RemoveUnAllowedCharacters(this string text)
        {
            return Regex.Replace(text, "/|\\\\", "");
        }

        /// <summary>
        /// پیاده سازی قواعد متن فارسی
        /// </summary>
        /// <param name="input"></param>
        /// <param name="applyHalfSpace"></param>
        /// <returns></returns>
        private static string ApplyPersianRules(this string input, bool applyHalfSpace)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            // Text with no character in U+0600–U+06FF skips the ye/ke and ZWNJ rules. Digits are
            // still converted by the caller.
            if (!ContainsFarsi(input))
                return input;

            if (applyHalfSpace)
                input = input.YeHeHalfSpace();

            // CleanupZwnj runs last, so the ZWNJ that YeHeHalfSpace places before a following
            // space collapses into that single space.
            return input.ApplyCorrectYeKe().YeHeHalfSpace().CleanupZwnj();
        }

        /// <summary>
        ///     اعمال قواعد ارقام فارسی
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ApplyNumberRules(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            return ArabicToEnglishNumbers.Aggregate(input,
                (current, replacement) => current.Replace(replacement.Key, replacement.Value));
        }

        /// <summary>
        /// بررسی فارسی بودن متن
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool ContainsFarsi(this string text)
        {
            return Regex.IsMatch(text, @"[\u0600-\u06FF]");
        }

        /// <summary>
        /// پیاده سازی قانون یکسانسازی ی و ک
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string ApplyCorrectYeKe(this string data)
        {
            // Whitespace-only text becomes empty, and the result is trimmed.
            return string.IsNullOrWhiteSpace(data)
                ? string.Empty
                : data.Replace(ArabicYeChar, PersianYeChar).Replace(ArabicKeChar, PersianKeChar).Trim();
        }

        /// <summary>
        /// قاعده نیم فاصله 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string ApplyHalfSpaceRule(this string text)
        {
            return Regex.Replace(
                Regex.Replace(text, @"\s+(ن?می)\s+", @" $1" + '\u200C'),
                @"\s+(تر(ی(ن)?)?|ها(ی)?)\s+", '\u200C' + @"$1 ");
        }

        /// <summary>
        /// حذف نشانه های سجاوندی تکراری
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string CleanupExtraMarks(this string text)
        {
            return Regex.Replace(Regex.Replace(text, @"(!){2,}", @"$1"), @"(؟){2,}", @"$1");
        }

        /// <summary>
        /// اصلاح نیم فاصله زائد
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string CleanupZwnj(this string text)
        {
            text = Regex.Replace(text, @"\s+" + '\u200C' + @"|" + '\u200C' + @"\s+", @" ");
            return text;
        }

        /// <summary>
        /// پیاده سازی قاعده نیم فاصله ه‌ی
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string YeHeHalfSpace(this string text)
        {
            // The match needs a non-space before the ه and whitespace after the ی. A word at the
            // very end of the text is therefore left unchanged.
            return
                Regex.Replace(text,
                    @"(\S)(ه[\s" + '\u200C' + @"]+[یي])(\s)",
                    '$' + @"1ه" + '\u200C' + @"ی" + '\u200C' + @"$3");
        }

        /// <summary>
        /// پاکسازی html
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string CleanHtml(this string input)
        {
            // Input with no tag recognized by HtmlTagExpression is returned unchanged.
            if (!input.HasHtml())
                return input;

            // Remove Chrome white-space workaround.
            input = ChromeWhiteSpace.Replace(input, string.Empty);

            // Remove html comment.
            input = HtmlComments.Replace(input, string.Empty);

            // Remove unallowed html tags.
            input = input.RemoveUnAllowedTags();
            return input;
        }

        /// <summary>
        /// پاکسازی html
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string ClearHtml(this string input)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(input);

            // Decoding entities after InnerText can turn "&lt;b&gt;" into a literal "<b>". This is
            // why tag removal runs again after the decode.
            string innerText = doc.DocumentNode.InnerText;

            innerText = WebUtility.HtmlDecode(innerText);

            // Remove Chrome white-space workaround.
            innerText = ChromeWhiteSpace.Replace(innerText, string.Empty);

            // Remove html comment.
            innerText = HtmlComments.Replace(innerText, string.Empty);

            // Remove Html tags.
            innerText = innerText.RemoveHtmlTags();

            // Remove unallowed html tags.
            innerText = innerText.RemoveUnAllowedTags();

            // These substrings are removed anywhere, in any case, including inside ordinary words:
            // "Evaluation" becomes "uation".
            innerText = Regex.Replace(innerText, "(prompt|alert|eval|javascript|src=|href=|rel=)", "", RegexOptions.IgnoreCase);


            return innerText;
        }

        /// <summary>
        /// بررسی دارای html بودن
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static bool HasHtml(this string input)
        {
            return HtmlTagExpression.IsMatch(input);
        }

        /// <summary>
        /// ریموو تگ های غیر مجاز
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string RemoveUnAllowedTags(this string input)
        {
            // Removal can join fragments into a new tag, so passes repeat while "<script" or
            // "<style" remains. The loop stops once a pass changes nothing.
            while (UnallowedTags.Any(a => input.IndexOf("<" + a, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                // Only the tag markup is removed. Text between an opening and a closing tag stays.
                var cleaned = HtmlTagExpression
                    .Replace(input, m => UnallowedTags.Contains(m.Groups["tag"].Value.ToLowerInvariant()) ? string.Empty : m.Value);
                if (cleaned == input)
                    break;
                input = cleaned;
            }

            return input;
        }

        /// <summary>
        /// ریموو تگ های Html
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string RemoveHtmlTags(this string input)
        {
            // Every pass removes at least one match and shortens the text, so the loop ends.
            while (HtmlTagExpression.IsMatch(input))
                input = HtmlTagExpression.Replace(input, string.Empty);

            return input;
        }
    }
}
