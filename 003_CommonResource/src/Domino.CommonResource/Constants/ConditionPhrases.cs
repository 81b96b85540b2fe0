/*
 * String constants for condition phrases in two groups, operator signs from EqualSign to
 * NotLikeSign and value-kind phrases from TextPhrase to CalculationTablePhrase, plus one
 * abbreviation; every value is distinct.
 */
namespace Domino.CommonResource.Constants
{
    public static class ConditionPhrases
    {
        public const string EqualSign = "=";
        public const string UnEqualSign = "<>";
        /// <summary>
        /// "&gt;" and "&lt;" are prefixes of "&gt;=", "&lt;=" and "&lt;&gt;", so any scan that
        /// matches these signs inside longer text must try the two-character signs first, or
        /// "&lt;=" reads as "&lt;" followed by "=".
        /// </summary>
        public const string GreaterThanSign = ">";
        public const string LessThanSign = "<";
        public const string GreaterThanOrEqualSign = ">=";
        public const string LessThanOrEqualSign = "<=";
        /// <summary>
        /// The word operators are lowercase and unspaced, so an ordinal comparison finds no match
        /// for input such as "IsNull" or "is null" unless it is lowercased and joined first.
        /// </summary>
        public const string IsNullSign = "isnull";
        public const string IsNotNullSign = "isnotnull";
        public const string IsTrueSign = "istrue";
        public const string IsFalseSign = "isfalse";
        public const string ContainSign = "contain";
        public const string InSign = "in";
        public const string NotInSign = "notin";
        public const string MatchSign = "match";
        public const string LikeSign = "like";
        public const string NotLikeSign = "notlike";
        public const string TextPhrase = "text";
        public const string IntPhrase = "int";
        public const string DecimalPhrase = "decimal";
        public const string MoneyPhrase = "money";
        public const string FormulaPhrase = "formula";
        public const string DatePhrase = "date";
        public const string TablePhrase = "table";
        public const string ListIntPhrase = "listint";
        public const string ListTextPhrase = "listtext";
        public const string ListEnumPhrase = "listenum";
        public const string ListDatePhrase = "listdate";
        public const string PatternPhrase = "pattern";
        public const string LikePatternPhrase = "likepattern";
        public const string EnumPhrase = "enum";
        public const string GeneralValuePhrase = "value";
        public const string SourceTablePhrase = "sourcetable";
        public const string CalculationTablePhrase = "calculationtable";
        public const string ConditionSetAbbreviation = "cs";
    }
}
