/*
 * Shares member names with FormulaType but not numbers: Parent is 1 here and 0 there.
 */
namespace Domino.CommonResource.Enums
{
    public enum NodeDependencyType
    {
        None = 0,
        Parent = 1,
        NodeFormula = 2,
        AdjustmentItemFormula,
        AutoAdjustment = AdjustmentItemFormula,
        Default = None,
        Formula = NodeFormula
    }
}
