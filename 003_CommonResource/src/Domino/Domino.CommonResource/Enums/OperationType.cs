namespace Domino.CommonResource.Enums
{
    public enum OperationType
    {
        Unknown = 0,
        PeriodCloseStateChange = 101,
        PeriodSubmitStateChange = 102,
        Period = 103,
        PeriodClose = 104,
        PeriodSubmit = 105,
        SubmitStateChange = 106
    }
}
