/*
 * Manual (0) or Automatic (1), labelled per field, with no ResourceEnum attribute on the type.
 * ConditionalAutoMapping equals 0 and FullMapping equals 1.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    public enum MappingApproach
    {
        [ResourceEnumField(FaName = "دستی")]
        Manual = 0,

        [ResourceEnumField(FaName = "خودکار")]
        Automatic = 1,
        ConditionalAutoMapping = Manual,
        FullMapping = Automatic
    }
}
