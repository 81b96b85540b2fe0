/*
 * Amount units with Persian FaName labels; None at zero carries no attribute, and the unattributed
 * names alias None, Rial, MillionRial or AmountInOriginalCurrency.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "amountType")]
    public enum AmountType
    {
        None = 0,
        [ResourceEnumField(FaName = "ریال")]
        Rial = 1,
        [ResourceEnumField(FaName = "میلیون ریال")]
        MillionRial = 2,
        All = None,
        [ResourceEnumField(FaName = "مبلغ به ارز اصلی")]
        AmountInOriginalCurrency = 4,
        /// <summary>
        /// ByThousand, Milion, Million, MillionRials and ToMillionReal all equal MillionRial (2).
        /// </summary>
        ByThousand = MillionRial,
        Default = None,
        [ResourceEnumField(FaName = "استاندارد IFRS")]
        IfrsType = 7,
        Main = Rial,
        Milion = MillionRial,
        Million = MillionRial,
        MillionRials = MillionRial,
        OriginalCurrency = AmountInOriginalCurrency,
        Real = Rial,
        ToMillionReal = MillionRial,
        Total = Rial
    }
}
