/*
 * Divides currency into Rial (1) and all other currencies (2); only these two members are
 * labelled, and 0 has no name.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "currencyTypes")]
    public enum CurrencyType
    {
        [ResourceEnumField(FaName = "ریال")]
        Rial = 1,

        [ResourceEnumField(FaName = "سایر ارزها")]
        OtherCurrencies = 2,
        /// <summary>
        /// Every alias here equals one of the two values: Toman, ReportingCurrency and the other
        /// local names read as Rial, and USD reads as OtherCurrencies.
        /// </summary>
        CostPriceRial = Rial,
        Currency = OtherCurrencies,
        Foreign = OtherCurrencies,
        Local = Rial,
        Negligible = Rial,
        OneCurrency = Rial,
        ReportingCurrency = Rial,
        Toman = Rial,
        USD = OtherCurrencies
    }
}
