/*
 * Database entity tying a tree node in a period to SubstituteNodeId, with its codes held in the
 * MappingTemplateCodes collection.
 */
using Domino.CommonResource.Contracts;
using System.Collections.Generic;

namespace Domino.DomainClasses
{
    public class MappingTemplate : ISqlEntity
    {
        public int Id { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public int PeriodId { get; set; }
        public int SubstituteNodeId { get; set; }
        public virtual ICollection<MappingTemplateCode> MappingTemplateCodes { get; set; }

    }
}
