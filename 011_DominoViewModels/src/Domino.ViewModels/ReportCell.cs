/*
 * Holds one report row value. Length counts the characters of its ToString text, gives 0 when
 * Value is null, and is not serialized.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ReportCell
    {
        public int Order { get; set; }
        public object Value { get; set; }
        [JsonIgnore]
        public int Length { get {
                return Value != null ? Value.ToString().Length : 0;
            } }
    }
}
