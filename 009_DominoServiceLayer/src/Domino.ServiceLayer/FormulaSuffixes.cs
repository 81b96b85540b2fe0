namespace Domino.ServiceLayer
{
    /// <summary>
    /// پسوند کلیدهای حافظه نهان هر دوره (گره ها، فرمول ها، کاربرگ، مقادیر و اقلام)
    /// </summary>
    public static class FormulaSuffixes
    {
        /// <summary>
        /// Cache keys use these string values, which differ from the constant names: Number yields
        /// "Nodes".
        /// </summary>
        public const string Number = "Nodes";
        public const string Percent = "Formulas";
        public const string Target = "Worksheet";
        public const string Adjustment = "NodeValues";
        public const string Actual = "Values";
    }
}
