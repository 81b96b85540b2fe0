namespace Domino.CommonResource.Enums
{
    public enum DynamicTableUsage
    {
        Source = 1,
        Destination,
        Apportion,
        ExpenseCenter,
        Calculation,
        ApportionTable = 6,
        CalculationTable = 7,
        DestinationTable = 8,
        Document = 9,
        ExpenseCenterTable = 10,
        ExpenseTable = 11,
        NormalTable = 12,
        SourceTable = 13
    }
}
