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
        [ResourceEnumField(FaName = "ریال به قیمت تمام شده")]
        CostPriceRial = 3,
        Currency = OtherCurrencies,
        Foreign = OtherCurrencies,
        Local = Rial,
        [ResourceEnumField(FaName = "ناچیز")]
        Negligible = 7,
        [ResourceEnumField(FaName = "تک ارزی")]
        OneCurrency = 8,
        [ResourceEnumField(FaName = "ارز گزارشگری")]
        ReportingCurrency = 9,
        Toman = Rial,
        USD = OtherCurrencies
    }
}
