namespace Domino.ServiceLayer
{
    /// <summary>
    /// نوع قانون اصلی نگاشت یک سطر تراز
    /// </summary>
    internal enum MappingRuleTypeEnum
    {
        /// <summary>
        /// شرح واقعی سطر (بدون قانون بازه)
        /// </summary>
        ActualDesc = 1,

        /// <summary>
        /// شرح بازه ای از کدهای تازه
        /// </summary>
        RangeofNewDesc = 2
    }
}
