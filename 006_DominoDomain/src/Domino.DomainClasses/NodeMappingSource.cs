/*
 * Child row of a NodeMapping naming one source node that feeds the mapping's destination node.
 */
using Domino.CommonResource.Contracts;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class NodeMappingSource : ISqlEntity
    {
        public int Id { get; set; }
        public int NodeMappingId { get; set; }
        public int SourceNodeId { get; set; }
        public NodeMapping NodeMapping { get; set; }
    }
}
