/*
 * Four entity kinds numbered 1 to 4; 0 has no name.
 */
namespace Domino.CommonResource.Enums
{
    public enum EntityType
    {
        Adjustment = 1,
        AdjustmentItem = 2,
        Company = 3,
        BalanceData = 4
    }
}
