namespace Domino.ServiceLayer
{
    /// <summary>
    /// نام برگه های اکسل گزارش های قانون نگاشت
    /// </summary>
    public static class EntityNamesConstants
    {
        public const string RulePreview = "پیش نمایش قانون";

        /// <summary>
        /// {0}: کد قانون نگاشت
        /// </summary>
        public const string RuleResultSheetName = "نتیجه قانون {0}";
    }
}
