/*
 * Integer select item with a flag that marks whether it is selected.
 */
namespace Domino.ViewModels
{
    public class SelectiveSelectItem : SelectItem
    {
        public bool Selected { get; set; }
    }
}
