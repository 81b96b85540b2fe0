namespace Domino.ServiceLayer
{
    /// <summary>
    /// کلیدهای مقادیر جایگزین در پیام های خطای جدول گزارش
    /// </summary>
    public static class ErrorMessageKeys
    {
        /// <summary>
        /// آدرس سلولی که خطا دارد
        /// </summary>
        public const string CellAddress = "CellAddress";
    }
}
