namespace Domino.ServiceLayer
{
    /// <summary>
    /// کلیدهای مقادیر پیام های خطای مجله ها
    /// </summary>
    public static class KeyValuePairs
    {
        public const string FinancialStatementTitle = "FinancialStatementTitle";
        public const string PageNumber = "PageNumber";
    }

    /// <summary>
    /// الگوهای قالب بندی متن
    /// </summary>
    public static class FormatStringPatterns
    {
        /// <summary>
        /// شماره با نقطه (مانند "3. ")
        /// </summary>
        public const string NumberAndDotPositionPattern = "{0}. ";
    }
}
