/*
 * Pairs an Id with a Name for a name check.
 */
namespace Domino.ViewModels
{
    public class NameCheckModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
