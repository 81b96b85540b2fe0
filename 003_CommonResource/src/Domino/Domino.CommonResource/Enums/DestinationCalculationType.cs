using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "destinationCalculationType")]
    public enum DestinationCalculationType
    {
        [ResourceEnumField(FaName = "ایجاد")]
        Create = 1,

        [ResourceEnumField(FaName = "مقداردهی")]
        SetValue = 2,
        [ResourceEnumField(FaName = "با جدول محاسبات")]
        ByCalculationTable = 3,
        [ResourceEnumField(FaName = "با شرط")]
        ByCondition = 4,
        [ResourceEnumField(FaName = "سند")]
        Document = 5,
        [ResourceEnumField(FaName = "بی اثر در محاسبه")]
        NotInfluentialOnCalculation = 6,
        [ResourceEnumField(FaName = "ردیف")]
        Row = 7
    }
}
