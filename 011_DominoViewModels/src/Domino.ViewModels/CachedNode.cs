/*
 * Carries a node in a compact cached form: NodeModel's fields plus value type, assignment, tree,
 * currency, cash-flow setting, depth, alias code and name, pattern and path, each serialized under
 * a short JSON key.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class CachedNode:NodeModel
    {
        /// <summary>
        /// Nullable here, unlike the non-null RootId that NodeShowBaseModel writes under the same
        /// "ri" key.
        /// </summary>
        [JsonProperty("ri")]
        public int? RootId { get; set; }

        [JsonProperty("vt")]
        public ValueType ValueType { get; set; }

        [JsonProperty("as")]
        public AssignmentType AssignmentType { get; set; }

        [JsonProperty("tt")]
        public TreeType TreeType { get; set; }

        [JsonProperty("ct")]
        public CurrencyType CurrencyType { get; set; }

        [JsonProperty("cfc")]
        public CashFlowCalculation CashFlowCalculation { get; set; }

        [JsonProperty("dep")]
        public int Depth { get; set; }

        [JsonProperty("aco")]
        public string AliasCode { get; set; }

        [JsonProperty("ana")]
        public string AliasName { get; set; }

        [JsonProperty("p")]
        public int Pattern { get; set; }

        [JsonProperty("pa")]
        public string Path { get; set; }
    }
}
