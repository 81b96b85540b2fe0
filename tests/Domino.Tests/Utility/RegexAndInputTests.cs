/*
 * Checks the regex and text-input helpers: matching with trimming and optional case folding,
 * collecting matches, replacing spaces, and detecting arithmetic text. It also checks two input
 * cleaners that differ in how much markup they keep.
 */
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Xunit;

namespace Domino.Tests.Utility
{
    public class RegexAndInputTests
    {
        /// <summary>
        /// Input is trimmed before matching, and case is ignored only when asked. Null never
        /// matches, not even .*.
        /// </summary>
        [Theory]
        [InlineData("ABC", "^abc$", false, false)]
        [InlineData("ABC", "^abc$", true, true)]
        [InlineData(" abc ", "^abc$", false, true)]
        [InlineData(null, ".*", false, false)]
        public void IsMatchTrimsAndHonoursIgnoreCase(string expression, string pattern, bool ignoreCase, bool expected)
        {
            Assert.Equal(expected, expression.IsMatch(pattern, ignoreCase));
        }

        [Fact]
        public void FindMatchesAndSpaceRules()
        {
            Assert.Equal(new[] { "12", "7" }, "a12 b7".FindMatches(@"\d+"));
            Assert.Equal("a-b-c", "a b c".ReplaceSpaces("-"));
            Assert.True("(a+b)".IsArithmetic());
            Assert.False("ab".IsArithmetic());
        }

        [Fact]
        public void ClearInputUnifiesPersianLettersDigitsAndDropsHtml()
        {
            // ClearInput maps Arabic letter forms and Persian digits to the forms shown and strips
            // every tag, dropping the script's content with it.
            Assert.Equal("علی کیا 123 x", "علي كيا ۱۲۳ <b>x</b><script>alert(1)</script>".ClearInput());
        }

        [Fact]
        public void CleanInputKeepsMarkupButDropsScriptTags()
        {
            // CleanInput keeps other tags but removes the script tags themselves, which leaves
            // their inner text.
            Assert.Equal("کیا <b>x</b>alert(1)", "كيا <b>x</b><script>alert(1)</script>".CleanInput());
        }
    }
}
