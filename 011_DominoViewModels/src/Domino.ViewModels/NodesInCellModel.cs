/*
 * Node ids drawn from one source period, serialized as "sp" and "n"; Nodes starts empty and
 * SourcePeriod at 0.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class NodesInCellModel
    {
        public NodesInCellModel()
        {
            Nodes = new List<int>();
        }
        [JsonProperty("sp")]
        [DefaultValue(0)]
        public int SourcePeriod { get; set; }
        [JsonProperty("n")]
        public List<int> Nodes { get; set; }
    }
}
