/*
 * Database entity for one destination node in a tree and period; the source nodes mapped into it
 * are child NodeMappingSource rows reached through NodeMappingSources.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class NodeMapping : CreateInfoBase, ISqlEntity
    {
        public int Id { get; set; }
        public int TreeId { get; set; }
        public int PeriodId { get; set; }
        public int DestinationNodeId { get; set; }
        public ICollection<NodeMappingSource> NodeMappingSources { get; set; }
    }
}
