/*
 * Describes one mapping tree node for Json.NET. Most properties are written under two- or
 * three-letter keys, while Id keeps its own name. Nodes nest recursively through Children.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingTreeViewModel
    {
        public int Id { get; set; }

        [JsonProperty("na")]
        public string Name { get; set; }

        [JsonProperty("nt")]
        public NodeType NodeType { get; set; }

        [JsonProperty("co")]
        public string Code { get; set; }

        [JsonProperty("da")]
        public bool IsData { get; set; }

        [JsonProperty("mp")]
        public bool Mappable { get; set; }

        [JsonProperty("nte")]
        public NodeTemplate? NodeTemplate { get; set; }

        [JsonProperty("cc")]
        public int? ConsolidateCompany { get; set; }

        /// <summary>
        /// Children has no JsonProperty, so it serializes as Children. No constructor creates the
        /// list, so it stays null until set.
        /// </summary>
        public List<MappingTreeViewModel> Children { get; set; }

        [JsonProperty("im")]
        public bool IsMapped { get; set; }

        [JsonProperty("dis")]
        public bool Disabled { get; set; }

        [JsonProperty("del")]
        public bool Deleted { get; set; }

        /// <summary>
        /// Json.NET skips ParentId, RootId and Priority in both directions, so a node read from
        /// JSON leaves them unset.
        /// </summary>
        [JsonIgnore]
        public int? ParentId { get; set; }

        [JsonIgnore]
        public int? RootId { get; set; }

        [JsonIgnore]
        public int Priority { get; set; }
    }
}
