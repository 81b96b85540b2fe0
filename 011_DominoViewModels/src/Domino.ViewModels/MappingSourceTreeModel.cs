/*
 * Recursive tree node for the mapping source view, with short JSON keys for most fields. ParentId
 * is left out of JSON, so a client sees the hierarchy only through the nesting of Children;
 * Children has no initializer and stays null unless assigned.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingSourceTreeModel
    {
        public int Id { get; set; }

        [JsonProperty("na")]
        public string Name { get; set; }

        [JsonProperty("nt")]
        public NodeType NodeType { get; set; }

        [JsonProperty("co")]
        public string Code { get; set; }

        [JsonProperty("nte")]
        public NodeTemplate? NodeTemplate { get; set; }

        [JsonProperty("cc")]
        public int? ConsolidateCompany { get; set; }

        public bool IsMapped { get; set; }

        public List<MappingSourceTreeModel> Children { get; set; }

        [JsonIgnore]
        public int? ParentId { get; set; }
    }
}
