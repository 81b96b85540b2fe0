using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "accessTypes")]
    public enum AccessType
    {
        [ResourceEnumField(FaName = "دسترسی عمومی")]
        System = 1,
        [ResourceEnumField(FaName = "مشترک برای شرکت و گروه")]
        Company = 2,
        [ResourceEnumField(FaName = "ویژه گروه")]
        Group = 3,
        [ResourceEnumField(FaName = "ویژه شرکت")]
        Subsidiary = 4,
        [ResourceEnumField(FaName = "ویژه شعبه")]
        Branch = 5,
        [ResourceEnumField(FaName = "ویژه هلدینگ")]
        Holding = 6,
        [ResourceEnumField(FaName = "نسخه موبایل")]
        Mobile = 7,
        [ResourceEnumField(FaName = "نسخه وب")]
        Web = 8
    }
}
