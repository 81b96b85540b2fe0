using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "magazineType")]
    public enum MagazineType
    {
        [ResourceEnumField(FaName = "صورت مالی")]
        FinancialStatement,

        [ResourceEnumField(FaName = "گزارش محاسبات")]
        TotalCostReport
    }
}
