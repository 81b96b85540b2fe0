using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    public enum MappingApproach
    {
        [ResourceEnumField(FaName = "دستی")]
        Manual = 0,

        [ResourceEnumField(FaName = "خودکار")]
        Automatic = 1,
        [ResourceEnumField(FaName = "خودکار شرطی")]
        ConditionalAutoMapping = 2,
        [ResourceEnumField(FaName = "نگاشت کامل")]
        FullMapping = 3
    }
}
