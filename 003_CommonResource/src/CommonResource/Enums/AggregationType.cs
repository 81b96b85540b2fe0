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
        UniqueSum = 7
    }
}
