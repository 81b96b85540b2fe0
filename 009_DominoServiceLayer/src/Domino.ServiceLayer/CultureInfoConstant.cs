namespace Domino.ServiceLayer
{
    /// <summary>
    /// قالب های متن سلول های جدول گزارش (شماره ردیف، گره در متن و فهرست شرکت ها)
    /// </summary>
    public static class CultureInfoConstant
    {
        /// <summary>
        /// شماره ردیف داده در ستون شماره
        /// </summary>
        public const string IndexFormat = "{0}";

        /// <summary>
        /// گره در متن سلول (همان الگوی ReportGeneratorPatterns.TreeNodePattern)
        /// </summary>
        public const string NodeConsIdFormat = "[node:{0}]";

        /// <summary>
        /// جداکننده نام شرکت ها در متن سلول
        /// </summary>
        public const string LinkConsList = "،";
    }
}
