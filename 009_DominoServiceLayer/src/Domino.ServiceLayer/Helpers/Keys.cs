namespace Domino.ServiceLayer
{
    /// <summary>
    /// کلیدهای مقادیر پیام های خطا (KeyValues)
    /// </summary>
    public static class Keys
    {
        public const string DynamicTableKey = "Title";
        public const string FolderName = "FolderName";
    }
}
