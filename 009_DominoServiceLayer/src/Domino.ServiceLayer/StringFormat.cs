namespace Domino.ServiceLayer
{
    /// <summary>
    /// قالب کلیدهای حافظه نهان گره ها: {پسوند}_{شناسه}
    /// </summary>
    public static class StringFormat
    {
        /// <summary>
        /// Two placeholders joined by an underscore: formatting with "a" and 5 gives "a_5".
        /// </summary>
        public const string StringInModel = "{0}_{1}";
    }
}
