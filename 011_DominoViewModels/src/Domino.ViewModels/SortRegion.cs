/*
 * Inclusive row range; only Start and End serialize, and Start 3 with End 7 shows as "3 - 7"
 * holding 5 rows.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class SortRegion
    {
        public int Start { get; set; }
        public int End { get; set; }
        [JsonIgnore]
        public string RegionDisplayName => $"{Start} - {End}";
        [JsonIgnore]
        public int RowsInRegion => End - Start + 1;
    }
}
