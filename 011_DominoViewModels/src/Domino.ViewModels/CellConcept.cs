/*
 * Pairs a cell identifier string with a title.
 */
namespace Domino.ViewModels
{
    public class CellConcept
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }
}
