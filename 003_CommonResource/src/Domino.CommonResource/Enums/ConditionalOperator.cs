/*
 * Comparison and test operators; each attributed member gives a symbol in Name, a Persian label in
 * FaName, or both.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "conditionalOperator")]
    public enum ConditionalOperator
    {
        /// <summary>
        /// None sets only Name, to a dash, and no FaName.
        /// </summary>
        [ResourceEnumField(Name = "-")]
        None = 0,
        /// <summary>
        /// The six comparison operators set Name and FaName to the same symbol, with &lt;&gt; for
        /// Unequal.
        /// </summary>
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
        /// From IsDebtor onward, only FaName is set.
        /// </summary>
        [ResourceEnumField(FaName = "بدهکار")]
        IsDebtor = 7,
        [ResourceEnumField(FaName = "بستانکار")]
        IsCreditor = 8,
        [ResourceEnumField(FaName = "کد 3083")]
        Code_3083 = 9,
        [ResourceEnumField(FaName = "دارای مقدار")]
        IsNotNull = 10,
        [ResourceEnumField(FaName = "بدون مقدار")]
        IsNull = 11,
        /// <summary>
        /// NotEqual equals Unequal (4).
        /// </summary>
        NotEqual = Unequal
    }
}
