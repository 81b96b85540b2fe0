using Domino.CommonResource.Constants;

namespace Domino.CommonResource.Patterns
{
    // The conditions of dynamic documents, written as ConditionTranslator reads them (its key ends at the first "']",
    // the left side is the first [order] after it, the operator follows the next "']" and ends at the next "'",
    // the right side is '<type>'][<value>] (GetRightSidePhraseType / GetIndex), and its last "'" closes the set):
    // (['cs1'][1]['table'] = 'text'][A1]')] & ['cs2'][2]['table'] isnull')])
    // the aggregation keeps each set's key: (['cs1&['cs2) and is read back by its 'c' (TurnConditionToBsonQuery)
    public static class ConditionPatterns
    {
        private const string Key = @"\['" + ConditionPhrases.ConditionSetAbbreviation + @"\d+";
        private const string Column = @"\[\d+\]";
        private const string Left = Key + @"'\]\s*" + Column + @"\['table'\]\s*";
        private const string Value = @"\[[^\]]*\]";
        private const string End = @"\s*'\)\]";
        private const string NullCheckOperator = @"(isnull|isnotnull|istrue|isempty)";
        private const string CompareOperator = @"(<>|>=|<=|=|>|<)";
        private const string TextOperator = @"(contain|notin|in|match|notlike|like)";
        private const string ValueType = @"'(int|text|decimal|money|date|value|enum|pattern|likepattern)'\]";
        private const string ColumnType = @"'(table|selfcolumns|childtablecolumn)'\]";
        private const string ListType = @"'(listint|listtext|listenum|listdate)'\]";

        public const string PersianDatePattern = @"^1[34]\d{2}/?(0[1-9]|1[0-2])/?(0[1-9]|[12]\d|3[01])$";

        // the left side of a set: [2]
        public const string ExactTablePhrase = Column;

        // ['cs1'][2]['table'] isnull')]
        public const string ExactOneSidePharse = @"^" + Left + NullCheckOperator + End;

        // ['cs1'][7]['table'] > 'formula'][1200+33*2]')]
        public const string ExactTwoSidePhrase1 = @"^" + Left + CompareOperator + @"\s*'formula'\]" + Value + End;
        // ['cs1'][2]['table'] > 'int'][2]')]
        public const string ExactTwoSidePhrase2 = @"^" + Left + CompareOperator + @"\s*" + ValueType + Value + End;
        // ['cs1'][2]['table'] > 'table'][6]')]
        public const string ExactTwoSidePhrase3 = @"^" + Left + CompareOperator + @"\s*" + ColumnType + Value + End;
        // ['cs1'][2]['table'] in 'listtext'][a,b]')]
        public const string ExactTwoSidePhrase4 = @"^" + Left + TextOperator + @"\s*" + ListType + Value + End;
        // ['cs1'][555]['table'] like 'likepattern'][abc*]')]
        public const string ExactTwoSidePhrase5 = @"^" + Left + TextOperator + @"\s*" + ValueType + Value + End;
        // ['cs1'][2]['table'] in 'table'][6]')]
        public const string ExactTwoSidePhrase6 = @"^" + Left + TextOperator + @"\s*" + ColumnType + Value + End;

        private const string Phrase = Left + @"(" + NullCheckOperator + @"|(" + CompareOperator + "|" + TextOperator + @")\s*'[a-z]+'\]" + Value + @")" + End;

        // sets joined by & and |, in balanced parentheses
        public const string ConditionAggregationPhrase = @"^\s*(?:\((?<open>)|\)(?<-open>)|" + Phrase + @"|[&|]|\s)+(?(open)(?!))$";

        // the same expression with each set put in place of its key: (['cs1&['cs2)
        public const string ConditionAggregation = @"^\s*(?:\((?<open>)|\)(?<-open>)|" + Key + @"|[&|]|\s)+(?(open)(?!))$";
    }
}
