/*
 * A string-valued select item with a red-text flag and a description serialized as "desc".
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class DynamicReportCell : CommonSelectItem<string>
    {
        public bool RedText { get; set; }
        [JsonProperty("desc")]
        public string Description { get; set; }
    }
}
