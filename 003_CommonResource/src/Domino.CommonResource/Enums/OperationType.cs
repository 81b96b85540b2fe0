/*
 * Unknown is 0. The two real values are 101 and 102, and each is reached by two aliases.
 */
namespace Domino.CommonResource.Enums
{
    public enum OperationType
    {
        Unknown = 0,
        PeriodCloseStateChange = 101,
        PeriodSubmitStateChange = 102,
        Period = PeriodCloseStateChange,
        PeriodClose = PeriodCloseStateChange,
        PeriodSubmit = PeriodSubmitStateChange,
        SubmitStateChange = PeriodSubmitStateChange
    }
}
