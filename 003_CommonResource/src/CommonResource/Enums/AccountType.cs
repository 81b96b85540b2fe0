using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "accountTypes")]
    public enum AccountType
    {
        [ResourceEnumField(FaName = "-")]
        None = 0,
        [ResourceEnumField(FaName = "بستانکار")]
        Creditor = 1,
        [ResourceEnumField(FaName = "بدهکار")]
        Debtor = 2
    }
}
