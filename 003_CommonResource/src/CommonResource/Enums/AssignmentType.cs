using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "assignmentType")]
    public enum AssignmentType
    {
        [ResourceEnumField(FaName = "نامشخص")]
        None = 0,
        [ResourceEnumField(FaName = "نگاشت")]
        Mapping = 2,
        [ResourceEnumField(FaName = "بارگذاری فایل")]
        Import = 3,
        [ResourceEnumField(FaName = "فرمول")]
        Formula = 4
    }
}
