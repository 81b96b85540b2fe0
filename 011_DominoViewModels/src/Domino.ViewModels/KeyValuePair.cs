/*
 * A string key and value, and FormulaTooltipModel, which extends it with a path of node names plus
 * Order and Second kept out of JSON.
 */
namespace Domino.ViewModels
{
    public class KeyValuePair
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }



    public class FormulaTooltipModel : KeyValuePair
    {
        public FormulaTooltipModel()
        {
            // PathNodes starts empty, so tooltips without a path serialize an empty array.
            PathNodes = new System.Collections.Generic.List<string>();
        }
        public System.Collections.Generic.List<string> PathNodes { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public int Order { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public bool Second { get; set; }
    }
}
