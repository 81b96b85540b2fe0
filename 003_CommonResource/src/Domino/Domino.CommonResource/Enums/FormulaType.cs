namespace Domino.CommonResource.Enums
{
    public enum FormulaType
    {
        Parent,
        NodeFormula,
        AutomaticAdjustmentItem,
        VarianceAdjustmentItem,
        BalanceAdjustmentItem
    }
}
