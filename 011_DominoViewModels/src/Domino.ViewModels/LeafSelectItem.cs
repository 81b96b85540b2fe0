/*
 * Select item extended with a code and a value type.
 */
using Domino.CommonResource.Enums;


namespace Domino.ViewModels
{
    public class LeafSelectItem : SelectItem
    {
        public string Code { get; set; }
        public ValueType ValueType { get; set; }
    }
}
