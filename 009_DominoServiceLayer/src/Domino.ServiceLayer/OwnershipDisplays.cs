using Domino.CommonResource.Constants;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// نوع های درصد مالکیت در کدهای مالکیت فرمول ها (%مالک-نوع-سرمایه پذیر) و مقادیر ثابت آن ها
    /// </summary>
    public static class CommonDisplays
    {
        /// <summary>
        /// These names form the middle part of the ownership codes "owner-type-affiliate" built and
        /// parsed in OwnershipService; changing them changes every such code.
        /// </summary>
        public const string DirectOwnership = FormulaOwnerships.DirectOwnership;
        public const string InDirectOwnership = FormulaOwnerships.IndirectOwnership;
        public const string TotalOwnership = FormulaOwnerships.TotalOwnership;
        public const string MinorityShare = FormulaOwnerships.MinorityPercentage;

        /// <summary>
        /// مالکیت صفر درصد
        /// </summary>
        public const string Percent0 = "0 %";

        /// <summary>
        /// درصد مالکیتی که معنا ندارد (عددی نیست و فرمول آن محاسبه نمی شود)
        /// </summary>
        public const string PercentNA = "N/A";
    }

    /// <summary>
    /// متن نمایش درصدهای مالکیت (بدون نشانه درصد)
    /// </summary>
    public static class AmountFormat
    {
        /// <summary>
        /// Same placeholders as CommonDisplays, without the percent sign, for the Text of the
        /// ownership grid cells.
        /// </summary>
        public const string Percent0 = "0";
        public const string PercentNA = "N/A";
    }
}
