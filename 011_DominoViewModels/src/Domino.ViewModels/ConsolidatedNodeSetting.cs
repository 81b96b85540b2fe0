/*
 * Serializable tree of consolidation settings that nests child settings through Children and also
 * records ParentId and Depth.
 */
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using Domino.CommonResource.Enums;
using System.Collections.Generic;


namespace Domino.ViewModels
{
    public class ConsolidatedNodeSetting
    {
        public int Id { get; set; }
        /// <summary>
        /// Name, CompanyType and ParentId travel in JSON under the short keys na, nt and pi, while
        /// Id, Selected, Children and Depth keep their own names.
        /// </summary>
        [JsonProperty("na")]
        public string Name { get; set; }
        [JsonProperty("nt")]
        public CompanyType CompanyType { get; set; }
        public bool Selected { get; set; }
        public List<ConsolidatedNodeSetting> Children { get; set; }

        [JsonProperty("pi")]
        public int ParentId { get; set; }
        public int Depth { get; set; }
    }
}
