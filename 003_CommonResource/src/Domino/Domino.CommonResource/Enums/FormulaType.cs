namespace Domino.CommonResource.Enums
{
    public enum FormulaType
    {
        Parent,
        NodeFormula,
        AutomaticAdjustmentItem,
        VarianceAdjustmentItem,
        BalanceAdjustmentItem,
        AdjustmentItemFormula,
        Calculate,
        CalculatedFormula,
        Journal,
        Node,
        NodeValue,
        None,
        Range,
        Sum,
        TreeNodeValue,
        Unknown,
        ValueFormula,
        Variance
    }
}
