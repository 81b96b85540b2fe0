/*
 * Key-value setting for a company, serialized by Json.NET under the short property names k, v and
 * c.
 */
using Newtonsoft.Json;

namespace Domino.DomainClasses
{
    public class CompanySetting
    {
        [JsonProperty("k")]
        public string Key { get; set; }
        [JsonProperty("v")]
        public string Value { get; set; }
        [JsonProperty("c")]
        public int CompanyId { get;  set; }
    }
}
