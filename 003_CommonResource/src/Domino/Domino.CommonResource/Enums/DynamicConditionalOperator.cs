using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "dynamicConditionalOperators")]
    public enum DynamicConditionalOperator
    {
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

        [ResourceEnumField(Name = "= null", FaName = "بدون مقدار")]
        IsNull = 7,

        [ResourceEnumField(Name = "<> null", FaName = "دارای مقدار")]
        IsNotNull = 8,

        [ResourceEnumField(Name = "= true", FaName = "درست")]
        IsTrue = 9,

        [ResourceEnumField(Name = "= false", FaName = "نادرست")]
        IsFalse = 10,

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
        GreatThan = GreaterThan,
        GreaterThanAndEqual = GreaterThanOrEqual,
        [ResourceEnumField(FaName = "شامل فهرست")]
        IncludeList = 17,
        [ResourceEnumField(FaName = "شامل الگوهای فهرست")]
        IncludeListRegex = 18,
        [ResourceEnumField(FaName = "شامل الگو")]
        IncludeRegex = 19,
        [ResourceEnumField(FaName = "شامل متن")]
        IncludeString = 20,
        LessThanAndEqual = LessThanOrEqual,
        NotEqual = Unequal,
        [ResourceEnumField(FaName = "شامل فهرست نباشد")]
        NotIncludeList = 21,
        [ResourceEnumField(FaName = "شامل الگوهای فهرست نباشد")]
        NotIncludeListRegex = 22,
        [ResourceEnumField(FaName = "الگو")]
        Regex = 23,
        [ResourceEnumField(FaName = "تعریف نشده")]
        Undefined = 24
    }
}
