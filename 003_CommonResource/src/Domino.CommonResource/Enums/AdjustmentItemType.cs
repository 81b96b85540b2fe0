/*
 * Adjustment item kinds with Persian FaName labels; every unattributed member aliases an
 * attributed one. No member has value zero, so an uninitialized field holds an undefined value.
 */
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
        Variance = 5,
        [ResourceEnumField(FaName = "مطلق")]
        Absolute = 6,
        /// <summary>
        /// Auto and AutoItem, along with Formula further down, all equal Automatic (2).
        /// </summary>
        Auto = Automatic,
        AutoItem = Automatic,
        /// <summary>
        /// BalanceAdjustment equals Balance (4), not Variance (5).
        /// </summary>
        BalanceAdjustment = Balance,
        /// <summary>
        /// BalanceSheetItem jumps to 10; the values 7 to 9, 13, 14, 18 and 22 belong to no member,
        /// so casting them yields undefined values.
        /// </summary>
        [ResourceEnumField(FaName = "قلم ترازنامه")]
        BalanceSheetItem = 10,
        [ResourceEnumField(FaName = "شاخص پایه")]
        BaseIndex = 11,
        [ResourceEnumField(FaName = "داده")]
        Data = 12,
        Formula = Automatic,
        /// <summary>
        /// ManualItem equals Manual (1).
        /// </summary>
        ManualItem = Manual,
        [ResourceEnumField(FaName = "اصلاحی")]
        Modification = 15,
        [ResourceEnumField(FaName = "سایر اقلام ترازنامه")]
        OtherBalanceSheetItem = 16,
        [ResourceEnumField(FaName = "درصدی")]
        Percentage = 17,
        /// <summary>
        /// PercentageItem equals Percentage (17).
        /// </summary>
        PercentageItem = Percentage,
        [ResourceEnumField(FaName = "دریافتی")]
        Received = 19,
        [ResourceEnumField(FaName = "مقدار واحد")]
        SingleValue = 20,
        [ResourceEnumField(FaName = "اعتبارسنجی")]
        Validation = 21,
        /// <summary>
        /// VarianceItem equals Variance (5).
        /// </summary>
        VarianceItem = Variance,
        [ResourceEnumField(FaName = "متغیر")]
        Varied = 23,
        [ResourceEnumField(FaName = "دارای عبارت")]
        WithExpression = 24
    }
}
