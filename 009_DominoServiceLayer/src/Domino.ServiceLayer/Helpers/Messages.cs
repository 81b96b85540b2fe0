namespace Domino.ServiceLayer
{
    /// <summary>
    /// متن های ثابت سرویس ها
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// مقدار گره ای که کد آن پیدا نشد
        /// </summary>
        public const string Node_CodeNotExist = "کد گره وجود ندارد";

        /// <summary>
        /// کلید گره در فرمول: کد گره-شرکت-منبع مقدار
        /// </summary>
        public const string NodeAdjustment = "{0}-{1}-{2}";

        /// <summary>
        /// نام گره قاعده نگاشتی که گره ندارد
        /// </summary>
        public const string AutoAllocation = "تخصیص خودکار";

        /// <summary>
        /// پیشوند عنوان دوره مقایسه ای (به دنبال آن عدد ترتیبی می آید)
        /// </summary>
        public const string Text384 = "دوره مقایسه ای ";
    }
}
