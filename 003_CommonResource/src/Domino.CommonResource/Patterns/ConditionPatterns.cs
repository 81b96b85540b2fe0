namespace Domino.CommonResource.Patterns
{
    // The conditions of dynamic documents (ConditionTranslator), written as in its samples:
    // (([2] > '2' & ([2] < '123' | [6] > '512' )) | [555] LIKE '%abc%')
    // a phrase is a column [order], an operator and, except for the null checks, a right side:
    // a value '...', a column [order], a formula ('...' ...), or a list ('...','...')
    public static class ConditionPatterns
    {
        private const string Column = @"\[\s*\d+\s*\]";
        private const string Value = @"'[^']*'";
        private const string NullCheckOperator = @"(isnull|isnotnull|istrue|isfalse|isempty)";
        private const string CompareOperator = @"(<>|>=|<=|=|>|<)";
        private const string TextOperator = @"(contain|notin|in|match|notlike|like)";

        public const string PersianDatePattern = @"^1[34]\d{2}/?(0[1-9]|1[0-2])/?(0[1-9]|[12]\d|3[01])$";

        // the left side of a phrase
        public const string ExactTablePhrase = Column;

        // [2] isnull
        public const string ExactOneSidePharse = @"^" + Column + @"\s*" + NullCheckOperator + @"\b";

        // [7] > ('1200+33*2' / [3])
        public const string ExactTwoSidePhrase1 = @"^" + Column + @"\s*" + CompareOperator + @"\s*\(\s*" + Value + @"[^()]*\)";
        // [2] > '2'
        public const string ExactTwoSidePhrase2 = @"^" + Column + @"\s*" + CompareOperator + @"\s*" + Value;
        // [2] > [6]
        public const string ExactTwoSidePhrase3 = @"^" + Column + @"\s*" + CompareOperator + @"\s*" + Column;
        // [2] in ('a','b')
        public const string ExactTwoSidePhrase4 = @"^" + Column + @"\s*" + TextOperator + @"\s*\(\s*" + Value + @"(\s*,\s*" + Value + @")*\s*\)";
        // [555] like '%abc%'
        public const string ExactTwoSidePhrase5 = @"^" + Column + @"\s*" + TextOperator + @"\s*" + Value;
        // [2] in [6]
        public const string ExactTwoSidePhrase6 = @"^" + Column + @"\s*" + TextOperator + @"\s*" + Column;

        private const string Phrase = Column + @"\s*((" + NullCheckOperator + @")|((" + CompareOperator + "|" + TextOperator + @")\s*(" +
                                      Value + "|" + Column + @"|\([^()]*\))))";

        // phrases joined by & and |, in balanced parentheses
        public const string ConditionAggregationPhrase = @"^\s*(?:\((?<open>)|\)(?<-open>)|" + Phrase + @"|[&|]|\s)+(?(open)(?!))$";

        // the same expression after each phrase is put in place of its key (the column): [2]&([6]|[7])
        public const string ConditionAggregation = @"^\s*(?:\((?<open>)|\)(?<-open>)|" + Column + @"|[&|]|\s)+(?(open)(?!))$";
    }
}
