/*
 * Base select item: display text and a Value of type T.
 */
namespace Domino.ViewModels
{
    public class CommonSelectItem<T>
    {
        public string Text { get; set; }
        public T Value { get; set; }
    }
}
