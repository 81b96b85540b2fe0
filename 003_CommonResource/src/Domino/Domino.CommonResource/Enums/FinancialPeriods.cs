using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    public enum FinancialPeriods
    {
        [Description("-")]
        None = 0,
        [Description("دوره مالی جاری")]
        Current = 1,
        [Description("دوره مقایسه ای اول")]
        FirstComparative = 2,
        [Description("دوره مقایسه ای دوم")]
        SecondComparative = 3,
        [Description("دوره مقایسه ای سوم")]
        ThirdComparative = 4
    }
}
