using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "balancesheetType")]
    public enum BalancesheetType
    {
        [ResourceEnumField(FaName = "دستی")]
        Manual = 1,
        [ResourceEnumField(FaName = "اتوماتیک")]
        Automatic = 2,
        [ResourceEnumField(FaName = "جاری")]
        Current = 3,
        [ResourceEnumField(FaName = "اکسل")]
        Excel = 4,
        [ResourceEnumField(FaName = "جدول")]
        Table = 5
    }
}
