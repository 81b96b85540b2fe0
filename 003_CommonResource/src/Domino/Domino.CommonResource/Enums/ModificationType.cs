namespace Domino.CommonResource.Enums
{
    public enum ModificationType
    {
        Created=1,
        ValueModified,
        NameModified,
        CodeModified,
        AccountTypeModified,
        OrderModified,
        DescModified,
        CashFlowModified,
        FormulaModified,
        AccountType = 10,
        Add = 11,
        Added = 12,
        AddedDeleted = 13,
        CashFlowCalculation = 14,
        CashFlowTypeFromProfile = 15,
        Code = 16,
        CreateNode = 17,
        Delete = 18,
        Deleted = 19,
        Description = 20,
        Formula = 21,
        InsertWithChildren = 22,
        Moved = 23,
        Name = 24,
        Priority = 25,
        UpdateBaseCurrency = 26,
        UpdateCode = 27,
        UpdateForIfrsTagging = 28,
        UpdateName = 29,
        UpdateType = 30,
        UpdateValues = 31,
        ValueChanged = 32,
        Value = 33
    }
}
