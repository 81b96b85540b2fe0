/*
 * Node of a permission type tree with a Selected flag and child nodes. ParentId, Name and NodeType
 * are serialized as "pi", "na" and "nt", while Depth and Priority stay out of JSON. Children
 * starts empty, so nodes can be appended at once.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class PermissionTypeItem : ITreeStructure<PermissionTypeItem>
    {
        public PermissionTypeItem()
        {
            Children = new List<PermissionTypeItem>();
        }
        public int Id { get; set; }
        [JsonProperty("pi")]
        public int? ParentId { get; set; }
        [JsonProperty("na")]
        public string Name { get; set; }
        [JsonProperty("nt")]
        public NodeType NodeType { get; set; }
        public bool Selected { get; set; }
        public List<PermissionTypeItem> Children { get; set; }

        [JsonIgnore]
        public int Depth { get; set; }
        [JsonIgnore]
        public int Priority { get; set; }
    }
}
