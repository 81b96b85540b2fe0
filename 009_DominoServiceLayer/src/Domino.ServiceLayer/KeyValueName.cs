namespace Domino.ServiceLayer
{
    /// <summary>
    /// کلیدهای ErrorMessage.KeyValues در خطاهای گره ها (همان ${key} متن خطا در ErrorCodes)
    /// </summary>
    public static class KeyValueName
    {
        /// <summary>
        /// Keys for ErrorMessage.KeyValues entries built by the node checks in TreeService.
        /// </summary>
        public const string NodeName = "NodeName";
        public const string CompanyName = "CompanyName";
        public const string ItemName = "ItemName";
        public const string PeriodName = "PeriodName";
    }
}
