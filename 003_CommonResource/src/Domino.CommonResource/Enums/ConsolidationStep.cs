/*
 * Consolidation stages from NotConsolidated (0) to Consolidate (3), with an array name and Persian
 * labels attached by attribute.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "consolidationStep")]
    public enum ConsolidationStep
    {
        [ResourceEnumField(FaName = "عدم تلفیق")]
        NotConsolidated,

        [ResourceEnumField(FaName = "تجمیع در درختواره ها")]
        AggregateTrees,

        [ResourceEnumField(FaName = "محاسبه درصد مالکیت")]
        CalculateOwnerships,

        [ResourceEnumField(FaName = "تلفیق")]
        Consolidate,
        /// <summary>
        /// Consolidation is an unlabelled alias of 3.
        /// </summary>
        Consolidation = Consolidate
    }
}
