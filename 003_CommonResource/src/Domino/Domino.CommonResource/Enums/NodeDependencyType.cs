namespace Domino.CommonResource.Enums
{
    public enum NodeDependencyType
    {
        None = 0,
        Parent = 1,
        NodeFormula = 2,
        AdjustmentItemFormula,
        AutoAdjustment = 4,
        Default = 5,
        Formula = 6
    }
}
