/*
 * Wraps a single integer id.
 */
namespace Domino.ViewModels
{
    public class SpIdHolder
    {
        public int Id { get; set; }
    }
}
