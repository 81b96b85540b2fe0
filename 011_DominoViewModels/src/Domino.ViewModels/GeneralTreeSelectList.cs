/*
 * Tree select item that extends TreeTypeModel with a value/text pair, a code and a value type.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class GeneralTreeSelectList : TreeTypeModel
    {
        public int Value { get; set; }
        public string Text { get; set; }
        public string Code { get; set; }
        public ValueType ValueType { get; set; }
    }
}
