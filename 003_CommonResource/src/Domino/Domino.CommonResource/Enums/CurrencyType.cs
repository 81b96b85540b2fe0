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
        [ResourceEnumField(FaName = "ارز")]
        Currency = 4,
        [ResourceEnumField(FaName = "ارز خارجی")]
        Foreign = 5,
        [ResourceEnumField(FaName = "پول رایج")]
        Local = 6,
        [ResourceEnumField(FaName = "ناچیز")]
        Negligible = 7,
        [ResourceEnumField(FaName = "تک ارزی")]
        OneCurrency = 8,
        [ResourceEnumField(FaName = "ارز گزارشگری")]
        ReportingCurrency = 9,
        [ResourceEnumField(FaName = "تومان")]
        Toman = 10,
        [ResourceEnumField(FaName = "دلار آمریکا")]
        USD = 11
    }
}
