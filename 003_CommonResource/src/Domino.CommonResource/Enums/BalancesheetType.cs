/*
 * Balance sheet source with two values and no zero member; Excel aliases Manual, and Current and
 * Table alias Automatic.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "balancesheetType")]
    public enum BalancesheetType
    {
        [ResourceEnumField(FaName = "دستی")]
        Manual = 1,
        [ResourceEnumField(FaName = "اتوماتیک")]
        Automatic = 2,
        Current = Automatic,
        Excel = Manual,
        Table = Automatic
    }
}
