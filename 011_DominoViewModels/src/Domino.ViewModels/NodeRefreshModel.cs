/*
 * Refreshed node sent to the client: ids travel as strings under "id" and "pi", while the int Id
 * and ParentId, ClientId and Depth stay out of JSON. Deleted is serialized as "del", and Children
 * nests the tree.
 */
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels {
    public class NodeRefreshModel: NodeShowBaseModel, ITreeStructure<NodeRefreshModel> {
        [JsonProperty ("id")]
        public string StrId { get; set; }

        [JsonProperty ("pi")]
        public string StrParentId { get; set; }

        [JsonProperty ("del")]
        public bool Deleted { get; set; }

        public List<NodeRefreshModel> Children { get; set; }

        [JsonIgnore]
        public string ClientId { get; set; }

        [JsonIgnore]
        public int Depth { get; set; }

        [JsonIgnore]
        public int Id { get; set; }

        [JsonIgnore]
        public int? ParentId { get; set; }
    }
}
