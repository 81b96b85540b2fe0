/*
 * Base node shape for the cached, compare, show and update models, serialized with short JSON
 * keys; Id has no attribute and keeps its own name. ParentId and ConsolidateCompany are nullable,
 * so either can be absent.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

namespace Domino.ViewModels {
    public class NodeModel {
        public int Id { get; set; }

        [JsonProperty ("pi")]
        public int? ParentId { get; set; }

        [JsonProperty ("na")]
        public string Name { get; set; }

        [JsonProperty ("co")]
        public string Code { get; set; }

        [JsonProperty ("de")]
        public string Description { get; set; }

        [JsonProperty ("pr")]
        public int Priority { get; set; }

        [JsonProperty ("ci")]
        public int CreatedByCategoryId { get; set; }

        [JsonProperty ("nt")]
        public NodeType NodeType { get; set; }

        [JsonProperty ("at")]
        public AccountType AccountType { get; set; }

        [JsonProperty ("nte")]
        public NodeTemplate NodeTemplate { get; set; }

        [JsonProperty ("cc")]
        public int? ConsolidateCompany { get; set; }
    }
}
