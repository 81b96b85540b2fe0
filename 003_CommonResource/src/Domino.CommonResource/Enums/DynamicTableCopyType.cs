/*
 * Two copy modes: the table alone (1) or the table with its content (2). TableWithData aliases 2.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "dynamicTableCopyType")]
    public enum DynamicTableCopyType
    {
        [ResourceEnumField(FaName = "کپی جدول")]
        CopyScheme = 1,

        [ResourceEnumField(FaName = "کپی جدول و محتوا")]
        CopySchmeData = 2,
        TableWithData = CopySchmeData
    }
}
