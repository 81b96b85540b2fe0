using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "companyTypes")]
    public enum CompanyType
    {
        [ResourceEnumField(FaName = "گروه")]
        Group = 0,
        [ResourceEnumField(FaName = "شرکت")]
        Subsidiary
    }
}
