/*
 * Assignment kinds with Persian FaName labels; None is zero, and Manually is the only alias, equal
 * to Manual (11).
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "assignmentType")]
    public enum AssignmentType
    {
        [ResourceEnumField(FaName = "نامشخص")]
        None = 0,
        /// <summary>
        /// Mapping starts at 2; no member has value 1, so Enum.IsDefined returns false for it.
        /// </summary>
        [ResourceEnumField(FaName = "نگاشت")]
        Mapping = 2,
        [ResourceEnumField(FaName = "بارگذاری فایل")]
        Import = 3,
        [ResourceEnumField(FaName = "فرمول")]
        Formula = 4,
        [ResourceEnumField(FaName = "حساب")]
        Account = 5,
        [ResourceEnumField(FaName = "فیلد محاسباتی")]
        CalculationField = 6,
        [ResourceEnumField(FaName = "خروجی ستونی")]
        ColumnOutput = 7,
        [ResourceEnumField(FaName = "تلفیقی")]
        Consolidated = 8,
        [ResourceEnumField(FaName = "جزئیات")]
        Detail = 9,
        [ResourceEnumField(FaName = "خروجی")]
        Export = 10,
        [ResourceEnumField(FaName = "دستی")]
        Manual = 11,
        Manually = Manual,
        /// <summary>
        /// OnBothLevels is 13 because 12 is unused; like 1, the value 12 casts to an undefined
        /// value.
        /// </summary>
        [ResourceEnumField(FaName = "هر دو سطح")]
        OnBothLevels = 13,
        [ResourceEnumField(FaName = "مقدار مرجع")]
        ReferenceValue = 14,
        [ResourceEnumField(FaName = "خروجی سطری")]
        RowOutput = 15,
        [ResourceEnumField(FaName = "جمع جزء")]
        Subtotal = 16,
        [ResourceEnumField(FaName = "ثبت شده")]
        Written = 17,
        /// <summary>
        /// Value, at 18, is the highest member.
        /// </summary>
        [ResourceEnumField(FaName = "مقدار")]
        Value = 18
    }
}
