/*
 * Cardinal (0, the default), Ordinal (1) and Serial (2).
 */
namespace Domino.CommonResource.Enums
{
    public enum NumberSequenceType
    {
        Cardinal=0,
        Ordinal=1,
        Serial = 2
    }
}
