/*
 * Records one change of a given TreeLogType to a node of a tree within a period.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;

namespace Domino.DomainClasses
{
    public class TreeChangeLog : CreateInfoBase, ISqlEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public TreeLogType TreeLogType { get; set; }
    }
}
