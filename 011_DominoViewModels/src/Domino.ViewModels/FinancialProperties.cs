/*
 * Holds a regional sort column, created in the constructor so SortColumn starts non-null.
 */
namespace Domino.ViewModels
{
    public class FinancialProperties
    {
        public FinancialProperties()
        {
            SortColumn = new RegionalSortColumn();
        }
        public RegionalSortColumn SortColumn { get; set; }
    }
}
