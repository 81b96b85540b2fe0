/*
 * Actions numbered 1 to 11 by position, starting from Insert.
 */
namespace Domino.CommonResource.Enums
{
    public enum NodeActionType
    {
        Insert = 1,
        Read,
        UpdateInfo,
        Delete,
        UpdateOrder,
        UpdateNodeType,
        UpdateCashFlowCalculation,
        UpdateAccountType,
        UpdateAliasCode,
        UpdateAliasName,
        RejectNodes,
        /// <summary>
        /// Save and Update both equal UpdateInfo (3). ValueUpdate equals UpdateAliasCode (9), and
        /// ValueUpdateWithForeign equals UpdateAliasName (10).
        /// </summary>
        AccountTypeUpdate = UpdateAccountType,
        ChangeNodeType = UpdateNodeType,
        FlowTypeUpdate = UpdateCashFlowCalculation,
        PriorityUpdate = UpdateOrder,
        Save = UpdateInfo,
        Update = UpdateInfo,
        ValueUpdate = UpdateAliasCode,
        ValueUpdateWithForeign = UpdateAliasName
    }
}
