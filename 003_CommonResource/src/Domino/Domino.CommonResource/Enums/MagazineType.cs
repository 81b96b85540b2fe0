using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "magazineType")]
    public enum MagazineType
    {
        [ResourceEnumField(FaName = "صورت مالی")]
        FinancialStatement,

        [ResourceEnumField(FaName = "گزارش محاسبات")]
        TotalCostReport,
        [ResourceEnumField(FaName = "مالی")]
        Financial,
        [ResourceEnumField(FaName = "کنترل بدهی")]
        IndebtednessControl,
        [ResourceEnumField(FaName = "عادی")]
        Normal,
        [ResourceEnumField(FaName = "قالب های جدول")]
        TableTemplates,
        [ResourceEnumField(FaName = "محاسبات")]
        TotalCost,
        [ResourceEnumField(FaName = "محاسبات")]
        Total_Cost
    }
}
