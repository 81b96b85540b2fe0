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
        /// پرونده وضعیت گزارش های سیستمی (حجم و استثناها)
        /// </summary>
        public const string AdministrativeFileFolderName = "AdministrativeLog";

        /// <summary>
        /// پوشه گزارش های سیستمی (پرونده های AdLg ثبت کننده رویدادها)
        /// </summary>
        public const string AdministrativeLogsPath = "~/Files/AdLg/";

        /// <summary>
        /// پوشه نامه های سیستمی
        /// </summary>
        public const string AdministrativeMailsPath = "~/Files/AdministrativeMails/";

        /// <summary>
        /// پرونده آدرس های مسدود (همان که ApiIpBlockerAttribute و MvcIpBlockerAttribute می خوانند)
        /// </summary>
        public const string BlockedIpFileName = "ipmodel";
    }
}
