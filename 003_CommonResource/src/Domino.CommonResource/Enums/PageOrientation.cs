/*
 * Portrait (1) or Landscape (2), both labelled. Horizontal aliases Landscape, and 0 has no name.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "pageOrientation")]
    public enum PageOrientation
    {
        [ResourceEnumField(FaName = "عمودی")]
        Portrait = 1,

        [ResourceEnumField(FaName = "افقی")]
        Landscape = 2,
        Horizontal = Landscape
    }
}
