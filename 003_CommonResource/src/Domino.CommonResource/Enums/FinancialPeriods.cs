/*
 * Period roles valued 0 to 9, each with a Persian Description. None (0) shows a dash, Current and
 * the three comparatives take 1 to 4, and actual, budget and projection take 5 to 9.
 */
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
        ThirdComparative = 4,
        [Description("عملکرد واقعی")]
        Actual = 5,
        /// <summary>
        /// According to their labels, ActualBeforLastYear (6) is two years back and ActualLastYear
        /// (7) is one year back.
        /// </summary>
        [Description("عملکرد واقعی دو سال قبل")]
        ActualBeforLastYear = 6,
        [Description("عملکرد واقعی سال قبل")]
        ActualLastYear = 7,
        [Description("بودجه")]
        Budget = 8,
        [Description("پیش بینی")]
        Projection = 9
    }
}
