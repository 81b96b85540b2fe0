/*
 * Records the TreeChangeAcceptance value for one tree change log entry, referenced by LogId,
 * within a given tree and period.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;

namespace Domino.DomainClasses
{
    public class TreeChangeLogState : CreateInfoBase, ISqlEntity
    {
        public int Id { get; set; }
        public int LogId { get; set; }
        public int TreeId { get; set; }
        public int PeriodId { get; set; }
        public TreeChangeAcceptance TreeChangeAcceptance { get; set; }
    }
}
