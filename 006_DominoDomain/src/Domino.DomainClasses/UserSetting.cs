/*
 * Key-value setting for a user in a company and period, serialized by Json.NET under short names,
 * with Id left out of the JSON.
 */
using Newtonsoft.Json;

namespace Domino.DomainClasses
{
    public class UserSetting
    {
        [JsonIgnore]
        public int Id { get; set; }
        [JsonProperty("k")]
        public string Key { get; set; }
        [JsonProperty("v")]
        public string Value { get; set; }
        [JsonProperty("u")]
        public string UserId { get; set; }
        [JsonProperty("c")]
        public int CompanyId { get; set; }
        [JsonProperty("p")]
        public int PeriodId { get; set; }
    }
}
