namespace Domino.ServiceLayer
{
    /// <summary>
    /// عنوان فرایندهای در حال اجرا (پیش از مشخصات هر فرایند)
    /// </summary>
    public static class ProcessLabels
    {
        /// <summary>
        /// Prefixes placed before the process details in the titles built by GetTitle.
        /// </summary>
        public const string Document = "محاسبه اسناد";
        public const string CreatePdf = "ایجاد فایل PDF";
        public const string GetStatement = "دریافت گزارش";
        public const string Consolidation = "تلفیق";
        public const string Connection = "اجرای اتصال";
    }
}
