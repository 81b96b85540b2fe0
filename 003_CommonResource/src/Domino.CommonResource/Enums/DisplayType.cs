using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    /// <summary>
    /// Five labelled display choices valued 1 to 4 and 6; 5 is unused.
    /// </summary>
    [ResourceEnum(ArrayName = "displayType")]
    public enum DisplayType
    {
        [ResourceEnumField(FaName = "همه")]
        All = 1,

        [ResourceEnumField(FaName = "گردش دار")]
        WithFlow = 2,

        [ResourceEnumField(FaName = "بدون گردش")]
        WithoutFlow = 3,
        [ResourceEnumField(FaName = "بستانکار")]
        Creditor = 4,
        /// <summary>
        /// Cumulative, Hierarchical, Label and Simple all equal All (1) and carry no label.
        /// </summary>
        Cumulative = All,
        [ResourceEnumField(FaName = "بدهکار")]
        Debtor = 6,
        Hierarchical = All,
        Label = All,
        Simple = All
    }
}
