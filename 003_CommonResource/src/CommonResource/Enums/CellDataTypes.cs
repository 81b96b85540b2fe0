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
        Amount = 3,
        Full = 4,
        General = 5,
        Number = 6,
        Persian = 7,
        String = 8
    }
}
