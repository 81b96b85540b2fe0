using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "amountType")]
    public enum AmountType
    {
        None = 0,
        [ResourceEnumField(FaName = "ریال")]
        Rial = 1,
        [ResourceEnumField(FaName = "میلیون ریال")]
        MillionRial = 2,
        [ResourceEnumField(FaName = "همه")]
        All = 3,
        [ResourceEnumField(FaName = "مبلغ به ارز اصلی")]
        AmountInOriginalCurrency = 4,
        ByThousand = MillionRial,
        [ResourceEnumField(FaName = "پیش فرض")]
        Default = 6,
        [ResourceEnumField(FaName = "استاندارد IFRS")]
        IfrsType = 7,
        [ResourceEnumField(FaName = "اصلی")]
        Main = 8,
        Milion = MillionRial,
        Million = MillionRial,
        MillionRials = MillionRial,
        [ResourceEnumField(FaName = "ارز اصلی")]
        OriginalCurrency = 9,
        Real = Rial,
        ToMillionReal = MillionRial,
        [ResourceEnumField(FaName = "جمع کل")]
        Total = 10
    }
}
