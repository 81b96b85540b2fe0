using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "adjustmentItemType")]
    public enum AdjustmentItemType
    {
        [ResourceEnumField(FaName = "دستی")]
        Manual = 1,
        [ResourceEnumField(FaName = "اتوماتیک")]
        Automatic = 2,
        [ResourceEnumField(FaName = "جریان وجوه نقد")]
        CashFlow = 3,
        [ResourceEnumField(FaName = "بستن حساب")]
        Balance = 4,
        [ResourceEnumField(FaName = "بالانس")]
        Variance = 5
    }
}
