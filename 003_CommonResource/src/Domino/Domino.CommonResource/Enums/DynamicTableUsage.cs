namespace Domino.CommonResource.Enums
{
    public enum DynamicTableUsage
    {
        Source = 1,
        Destination,
        Apportion,
        ExpenseCenter,
        Calculation,
    }
}
