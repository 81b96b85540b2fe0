/*
 * Values run from 0 to 15 by position. Calculate = 5 repeats the value it would get anyway.
 */
namespace Domino.CommonResource.Enums
{
    public enum FormulaType
    {
        /// <summary>
        /// Parent is 0 and so the default, not None (9) or Unknown (13).
        /// </summary>
        Parent,
        NodeFormula,
        AutomaticAdjustmentItem,
        VarianceAdjustmentItem,
        BalanceAdjustmentItem,
        Calculate = 5,
        CalculatedFormula,
        Journal,
        NodeValue,
        None,
        Range,
        Sum,
        TreeNodeValue,
        Unknown,
        ValueFormula,
        Variance,
        /// <summary>
        /// AdjustmentItemFormula aliases 2 and Node aliases 1.
        /// </summary>
        AdjustmentItemFormula = AutomaticAdjustmentItem,
        Node = NodeFormula
    }
}
