/*
 * Wraps a single text string.
 */
namespace Domino.ViewModels
{
    public class SpTextHolder
    {
        public string Text { get; set; }
    }
}
