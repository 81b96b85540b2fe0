namespace Domino.ServiceLayer
{
    /// <summary>
    /// متن های جایگزین در پیام های خطای نگاشت
    /// </summary>
    public static class ErrorMessages
    {
        /// <summary>
        /// {0}: تعداد کدهای حساب نگاشت نشده
        /// </summary>
        public const string MissMatchedNodeNumbers = "{0} کد حساب نگاشت نشده";
    }
}
