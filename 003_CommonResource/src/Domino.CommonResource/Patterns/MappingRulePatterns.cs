/*
 * Defines the regex strings for mapping rule conditions: code conditions such as AndCode(pattern),
 * length conditions such as LengthEqualTo(5), compare modes, and an older short syntax of c(...),
 * lg/lt/le(...) and s/b/e. The Exact forms put TablePatterns.ExactCompareFunctionName in front,
 * and the closing constants are plain signs rather than regexes.
 */
namespace Domino.CommonResource.Patterns
{
    public static class MappingRulePatterns
    {
        public static string IntPhrase = @"\d+";
        public static string PatternPhrase = @"[^\(]+";

        public static string ComparePhrase = @"(Exact|Start|End|Contain)";
        public static string CompareCodePhrase = @"(AndCode|OrCode)";

        public static string CompareLengthPhrase = @"(LengthGreaterThan|LengthLessThan|LengthEqualTo)";

        /// <summary>
        /// PatternPhrase stops at '(', so AndCode(abc) captures "abc", while a pattern holding '('
        /// cannot match.
        /// </summary>
        public static string CodePhrase = @"(" + CompareCodePhrase + @"\((" + PatternPhrase + @")\))";

        public static string LengthPhrase = @"(" + CompareLengthPhrase + @"\((" + IntPhrase + @")\))";

        public static string ExactComparePhrase = TablePatterns.ExactCompareFunctionName + ComparePhrase;
        public static string ExactCodePhrase = TablePatterns.ExactCompareFunctionName + CodePhrase;
        public static string ExactLengthPhrase = TablePatterns.ExactCompareFunctionName + LengthPhrase;

        private static readonly string _olderCodePhrase = @"(c\(" + PatternPhrase + @"\))";
        private static readonly string _olderLengthPhrase = @"(l(g|t|e)\((" + IntPhrase + @")\))";
        private static readonly string _olderComparePhrase = @"(s|b|e)";

        private static readonly string ConditionPhrase = @"(" + CodePhrase + "|" + LengthPhrase + ")";

        /// <summary>
        /// One condition, or a first one followed by a comma and any number of "~"-prefixed
        /// conditions, as in "AndCode(12),~LengthLessThan(8)".
        /// </summary>
        public static string ConditionAggregationPhrase = @"(" + ConditionPhrase + @")|(" + ConditionPhrase +
                                                          @",(~" + ConditionPhrase + @")*)";

        /// <summary>
        /// Anchored older-syntax version with the same grouping over c(...) and lg/lt/le(n),
        /// optionally ending in "~", TablePatterns.VariantCompareFunctionName and one of s, b or e,
        /// e.g. "c(ab),~lg(3)".
        /// </summary>
        public static string ConditionAggregation = @"^((" + _olderCodePhrase + "|" + _olderLengthPhrase + ")|((" +
                                                    _olderCodePhrase + "|" + _olderLengthPhrase + "),(~"+
                                                    _olderCodePhrase + "|" + _olderLengthPhrase + ")*))(~" +
                                                    TablePatterns.VariantCompareFunctionName + _olderComparePhrase +
                                                    ")?$";

        // Signs RuleTranslator looks for (IndexOf) to cut the parts of a rule item
        public const string NumberSignPattern = "#";
        public const string EqualSignPattern = "=";
        public const string DoubleQuotePattern = "\"";
        public const string BracketPattern = "]";
        public const string QuestionSignPattern = "?";
    }
}
