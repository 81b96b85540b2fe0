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
        FormulaModified
    }
}
