/*
 * Marks a model whose Added flag serializes under the JSON key "ad".
 */
using Newtonsoft.Json;

namespace Domino.ViewModels.Contracts
{
    public interface IAddedEntityModel
    {
        [JsonProperty("ad")]
        bool Added { get; set; }
    }
}
