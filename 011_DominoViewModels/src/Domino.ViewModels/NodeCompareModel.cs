/*
 * Node in a comparison tree: NodeModel plus the kind of change, sent as "cht", and nested
 * Children.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels {
    public class NodeCompareModel: NodeModel, ITreeStructure<NodeCompareModel> {
        [JsonProperty ("cht")]
        public NodeChangeType ChangeType { get; set; }

        public List<NodeCompareModel> Children { get; set; }

        /// <summary>
        /// Depth, Priority and Description stay out of JSON; Priority and Description hide
        /// NodeModel's members of the same name.
        /// </summary>
        [JsonIgnore]
        public int Depth { get; set; }

        [JsonIgnore]
        public int Priority { get; set; }

        [JsonIgnore]
        public string Description { get; set; }
    }
}
