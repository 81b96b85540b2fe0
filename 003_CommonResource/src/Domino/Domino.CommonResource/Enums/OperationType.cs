namespace Domino.CommonResource.Enums
{
    public enum OperationType
    {
        Unknown = 0,
        PeriodCloseStateChange = 101,
        PeriodSubmitStateChange = 102
    }
}
