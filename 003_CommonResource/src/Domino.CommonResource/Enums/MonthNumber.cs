/*
 * Months One to Twelve valued 1 to 12, each with its Persian number word as Description.
 */
using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    public enum MonthNumber
    {
        /// <summary>
        /// Only One sets a value and the rest follow by position, so 0 has no name.
        /// </summary>
        [Description("یک")]
        One = 1,
        [Description("دو")]
        Two,
        [Description("سه")]
        Three,
        [Description("چهار")]
        Four,
        [Description("پنج")]
        Five,
        [Description("شش")]
        Six,
        [Description("هفت")]
        Seven,
        [Description("هشت")]
        Eight,
        [Description("نه")]
        Nine,
        [Description("ده")]
        Ten,
        [Description("یازده")]
        Eleven,
        [Description("دوازده")]
        Twelve
    }
}
