/*
 * Calculation states running from 0 to 6, each value except Calculated tagged with a Persian
 * display name through ResourceEnumField, and the enum registered under the resource array name
 * documentCalculationState.
 */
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
        Failed = 2,
        /// <summary>
        /// Alias of Successful, both equal to 1, not a separate state; as they share a value,
        /// ToString and Enum.GetName on 1 may return either name, and Calculated has no FaName of
        /// its own.
        /// </summary>
        Calculated = Successful,
        [ResourceEnumField(FaName = "در حال محاسبه")]
        InProgress = 3,
        [ResourceEnumField(FaName = "در انتظار")]
        Pending = 4,
        [ResourceEnumField(FaName = "آماده محاسبه")]
        ReadyForCalculation = 5,
        [ResourceEnumField(FaName = "تعریف نشده")]
        Undefined = 6
    }
}
