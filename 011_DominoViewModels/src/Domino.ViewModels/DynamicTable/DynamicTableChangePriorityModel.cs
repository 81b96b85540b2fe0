/*
 * Priority-change request in a period with string keys, narrowed to one company.
 */
namespace Domino.ViewModels
{
    public class DynamicTableChangePriorityModel : ChangePriorityInPeriodModel<string>
    {
        public int CompanyId { get; set; }
    }
}
