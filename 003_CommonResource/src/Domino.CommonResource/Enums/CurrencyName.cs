/*
 * Three currencies with Persian labels. Rial is 0 and so the default here, whereas in CurrencyType
 * Rial is 1.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "currencyNames")]
    public enum CurrencyName
    {
        [ResourceEnumField(FaName = "ریال")]
        Rial = 0,

        [ResourceEnumField(FaName = "دلار")]
        Dollar = 1,

        [ResourceEnumField(FaName = "یورو")]
        Euro = 2
    }
}
