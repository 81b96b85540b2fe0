/*
 * One element of a cell's content: a value, a title and an operator, flagged by IsNode.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class NodeInCell
    {
        /// <summary>
        /// Serialized as "node" when IsNode is true and as an empty string otherwise; IsNode itself
        /// is not written to JSON.
        /// </summary>
        public string Type => IsNode ? "node" : string.Empty;
        public string Value { get; set; }
        public string Title { get; set; }
        public string Operator { get; set; }
        [JsonIgnore]
        public bool IsNode { get; set; }
    }
}
