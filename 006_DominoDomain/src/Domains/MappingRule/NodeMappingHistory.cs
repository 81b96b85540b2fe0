using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class NodeMappingHistory : ISqlEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public int TreeId { get; set; }
        public int DestinationNodeId { get; set; }
        public int SourceNodeId { get; set; }
        public MappingApproach MappingApproach { get; set; }
        public NodeMappingErrorType ErrorType { get; set; }
    }
}
