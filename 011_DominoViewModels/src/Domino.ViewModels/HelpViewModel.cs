/*
 * Help tree node serialized with short JSON names (ri, pi, na, de, nt) that holds its children
 * directly. NodeType is derived: Folder when Children has any item, Leaf otherwise. Its setter
 * discards the value, so an incoming nt has no effect.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class HelpViewModel : ITreeStructure<HelpViewModel>
    {
        /// <summary>
        /// Children starts empty so that NodeType can call Any() without a null check; assigning
        /// null to Children would make NodeType throw.
        /// </summary>
        public HelpViewModel()
        {
            Children = new List<HelpViewModel>();
        }
        public string Id { get; set; }
        [JsonProperty("ri")]
        public string RootId { get; set; }
        [JsonProperty("pi")]
        public string ParentId { get; set; }
        [JsonProperty("na")]
        public string Title { get; set; }
        [JsonProperty("de")]
        public string Description { get; set; }
        public List<HelpViewModel> Children { get; set; }
        [JsonProperty("nt")]
        public NodeType NodeType
        {
            get
            {
                return Children.Any() ? NodeType.Folder : NodeType.Leaf;
            }
            set
            {
            }
        }
        /// <summary>
        /// Depth and Priority are kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public int Depth { get; set; }

        [JsonIgnore]
        public int Priority { get; set; }

        #region interface
        /// <summary>
        /// The interface's int Id and int? ParentId are implemented explicitly and ignored by JSON.
        /// They are separate from the string Id and ParentId and are reachable only through an
        /// ITreeStructure&lt;HelpViewModel&gt; reference.
        /// </summary>
        [JsonIgnore]
        int ITreeStructure<HelpViewModel>.Id { get; set; }

        [JsonIgnore]
        int? ITreeStructure<HelpViewModel>.ParentId { get; set; }

        #endregion
    }
}
