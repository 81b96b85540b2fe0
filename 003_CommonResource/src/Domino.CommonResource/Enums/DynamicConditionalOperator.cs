/*
 * Comparison operators valued 0 to 16. Each member has a Name holding its symbol or keyword
 * phrase, plus a FaName for display.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "dynamicConditionalOperators")]
    public enum DynamicConditionalOperator
    {
        /// <summary>
        /// None (0) is the default and sets only Name, so it has no FaName. Undefined is its alias.
        /// </summary>
        [ResourceEnumField(Name = "-")]
        None = 0,

        [ResourceEnumField(Name = ">", FaName = ">")]
        GreaterThan = 1,

        [ResourceEnumField(Name = "<", FaName = "<")]
        LessThan = 2,

        [ResourceEnumField(Name = "=", FaName = "=")]
        Equal = 3,

        [ResourceEnumField(Name = "<>", FaName = "<>")]
        Unequal = 4,

        [ResourceEnumField(Name = ">=", FaName = ">=")]
        GreaterThanOrEqual = 5,

        [ResourceEnumField(Name = "<=", FaName = "<=")]
        LessThanOrEqual = 6,

        /// <summary>
        /// From IsNull onward, Name holds a phrase such as "= null" rather than a bare operator
        /// symbol.
        /// </summary>
        [ResourceEnumField(Name = "= null", FaName = "بدون مقدار")]
        IsNull = 7,

        [ResourceEnumField(Name = "<> null", FaName = "دارای مقدار")]
        IsNotNull = 8,

        [ResourceEnumField(Name = "= true", FaName = "درست")]
        IsTrue = 9,

        [ResourceEnumField(Name = "= false", FaName = "نادرست")]
        IsFalse = 10,

        /// <summary>
        /// Contain (11), Match (14) and Like (15) are distinct values. The aliases IncludeString,
        /// IncludeRegex, Regex and IncludeListRegex resolve to them.
        /// </summary>
        [ResourceEnumField(Name = "= contain", FaName = "شامل")]
        Contain = 11,

        [ResourceEnumField(Name = "= in", FaName = "In")]
        In = 12,

        [ResourceEnumField(Name = "= not in", FaName = "Not In")]
        NotIn = 13,

        [ResourceEnumField(Name = "= match", FaName = "Match")]
        Match = 14,

        [ResourceEnumField(Name = "= like", FaName = "Like")]
        Like = 15,

        [ResourceEnumField(Name = "= not like", FaName = "Not Like")]
        NotLike = 16,
        /// <summary>
        /// Aliases carry no attribute; for example, GreatThan resolves to 1 and NotEqual to 4.
        /// </summary>
        GreatThan = GreaterThan,
        GreaterThanAndEqual = GreaterThanOrEqual,
        IncludeList = In,
        IncludeListRegex = Like,
        IncludeRegex = Match,
        IncludeString = Contain,
        LessThanAndEqual = LessThanOrEqual,
        NotEqual = Unequal,
        NotIncludeList = NotIn,
        NotIncludeListRegex = NotLike,
        Regex = Match,
        Undefined = None
    }
}
