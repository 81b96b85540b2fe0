namespace Domino.CommonResource.Enums
{
    /// <summary>
    /// نوع محتوا
    /// </summary>
    public enum CellDataTypes
    {
        /// <summary>
        /// عدد
        /// </summary>
        Numeric = 0,
        /// <summary>
        /// عدد ریالی
        /// </summary>
        Money = 1,
        /// <summary>
        /// متن
        /// </summary>
        Text = 2,
        /// <summary>
        /// Number aliases Money (1), not Numeric (0). General and Full alias Numeric.
        /// </summary>
        Amount = Money,
        Full = Numeric,
        General = Numeric,
        Number = Money,
        Persian = Text,
        String = Text
    }
}
