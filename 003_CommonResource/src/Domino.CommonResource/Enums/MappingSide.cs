/*
 * Four sides, 0 to 3; NotSpecified equals BalanceSheetTree (0), which is the default.
 */
namespace Domino.CommonResource.Enums
{
    public enum MappingSide
    {
        BalanceSheetTree = 0,
        Destination = 1,
        Source = 2,
        Both = 3,
        NotSpecified = BalanceSheetTree
    }
}
