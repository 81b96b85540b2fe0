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
        RejectNodes
    }
}
