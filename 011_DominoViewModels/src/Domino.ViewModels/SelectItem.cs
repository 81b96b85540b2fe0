/*
 * Select item with an integer Value, and no members of its own.
 */
namespace Domino.ViewModels
{
    public class SelectItem : CommonSelectItem<int> { }
}
