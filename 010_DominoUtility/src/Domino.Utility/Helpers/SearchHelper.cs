/*
 * Supports free-text and pattern searching. It filters in-memory lists by substring across string
 * properties, classifies search keys through RegexHandler and SearchPatterns, and rewrites pattern
 * keys as LIKE-style text or regular-expression text. GetLikeSearchParts and GetRegexSearchParts
 * scan a key one character at a time, translating wildcards, bracket sets, '..' ranges and numbers
 * excluded with '-', and return the pattern with the excluded numbers alongside. A leading
 * apostrophe marks a key as literal: IsPatternSearching returns false for it, GetSimpleSearchKey
 * strips it, and GetPatternSearchKey adds apostrophes at both ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Domino.CommonResource.Patterns;
using Domino.Utility.Extensions;

namespace Domino.Utility.Helper
{
    public static class SearchHelper
    {
        /// <summary>
        /// GetProperties with no flags returns public instance and static properties, and only
        /// those declared exactly as string are kept.
        /// </summary>
        private static IEnumerable<PropertyInfo> StringPoperties<T>()
        {
            return typeof(T).GetProperties().Where(prop => prop.PropertyType == typeof(string));
        }

        /// <summary>
        /// Matches case-insensitively as a substring across every string property. A null value
        /// counts as "", so an empty searchKey keeps every item; an item whose Name is "Red Box" is
        /// kept for "box".
        /// </summary>
        public static List<T> SearcheKeyInList<T>(this List<T> existedList, string searchKey)
        {
            var stringProperties = StringPoperties<T>();

            return existedList.Where(a => stringProperties.Any(prop =>
                    (prop.GetValue(a, null) == null ? "" : prop.GetValue(a, null).ToString().ToLower()).Contains(searchKey.ToLower())))
                .ToList();
        }

        public static bool IsCodePattern(string searchKey)
        {
            return RegexHandler.IsMatch(searchKey, SearchPatterns.CodeSearchPattern);
        }

        /// <summary>
        /// '*' becomes any run of digits and '#' exactly one digit, anchored so the whole code must
        /// match: "12*#" becomes "^(12\d*\d{1})$". Other characters pass into the regex unescaped.
        /// </summary>
        public static string GenerateCodeSearchPattern(string searchKey)
        {
            if (searchKey.Contains("*"))
            {
                searchKey = searchKey.Replace("*", @"\d*");
            }

            if (searchKey.Contains("#"))
            {
                searchKey = searchKey.Replace("#", @"\d{1}");
            }

            return "^(" + searchKey + ")$";
        }

        public static bool IsLikePattern(string searchKey)
        {
            if (searchKey.Contains("؟"))
            {
                searchKey = searchKey.Replace("؟", "?");
            }

            return RegexHandler.IsMatch(searchKey, SearchPatterns.PatternSearchPhrase);
        }

        /// <summary>
        /// Letters and digits are copied, '?' becomes "[0-9]", '*' becomes "%", parentheses become
        /// brackets and "-(" opens a negated set. Any other character is dropped, so "12?*-(34)"
        /// gives "12[0-9]%[^34]".
        /// </summary>
        public static Tuple<string, List<string>> GetLikeSearchParts(string searchKey)
        {
            if (searchKey.Contains("؟"))
            {
                searchKey = searchKey.Replace("؟", "?");
            }

            if (!IsLikePattern(searchKey))
            {
                return new Tuple<string, List<string>>("", new List<string>());
            }

            var pattern = "";

            var excludedChars = new List<string>();

            for (var i = 0; i < searchKey.Length; i++)
            {
                var character = searchKey[i];

                if (char.IsLetterOrDigit(character))
                {
                    pattern += character;
                }

                if (character == '?')
                {
                    pattern += "[0-9]";
                }

                if (character == '*')
                {
                    pattern += "%";
                }

                if (character == '-')
                {
                    var nextCharacter = searchKey[i + 1];

                    if (nextCharacter == '(')
                    {
                        pattern += "[^";
                        i = i + 1;
                    }
                    else if (char.IsDigit(nextCharacter))
                    {
                        // A digit run after '-' is kept out of the pattern, collected whole into
                        // excludedChars and skipped: "5-23" gives pattern "5" and excluded ["23"].
                        var tempPattern = searchKey.Substring(i + 1);

                        var exclude = "";

                        var j = 0;

                        while (j < tempPattern.Length && char.IsDigit(tempPattern[j]))
                        {
                            exclude += tempPattern[j];

                            j++;
                        }

                        excludedChars.Add(exclude);

                        i += exclude.Length;
                    }
                }

                if (character == '(')
                {
                    pattern += "[";
                }

                if (character == ')')
                {
                    pattern += "]";
                }

                // A '.' becomes '-' and the next character is skipped, so "(1..5)" becomes
                // "[1-5]".
                if (character == '.')
                {
                    pattern += "-";

                    i += 1;
                }
            }

            return new Tuple<string, List<string>>(pattern, excludedChars);
        }

        /// <summary>
        /// This is the same scan for regular expressions, with no IsLikePattern check and no Arabic
        /// question mark handling. Only digits are copied, '?' becomes \d, '*' becomes ".*", and a
        /// trailing '-' is ignored: "(1..3)?-7" gives "[1-3]\d" with excluded ["7"].
        /// </summary>
        public static Tuple<string, List<string>> GetRegexSearchParts(string searchKey)
        {
            var pattern = "";

            var excludedChars = new List<string>();

            for (var i = 0; i < searchKey.Length; i++)
            {
                var character = searchKey[i];

                if (char.IsDigit(character))
                {
                    pattern += character;
                }

                if (character == '?')
                {
                    pattern += @"\d";
                }

                if (character == '*')
                {
                    pattern += ".*";
                }

                if (character == '-' && i + 1 < searchKey.Length)
                {
                    var nextCharacter = searchKey[i + 1];

                    if (nextCharacter == '(')
                    {
                        pattern += "[^";
                        i = i + 1;
                    }
                    
                    else if (char.IsDigit(nextCharacter))
                    {
                        var tempPattern = searchKey.Substring(i + 1);

                        var exclude = "";

                        var j = 0;

                        while (j < tempPattern.Length && char.IsDigit(tempPattern[j]))
                        {
                            exclude += tempPattern[j];

                            j++;
                        }

                        excludedChars.Add(exclude);

                        i += exclude.Length;
                    }
                }

                if (character == '(')
                {
                    pattern += "[";
                }

                if (character == ')')
                {
                    pattern += "]";
                }

                if (character == '.')
                {
                    pattern += "-";

                    i += 1;
                }
            }

            return new Tuple<string, List<string>>(pattern, excludedChars);
        }

        /// <summary>
        /// Drops one leading apostrophe, the marker that stops IsPatternSearching from treating the
        /// key as a pattern, before ClearInput runs.
        /// </summary>
        public static string GetSimpleSearchKey(string searchKey)
        {
            if (searchKey.StartsWith("'"))
            {
                searchKey = searchKey.Remove(0, 1);
            }

            return searchKey.ClearInput(true);
        }

        public static bool IsPatternSearching(string searchKey)
        {
            if (string.IsNullOrEmpty(searchKey))
            {
                return false;
            }

            if (searchKey.Contains("؟"))
            {
                searchKey = searchKey.Replace("؟", "?");
            }

            return !searchKey.StartsWith("'") && RegexHandler.IsMatch(searchKey, SearchPatterns.PatternDetection);
        }

        /// <summary>
        /// Adds whichever end apostrophe is missing, so "abc" and "'abc" both become "'abc'". A
        /// lone "'" both starts and ends with one and comes back unchanged.
        /// </summary>
        public static string GetPatternSearchKey(string searchKey)
        {
            if (!searchKey.StartsWith("'"))
            {
                searchKey = "'" + searchKey;
            }

            if (!searchKey.EndsWith("'"))
            {
                searchKey = searchKey + "'";
            }

            return searchKey;
        }
        
        /// <summary>
        /// Brackets are removed and the rest split on '-': "[10-20]" gives (10, 20), and parts
        /// after the second are ignored. Fewer than two parts or a non-numeric part throws; "-5-3"
        /// also fails, because its first part is "".
        /// </summary>
        public static Tuple<int, int> GetRangeEnds(string searchKey)
        {
            searchKey = searchKey.Replace("[", "").Replace("]", "");

            var endingKeys = searchKey.Split('-');

            return new Tuple<int, int>(int.Parse(endingKeys[0]), int.Parse(endingKeys[1]));
        }
    }
}
