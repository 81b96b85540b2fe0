using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "cashFlowCalculation")]
    public enum CashFlowCalculation
    {
        [ResourceEnumField(FaName = "-")]
        None = 0,
        [ResourceEnumField(FaName = "دوره جاری منهای دوره مقایسه ای اول")]
        CurrentFirst = 1,
        [ResourceEnumField(FaName = "دوره مقایسه ای اول منهای دوره جاری")]
        FirstCurrent = 2,
        [ResourceEnumField(FaName = "دوره جاری منهای دوره مقایسه ای دوم")]
        CurrentSecond = 3,
        [ResourceEnumField(FaName = "دوره مقایسه ای دوم منهای دوره جاری")]
        SecondCurrent = 4,
        [ResourceEnumField(FaName = "دوره جاری")]
        Current = 5
    }
}
