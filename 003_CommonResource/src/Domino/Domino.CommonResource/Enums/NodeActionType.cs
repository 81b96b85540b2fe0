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
        AccountTypeUpdate = 12,
        ChangeNodeType = 13,
        FlowTypeUpdate = 14,
        PriorityUpdate = 15,
        Save = 16,
        Update = 17,
        ValueUpdate = 18,
        ValueUpdateWithForeign = 19
    }
}
