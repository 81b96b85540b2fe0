/*
 * Field names and error-message value keys as string constants. Six of the nine use nameof, so
 * their value equals their own identifier; the three title constants are literal strings.
 */
namespace Domino.ServiceLayer
{
    /// <summary>
    /// نام فیلدها و کلیدهای مقادیر پیام های خطا
    /// </summary>
    public static class Fields
    {
        public const string TitleFieldName = "Title";
        public const string TitleFieldName2 = "Title2";
        public const string TitlesFieldName = "Titles";
        /// <summary>
        /// nameof gives the identifier itself, e.g. AccountType holds "AccountType".
        /// </summary>
        public const string AccountType = nameof(AccountType);
        public const string CashFlowType = nameof(CashFlowType);
        public const string Item = nameof(Item);
        public const string Leaf = nameof(Leaf);
        public const string Node = nameof(Node);
        public const string IsDeleted = nameof(IsDeleted);
    }
}
