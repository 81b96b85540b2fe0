namespace Domino.ServiceLayer
{
    /// <summary>
    /// نماد کسر در فرمول قلم مغایرت: مقدار هر قلم هم سطح از فرمول کم می شود
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// Changing this value changes which symbol formulas are read with.
        /// </summary>
        public const string ExceptSymbol = "-";
    }
}
