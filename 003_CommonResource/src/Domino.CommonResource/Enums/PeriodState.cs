/*
 * Period states, each member carrying a Persian label, grouped under the resource array name set
 * on the enum.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "periodStates")]
    public enum PeriodState
    {
        [ResourceEnumField(FaName = "عملکرد")]
        Operation,
        [ResourceEnumField(FaName = "تجدید ارائه")]
        Representing
    }
}
