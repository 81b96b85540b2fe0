/*
 * One code string belonging to a MappingTemplate, linked back through MappingTemplateId and the
 * MappingTemplate navigation.
 */
using Domino.CommonResource.Contracts;

namespace Domino.DomainClasses
{
    public class MappingTemplateCode : ISqlEntity
    {
        public int Id { get; set; }
        public int MappingTemplateId { get; set; }
        public string Code { get; set; }
        public MappingTemplate MappingTemplate { get; set; }
    }
}
