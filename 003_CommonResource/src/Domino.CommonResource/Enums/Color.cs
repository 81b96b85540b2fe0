namespace Domino.CommonResource.Enums
{

    /// <summary>
    /// رنگ پس زمینه
    /// </summary>
    public enum Color
    {
        /// <summary>
        /// بدون رنگ
        /// </summary>
        None = 0,
        /// <summary>
        /// سبز
        /// </summary>
        Green = 1,
        /// <summary>
        /// آبی
        /// </summary>
        Blue = 2,
        /// <summary>
        /// سرمه ای
        /// </summary>
        Navy = 3,
        /// <summary>
        /// زرد
        /// </summary>
        Yellow = 4,
        /// <summary>
        /// نارنجی
        /// </summary>
        Orange = 5,
        /// <summary>
        /// قرمز
        /// </summary>
        Red = 6,
        /// <summary>
        /// زرشکی
        /// </summary>
        DeepRed = 7,
        /// <summary>
        /// بنفش
        /// </summary>
        Violet = 8
    }
}
