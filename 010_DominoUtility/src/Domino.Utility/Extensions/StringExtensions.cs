/*
 * Collects string helpers for casing, file-name suffixes and condition-text cleanup, plus
 * conversion between 1-based spreadsheet column numbers and letter names. BuildExcelCellColumn
 * splits a number into at most two letter positions and maps each through ToChar; the string
 * overload reverses this as base 26 with A as 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.Utility.Helper;

namespace Domino.Utility.Extensions
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input)
        {
            // Null and empty both give an empty string, not null.
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            return input.First().ToString().ToUpper() + String.Join("", input.Skip(1));
        }

        public static string FirstCharToLower(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;
            return input.First().ToString().ToLower() + String.Join("", input.Skip(1));
        }

        public static string ToCamelCase(this string theString)
        {
            // Unlike FirstCharToLower, this needs at least one character: an empty string makes
            // Substring throw.
            return theString.Substring(0, 1).ToLower() + theString.Remove(0, 1);
        }

        public static char ToChar(this int n)
        {
            // Valid only for 1 to 26: 3 becomes 2, the loop adds code 67 as text and ends, and
            // parsing gives 'C'.
            n--;
            var first = "A".ToCharArray()[0];
            int size = ("Z".ToCharArray()[0] - first) + 1;

            string result = "";

            while (n >= 0)
            {
                result = (n % size + first).ToString() + result;
                n = (int)Math.Floor((decimal)(n / size)) - 1;
            }

            return (char)Convert.ToInt32(result);
        }

        public static string BuildExcelCellColumn(this int col)
        {
            if (col <= 26)
            {
                return string.Format("{0}", col.ToChar());
            }

            // Two letters at most, so col must be 1 to 702: a multiple of 26 borrows one from the
            // first letter, so 52 gives a=1, b=26, "AZ", and 28 gives "AB".
            var a = (int)(col / 26);
            var b = col % 26;
            if (b == 0)
            {
                a -= 1;
                b = 26;
            }

            return string.Format("{0}{1}", (a).ToChar(), (b).ToChar());
        }

        public static int BuildExcelCellColumn(this string columnName)
        {
            columnName = columnName.ToUpper();

            int sum = 0;
            foreach (char cur in columnName)
            {
                // Each letter is a digit from 1 to 26, so "AB" is 1*26+2 = 28; an empty name gives
                // 0.
                sum *= 26;
                sum += (cur - 'A' + 1);
            }

            return sum;
        }

        public static bool Contains(this String source, string toCheck, StringComparison comparison)
        {
            return source?.IndexOf(toCheck, comparison) >= 0;
        }

        public static string RemoveTilde(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("~", "");
        }

        public static string SpacesToHyphen(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return RegexHandler.ReplaceSpaces(value, "-");
        }

        public static string AddRandomNumberAtEnd(this string value)
        {
            // Next's upper bound is exclusive, so the suffix is 1000 to 9998; with no text there
            // is no hyphen.
            if (string.IsNullOrEmpty(value))
                return $"{new Random().Next(1000, 9999)}";

            return $"{value}-{new Random().Next(1000, 9999)}";
        }

        public static string AddDateTimeToFileName(this string value)
        {
            var dateTime = DateTime.Now.ToFullPersianDateTimeString("_", "_", "-", true);
            if (!string.IsNullOrEmpty(value))
                return $"{value}_" + dateTime; ;

            return dateTime + "";
        }

        public static string NormalizeConditionPhrases(this string conditionPhrase)
        {
            if (string.IsNullOrWhiteSpace(conditionPhrase))
                return conditionPhrase;

            // Turns the escaped text form of two ampersands back into &&, then drops line feeds;
            // carriage returns stay.
            if (conditionPhrase.Contains("\\u0026\\u0026"))
                conditionPhrase = conditionPhrase.Replace("\\u0026\\u0026",
                                                          "&&");

            if (conditionPhrase.Contains("\n"))
                conditionPhrase = conditionPhrase.Replace("\n",
                                                          "");
            return conditionPhrase;
        }

        public static List<string> GetConstantValues(this Type type)
        {
            // Passing the field as the instance only works for static fields, where GetValue
            // ignores it.
            return type.GetFields()
                    .Select(field => field.GetValue(field).ToString()).ToList();
        }
    }
}
