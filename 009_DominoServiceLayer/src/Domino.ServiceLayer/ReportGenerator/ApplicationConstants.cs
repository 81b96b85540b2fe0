namespace Domino.ServiceLayer
{
    /// <summary>
    /// ثابت های کارهای نگهداری قالب های گزارش
    /// </summary>
    public static class ApplicationConstants
    {
        /// <summary>
        /// آخرین سطر گزارش کار بازنویسی json محتوای قالب ها وقتی کار تا پایان انجام شده است
        /// </summary>
        public const string CustomLoggerSuccessKeyWord = "ReformatJsonCompletedSuccessfully";
    }
}
