/*
 * Access scopes with Persian FaName labels; only the four base members have attributes, and the
 * four unattributed names are aliases that reuse their values.
 */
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
        /// <summary>
        /// Branch and Web equal Subsidiary (4); Holding and Mobile equal Group (3).
        /// </summary>
        Branch = Subsidiary,
        Holding = Group,
        Mobile = Group,
        Web = Subsidiary
    }
}
