/*
 * Source is set to 1 and the rest follow in order: Destination 2, Apportion 3, ExpenseCenter 4,
 * Calculation 5.
 */
namespace Domino.CommonResource.Enums
{
    public enum DynamicTableUsage
    {
        Source = 1,
        Destination,
        Apportion,
        ExpenseCenter,
        Calculation,
        /// <summary>
        /// NormalTable equals Apportion (3), and ExpenseTable and ExpenseCenterTable both equal 4.
        /// </summary>
        ApportionTable = Apportion,
        CalculationTable = Calculation,
        DestinationTable = Destination,
        Document = Source,
        ExpenseCenterTable = ExpenseCenter,
        ExpenseTable = ExpenseCenter,
        NormalTable = Apportion,
        SourceTable = Source
    }
}
