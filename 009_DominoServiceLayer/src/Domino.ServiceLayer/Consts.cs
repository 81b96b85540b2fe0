namespace Domino.ServiceLayer
{
    /// <summary>
    /// نام پرونده ها و پوشه های نگهداری سرویس عمومی
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// پرونده مشخصات پرونده های ساخته شده برای دریافت
        /// </summary>
        public const string SaveFileFolderName = "SavedFiles";

        /// <summary>
        /// پرونده وضعیت گزارش های سیستمی (حجم و استثناها؛ همان که ApiLoggerAttribute و MvcLoggerAttribute استثناها را در آن می نویسند)
        /// </summary>
        public const string AdministrativeFileFolderName = "AdMsg";

        /// <summary>
        /// پوشه گزارش های سیستمی (پرونده های Uact فعالیت کاربران که ApiLoggerAttribute می نویسد)
        /// </summary>
        public const string AdministrativeLogsPath = "~/Files/Uact/";

        /// <summary>
        /// پوشه گزارش های حساب کاربری (پرونده های Ach ورود و خروج که ApiLoggerAttribute و MvcLoggerAttribute می نویسند)
        /// </summary>
        public const string AdministrativeMailsPath = "~/Files/Ach/";

        /// <summary>
        /// پرونده آدرس های مسدود (همان که ApiIpBlockerAttribute و MvcIpBlockerAttribute می خوانند)
        /// </summary>
        public const string BlockedIpFileName = "ipmodel";
    }
}
