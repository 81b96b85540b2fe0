/*
 * Holds one piece of cell content: a CellInfoType tag, prefix and postfix strings, text and an
 * integer value, which Newtonsoft.Json reads and writes under the one- and two-letter keys shown.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.CommonResource;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Domino.ViewModels
{
    public class CustomReportInfoModel
    {
        [JsonProperty(PropertyName = "i")]
        public CellInfoType CellInfoType { get; set; }
        [JsonProperty(PropertyName = "pr")]
        public string Prefix { get; set; }
        [JsonProperty(PropertyName = "po")]
        public string PostFix { get; set; }
        [JsonProperty(PropertyName = "t")]
        public string Text { get; set; }
        [JsonProperty(PropertyName = "v")]
        public int Value { get; set; }
    }
}
