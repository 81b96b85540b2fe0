/*
 * Creator stamp; the JsonProperty attributes give the JSON names cbUserId and cbCompanyId, the
 * second belonging to CreatedByCategoryId.
 */
using Newtonsoft.Json;

namespace Domino.CommonResource.Contracts
{
    public interface ICreatedByInfo
    {
        [JsonProperty("cbUserId")]
        string CreatedByUserId { get; set; }
        [JsonProperty("cbCompanyId")]
        int CreatedByCategoryId { get; set; }
    }
}
