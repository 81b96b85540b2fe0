namespace Domino.CommonResource.Enums
{
    public enum NodeUseType
    {
        None = 0,
        AdjustmentItem,
        SubstituteNode,
        SetValue,
        SetFormula,
        AdjustmentItemFormula,
        NodeFormula,
        ReportTemplate,
        Expansion,
        Mapping,
        NodeMappingSource,
        NodeMappingDestination,
        NodeMapping,
        MappingRule
    }
}
