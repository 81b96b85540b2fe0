/*
 * Period types, each member carrying a Persian label, grouped under the resource array name set on
 * the enum.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "periodTypes")]
    public enum PeriodType
    {
        [ResourceEnumField(FaName = "قطعی")]
        Absolute,
        [ResourceEnumField(FaName = "پیش بینی شده")]
        Predicted
    }
}
