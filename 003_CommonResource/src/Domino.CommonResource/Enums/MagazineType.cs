/*
 * FinancialStatement (0, the default) and TotalCostReport (1) are the only two values.
 */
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
        /// <summary>
        /// Financial, Normal and TableTemplates alias 0; IndebtednessControl, TotalCost and
        /// Total_Cost alias 1.
        /// </summary>
        Financial = FinancialStatement,
        IndebtednessControl = TotalCostReport,
        Normal = FinancialStatement,
        TableTemplates = FinancialStatement,
        TotalCost = TotalCostReport,
        Total_Cost = TotalCostReport
    }
}
