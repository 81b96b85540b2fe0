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
        [ResourceEnumField(FaName = "هزار ریال")]
        ByThousand = 5,
        [ResourceEnumField(FaName = "پیش فرض")]
        Default = 6,
        [ResourceEnumField(FaName = "استاندارد IFRS")]
        IfrsType = 7,
        [ResourceEnumField(FaName = "اصلی")]
        Main = 8,
        [ResourceEnumField(FaName = "میلیون ریال")]
        Milion = MillionRial,
        [ResourceEnumField(FaName = "میلیون ریال")]
        Million = MillionRial,
        [ResourceEnumField(FaName = "میلیون ریال")]
        MillionRials = MillionRial,
        [ResourceEnumField(FaName = "ارز اصلی")]
        OriginalCurrency = 9,
        [ResourceEnumField(FaName = "ریال")]
        Real = Rial,
        [ResourceEnumField(FaName = "میلیون ریال")]
        ToMillionReal = MillionRial,
        [ResourceEnumField(FaName = "جمع کل")]
        Total = 10
    }
}
