namespace Domino.ServiceLayer
{
    /// <summary>
    /// نام پرونده ها و مجموعه های نگهداری تنظیمات
    /// </summary>
    public static class FileStorages
    {
        /// <summary>
        /// مجموعه تنظیمات قدیمی در پایگاه داده NoSql
        /// </summary>
        public const string Settings = "Settings";

        /// <summary>
        /// پرونده تنظیمات کاربران و شرکت ها
        /// </summary>
        public const string UserSettings = "UserSettings";

        /// <summary>
        /// کلید اقلام مجوز که جزو تنظیمات کاربر و شرکت نیست
        /// </summary>
        public const string AuthorizationItemKeys = "AuthorizationItems";
    }
}
