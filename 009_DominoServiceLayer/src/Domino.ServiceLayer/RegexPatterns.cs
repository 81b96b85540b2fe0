namespace Domino.ServiceLayer
{
    /// <summary>
    /// الگوهای عبارت فرمول گره ها
    /// </summary>
    public static class RegexPatterns
    {
        /// <summary>
        /// عملگرهای میان گره های فرمول (همان جداکننده های اجزای فرمول)
        /// </summary>
        public const string OperatorPattern = @"[+\-*/]";
    }
}
