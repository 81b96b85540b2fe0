/*
 * Aggregation and calculation modes numbered 1 to 14 without gaps or aliases; the enum has no
 * ResourceEnum attribute, so unlike its neighbours it declares no FaName labels.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    public enum AggregationType
    {
        Unique = 1,
        Extract = 2,
        CreateValue = 3,
        SetValue = 4,
        VLookupTransfer = 5,
        SumIf = 6,
        UniqueSum = 7,
        AutomaticCalculation = 8,
        Conditional = 9,
        ManualCalculation = 10,
        NoCalculation = 11,
        NotConditional = 12,
        SourceTableCalculation = 13,
        TableCalculation = 14
    }
}
