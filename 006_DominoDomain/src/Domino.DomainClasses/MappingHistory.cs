/*
 * Records the outcome of applying a mapping rule to one balance data row for a tree node, with its
 * error type and whether the node was built.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.DomainClasses
{
    public class MappingHistory : ISqlEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public int BalanceSheetId { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public int BalanceDataId { get; set; }
        public int MappingRuleId { get; set; }
        public RuleErrorType ErrorType { get; set; }
        public bool BuiltNode { get; set; }
    }
}
