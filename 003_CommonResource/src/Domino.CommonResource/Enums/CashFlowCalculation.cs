/*
 * Cash-flow calculation rules with Persian FaName labels. The values run without gaps from None at
 * 0 to SumWithSecondPeriodValue at 22. Null and Undefined are the only aliases, and both stand for
 * None.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "cashFlowCalculation")]
    public enum CashFlowCalculation
    {
        [ResourceEnumField(FaName = "-")]
        None = 0,
        /// <summary>
        /// Members 1 to 4 pair the current period with the first or second comparative period, in
        /// both orders, as their FaName labels state; swapping two of them reverses which period is
        /// subtracted.
        /// </summary>
        [ResourceEnumField(FaName = "دوره جاری منهای دوره مقایسه ای اول")]
        CurrentFirst = 1,
        [ResourceEnumField(FaName = "دوره مقایسه ای اول منهای دوره جاری")]
        FirstCurrent = 2,
        [ResourceEnumField(FaName = "دوره جاری منهای دوره مقایسه ای دوم")]
        CurrentSecond = 3,
        [ResourceEnumField(FaName = "دوره مقایسه ای دوم منهای دوره جاری")]
        SecondCurrent = 4,
        [ResourceEnumField(FaName = "دوره جاری")]
        Current = 5,
        [ResourceEnumField(FaName = "انباشته")]
        Accumulate = 6,
        /// <summary>
        /// Renaming any member changes what Enum.Parse accepts and what ToString returns, while the
        /// stored numbers stay the same.
        /// </summary>
        [ResourceEnumField(FaName = "دارایی")]
        Activ = 7,
        [ResourceEnumField(FaName = "کاهش دارایی")]
        ActivDown = 8,
        [ResourceEnumField(FaName = "دارایی منفی")]
        ActivMincus = 9,
        [ResourceEnumField(FaName = "خرید و فروش")]
        BuySell = 10,
        [ResourceEnumField(FaName = "مقدار دوره اول")]
        FirstPeriodValue = 11,
        [ResourceEnumField(FaName = "یکسان")]
        Identic = 12,
        [ResourceEnumField(FaName = "دستی")]
        Manual = 13,
        [ResourceEnumField(FaName = "تفاضل منفی جریان ناخالص")]
        NegativeDiffGrossFlow = 14,
        [ResourceEnumField(FaName = "تفاضل منفی جریان خالص")]
        NegativeDiffNetFlow = 15,
        /// <summary>
        /// Null equals None (0), and so does Undefined at the end.
        /// </summary>
        Null = None,
        /// <summary>
        /// PasivDoWn takes 16, directly after NegativeDiffNetFlow (15), which keeps the sequence
        /// unbroken.
        /// </summary>
        [ResourceEnumField(FaName = "کاهش بدهی")]
        PasivDoWn = 16,
        [ResourceEnumField(FaName = "بدهی منفی")]
        PasivMincus = 17,
        [ResourceEnumField(FaName = "تفاضل مثبت جریان ناخالص")]
        PositiveDiffGrossFlow = 18,
        [ResourceEnumField(FaName = "تفاضل مثبت جریان خالص")]
        PositiveDiffNetFlow = 19,
        [ResourceEnumField(FaName = "مقدار دوره قبل")]
        PreviousValue = 20,
        [ResourceEnumField(FaName = "جمع با مقدار دوره اول")]
        SumWithFirstPeriodValue = 21,
        [ResourceEnumField(FaName = "جمع با مقدار دوره دوم")]
        SumWithSecondPeriodValue = 22,
        Undefined = None
    }
}
