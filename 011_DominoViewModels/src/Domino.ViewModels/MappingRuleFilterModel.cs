/*
 * Filter for mapping rules by tree, optional node, period and company.
 */
namespace Domino.ViewModels
{
    public class MappingRuleFilterModel : FilterModel
    {
        public int TreeId { get; set; }
        public int? NodeId { get; set; }
        public int PeriodId { get; set; }
        public int CompanyId { get; set; }
    }
}
