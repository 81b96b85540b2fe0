/*
 * Created is 1 and the next eight members take 2 to 9 by position. The remaining distinct values
 * are explicit: 13, 18, 22, 23, 26, 28 and 30.
 */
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
        /// <summary>
        /// Every other member aliases one of those values. Add, Added and CreateNode all read as
        /// Created (1), and Delete and Deleted are both 18.
        /// </summary>
        AccountType = AccountTypeModified,
        Add = Created,
        Added = Created,
        AddedDeleted = 13,
        CashFlowCalculation = CashFlowModified,
        CashFlowTypeFromProfile = CashFlowModified,
        Code = CodeModified,
        CreateNode = Created,
        Delete = 18,
        Deleted = Delete,
        Description = DescModified,
        Formula = FormulaModified,
        InsertWithChildren = 22,
        Moved = 23,
        Name = NameModified,
        Priority = OrderModified,
        UpdateBaseCurrency = 26,
        UpdateCode = CodeModified,
        UpdateForIfrsTagging = 28,
        UpdateName = NameModified,
        /// <summary>
        /// Numbers such as 10 to 12, 14 to 17 and 19 to 21 are not taken by any member.
        /// </summary>
        UpdateType = 30,
        UpdateValues = ValueModified,
        ValueChanged = ValueModified,
        Value = ValueModified
    }
}
