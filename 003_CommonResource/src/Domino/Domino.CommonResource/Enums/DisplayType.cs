using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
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
        [ResourceEnumField(FaName = "انباشته")]
        Cumulative = 5,
        [ResourceEnumField(FaName = "بدهکار")]
        Debtor = 6,
        [ResourceEnumField(FaName = "سلسله مراتبی")]
        Hierarchical = 7,
        [ResourceEnumField(FaName = "عنوان")]
        Label = 8,
        [ResourceEnumField(FaName = "ساده")]
        Simple = 9
    }
}
