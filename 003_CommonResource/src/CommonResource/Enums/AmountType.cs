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
        MillionRial = 2
    }
}
