namespace Domino.ServiceLayer
{
    /// <summary>
    /// کلیدهای مقادیر پیام های خطای شرط ها
    /// </summary>
    public static class DictionaryItemPlaceHolders
    {
        /// <summary>
        /// شماره ردیف شرط نادرست
        /// </summary>
        public const string RowNumberOfCondition = "RowNumberOfCondition";
    }

    /// <summary>
    /// کلیدهای مقادیر پیام های خطای سمت راست شرط
    /// </summary>
    public static class ErrorKeys
    {
        /// <summary>
        /// شماره عضو نادرست فهرست سمت راست شرط
        /// </summary>
        public const string ListItemIndexInRightSide = "ListItemIndexInRightSide";
    }
}
