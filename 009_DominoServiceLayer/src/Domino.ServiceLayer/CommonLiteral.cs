namespace Domino.ServiceLayer
{
    /// <summary>
    /// آغاز عبارت های ارجاع در فرمول ها (درصد مالکیت و مقدار گره)، همان الگوهای FormulaExtractor
    /// </summary>
    public static class CommonLiteral
    {
        /// <summary>
        /// Opens an ownership-percent reference; the literal includes the opening parenthesis.
        /// </summary>
        public const string Percent = "(%";
        /// <summary>
        /// Opens a node-value reference, including the colon before the node key.
        /// </summary>
        public const string Number = "[node:";
    }
}
