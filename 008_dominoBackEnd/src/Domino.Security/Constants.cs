namespace Domino.Security
{
    /// <summary>
    /// عنوان ها و برچسب های ثبت رویداد فیلترهای امنیتی (Logger.WriteEntry)
    /// </summary>
    internal static class Constants
    {
        internal const string DominoService = "DominoService";
        internal const string Exception = "Exception";
    }
}
