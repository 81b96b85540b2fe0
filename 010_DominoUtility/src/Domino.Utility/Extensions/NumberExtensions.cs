/*
 * Formats decimals for display and spells whole numbers as Persian or English words. The decimal
 * helpers round half away from zero and format with the invariant culture, so the separator is a
 * comma and the point a dot whatever the thread culture. NumberToText chooses digit-by-digit,
 * cardinal or ordinal text. Cardinals are built from three-digit groups, and the ordinal helpers
 * rewrite only the last word of the cardinal.
 */
using Domino.CommonResource.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Domino.Utility.Extensions
{
    public static class NumberExtensions
    {
        /// <summary>
        /// نمایش مبلغ با حداکثر تعداد اعشار داده شده و جداکننده هزارگان؛ صفر با showNull خالی نمایش داده می شود
        /// </summary>
        public static string DecimalToShowFormat(this decimal value, int decimals = 2, bool withSeparator = true, bool showNull = false)
        {
            if (showNull && value == decimal.Zero)
                return string.Empty;

            // The # placeholders after the point drop trailing zeros. For 1234.5 with decimals 2,
            // the format is #,##0.## and the text is 1,234.5. With decimals 0 there is no
            // fractional part at all.
            var format = (withSeparator ? "#,##0" : "0") + (decimals > 0 ? "." + new string('#', decimals) : string.Empty);
            // Rounding first settles midpoints away from zero, so 2.345 with decimals 2 becomes
            // 2.35.
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero).ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// گرد کردن تا تعداد اعشار داده شده، بدون صفرهای زائد اعشار
        /// </summary>
        public static string RoundDecimalToString(this decimal value, int decimals)
        {
            // Same rules without the thousands separator, so 1234.500 with 2 decimals gives
            // 1234.5.
            return value.DecimalToShowFormat(decimals, false);
        }

        /// <summary>
        /// نمایش با تعداد ثابت اعشار (بدون جداکننده هزارگان)
        /// </summary>
        public static string DecimalToString(this decimal value, int decimals = 2)
        {
            // F pads to exactly decimals digits, so 1.5 with decimals 2 gives 1.50.
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        public static decimal RoundFloor(decimal value)
        {
            // Floor moves toward negative infinity, so -1.5 gives -2.
            return Math.Floor(value);
        }

        public static decimal RoundCeiling(decimal value)
        {
            return Math.Ceiling(value);
        }

        #region NumberToText

        /// <summary>
        /// Indexed by value from 0 to 19, so any remainder below 20 maps straight to its word. The
        /// Serial form also uses it for single digits.
        /// </summary>
        private static readonly string[] PersianOnes = { "صفر", "یک", "دو", "سه", "چهار", "پنج", "شش", "هفت", "هشت", "نه", "ده", "یازده", "دوازده", "سیزده", "چهارده", "پانزده", "شانزده", "هفده", "هجده", "نوزده" };
        /// <summary>
        /// Tens and hundreds are indexed by digit. Tens slots 0 and 1 are empty because values
        /// under 20 come from the ones table.
        /// </summary>
        private static readonly string[] PersianTens = { "", "", "بیست", "سی", "چهل", "پنجاه", "شصت", "هفتاد", "هشتاد", "نود" };
        private static readonly string[] PersianHundreds = { "", "صد", "دویست", "سیصد", "چهارصد", "پانصد", "ششصد", "هفتصد", "هشتصد", "نهصد" };
        /// <summary>
        /// One scale word per three-digit group; four groups cover the whole int range.
        /// </summary>
        private static readonly string[] PersianScales = { "", "هزار", "میلیون", "میلیارد" };

        private static readonly string[] EnglishOnes = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
        private static readonly string[] EnglishTens = { "", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };
        private static readonly string[] EnglishScales = { "", "thousand", "million", "billion" };

        /// <summary>
        /// عدد به حروف (اصلی، ترتیبی یا رقم به رقم) به فارسی یا انگلیسی
        /// </summary>
        public static string NumberToText(this int number, Language language = Language.Persian,
                                          NumberSequenceType sequenceType = NumberSequenceType.Cardinal)
        {
            if (sequenceType == NumberSequenceType.Serial)
                return string.Join(" ", Math.Abs((long)number).ToString().Select(digit =>
                    language == Language.Persian ? PersianOnes[digit - '0'] : EnglishOnes[digit - '0']));

            // The int widens to the long parameter, so negating int.MinValue inside the helpers
            // does not overflow.
            var text = language == Language.Persian ? PersianCardinal(number) : EnglishCardinal(number);

            if (sequenceType != NumberSequenceType.Ordinal)
                return text;

            return language == Language.Persian ? PersianOrdinal(number, text) : EnglishOrdinal(text);
        }

        private static string PersianCardinal(long number)
        {
            if (number == 0)
                return PersianOnes[0];
            if (number < 0)
                return "منفی " + PersianCardinal(-number);

            var parts = new List<string>();
            // Walks three-digit groups from the lowest, inserting each at the front so higher
            // scales come first. Zero groups are skipped, so 1000005 has no thousand part.
            for (var scale = 0; number > 0; scale++, number /= 1000)
            {
                var group = (int)(number % 1000);
                if (group == 0)
                    continue;

                var words = new List<string>();
                if (group / 100 > 0)
                    words.Add(PersianHundreds[group / 100]);
                var rest = group % 100;
                if (rest >= 20)
                {
                    words.Add(PersianTens[rest / 10]);
                    if (rest % 10 > 0)
                        words.Add(PersianOnes[rest % 10]);
                }
                else if (rest > 0)
                    words.Add(PersianOnes[rest]);

                // هزار، نه یک هزار
                parts.Insert(0, scale == 1 && group == 1
                    ? PersianScales[scale]
                    : string.Join(" و ", words) + (scale > 0 ? " " + PersianScales[scale] : string.Empty));
            }

            // For 1205: group 205 gives two words joined by و, group 1 at scale 1 gives the bare
            // thousand word, and the two parts are joined by و again.
            return string.Join(" و ", parts);
        }

        private static string PersianOrdinal(int number, string cardinal)
        {
            // Only an exact 1 takes this branch, so 21 goes through the suffix rules below and
            // gets م after its last word.
            if (number == 1)
                return "اول";
            // A cardinal ending in the word for three has those two letters replaced by its
            // ordinal form, which also covers 23, 33 and so on.
            if (cardinal.EndsWith("سه"))
                return cardinal.Substring(0, cardinal.Length - 2) + "سوم";
            // After a final ی, a zero-width non-joiner keeps the suffix from joining to that
            // letter.
            if (cardinal.EndsWith("ی"))
                return cardinal + "\u200Cام";
            return cardinal + "م";
        }

        private static string EnglishCardinal(long number)
        {
            if (number == 0)
                return EnglishOnes[0];
            if (number < 0)
                return "minus " + EnglishCardinal(-number);

            var parts = new List<string>();
            for (var scale = 0; number > 0; scale++, number /= 1000)
            {
                var group = (int)(number % 1000);
                if (group == 0)
                    continue;

                var words = new List<string>();
                if (group / 100 > 0)
                    words.Add(EnglishOnes[group / 100] + " hundred");
                var rest = group % 100;
                if (rest >= 20)
                    words.Add(EnglishTens[rest / 10] + (rest % 10 > 0 ? "-" + EnglishOnes[rest % 10] : string.Empty));
                else if (rest > 0)
                    words.Add(EnglishOnes[rest]);

                // English groups are joined with spaces and no "and", so 1205 gives one thousand
                // two hundred five.
                parts.Insert(0, string.Join(" ", words) + (scale > 0 ? " " + EnglishScales[scale] : string.Empty));
            }

            return string.Join(" ", parts);
        }

        private static readonly Dictionary<string, string> EnglishOrdinalWords = new Dictionary<string, string>
        {
            { "one", "first" }, { "two", "second" }, { "three", "third" }, { "five", "fifth" },
            { "eight", "eighth" }, { "nine", "ninth" }, { "twelve", "twelfth" }
        };

        private static string EnglishOrdinal(string cardinal)
        {
            // The last word starts after the final space or hyphen. So twenty-one becomes
            // twenty-first, and one hundred becomes one hundredth.
            var cut = Math.Max(cardinal.LastIndexOf(' '), cardinal.LastIndexOf('-')) + 1;
            var last = cardinal.Substring(cut);

            string ordinal;
            // Irregular last words come from the table. Words ending in y change to ieth (twenty
            // to twentieth), and the rest add th (seven to seventh).
            if (EnglishOrdinalWords.TryGetValue(last, out var word))
                ordinal = word;
            else if (last.EndsWith("y"))
                ordinal = last.Substring(0, last.Length - 1) + "ieth";
            else
                ordinal = last + "th";

            return cardinal.Substring(0, cut) + ordinal;
        }

        #endregion
    }
}
