/*
 * Checks how user search keys become SQL LIKE or regex patterns. A star matches any run, and a
 * question mark in Latin or Persian form matches one digit. A dash-prefixed parenthesis becomes a
 * negated class, and a dash between two numbers gives the lower bound as the pattern and the upper
 * bound as the second part.
 */
using System;
using Domino.Utility.Helper;
using Xunit;

namespace Domino.Tests.Utility
{
    public class SearchHelperTests
    {
        [Theory]
        [InlineData("12*", "12%", "")]
        [InlineData("12?", "12[0-9]", "")]
        [InlineData("12؟", "12[0-9]", "")]
        [InlineData("-(12)", "[^12]", "")]
        [InlineData("12-15", "12", "15")]
        public void LikeSearchTurnsWildcardsIntoSqlLike(string searchKey, string pattern, string excluded)
        {
            var parts = SearchHelper.GetLikeSearchParts(searchKey);

            Assert.Equal(pattern, parts.Item1);
            Assert.Equal(excluded, string.Join(",", parts.Item2));
        }

        [Theory]
        [InlineData("12*", @"12.*")]
        [InlineData("12?", @"12\d")]
        public void RegexSearchTurnsWildcardsIntoRegex(string searchKey, string pattern)
        {
            Assert.Equal(pattern, SearchHelper.GetRegexSearchParts(searchKey).Item1);
        }

        /// <summary>
        /// A key that starts with a quote is taken literally, as is a key with no wildcard, and an
        /// empty key is not a pattern.
        /// </summary>
        [Theory]
        [InlineData("12*", true)]
        [InlineData("'12*", false)]
        [InlineData("1203", false)]
        [InlineData("", false)]
        public void QuotedOrPlainKeysAreNotPatterns(string searchKey, bool expected)
        {
            Assert.Equal(expected, SearchHelper.IsPatternSearching(searchKey));
        }

        [Fact]
        public void CodeSearchPatternMatchesWholeCodes()
        {
            // # stands for one digit and * for any number of them, anchored so the whole code must
            // match. GetRangeEnds reads the two numbers of a bracketed range.
            Assert.Equal(@"^(1\d{1}3\d*)$", SearchHelper.GenerateCodeSearchPattern("1#3*"));
            Assert.Equal(Tuple.Create(12, 15), SearchHelper.GetRangeEnds("[12-15]"));
        }
    }
}
