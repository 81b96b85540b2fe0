/*
 * Links a node to a substitute id within a period, identified by Id.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class MappingRuleAddModel
    {
        public int Id { get; set; }
        public int NodeId { get; set; }
        public int SubstituteId { get; set; }
        public int PeriodId { get; set; }
    }
}
