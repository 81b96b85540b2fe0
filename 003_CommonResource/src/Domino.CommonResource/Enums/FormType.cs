/*
 * Two labelled form kinds, DataCollector (1) and FileCollector (2); 0 has no name.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "formTypes")]
    public enum FormType
    {
        [ResourceEnumField(FaName = "دریافت اطلاعات")]
        DataCollector = 1,

        [ResourceEnumField(FaName = "دریافت فایل")]
        FileCollector = 2
    }
}
