using Domino.CommonResource.Attributes;

namespace Domino.CommonResource
{
    [ResourceEnum(ArrayName = "documentCalculationState")]
    public enum DocumentCalculationState
    {
        [ResourceEnumField(FaName = "محاسبه نشده")]
        NoCalculation = 0,
        [ResourceEnumField(FaName = "محاسبه موفق")]
        Successful = 1,
        [ResourceEnumField(FaName = "محاسبه ناموفق")]
        Failed = 2
    }
}
