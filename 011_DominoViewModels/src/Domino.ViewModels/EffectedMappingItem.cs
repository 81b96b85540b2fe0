/*
 * Pairs a tree id and a file id with a boolean state flag.
 */
namespace Domino.ViewModels
{
    public class EffectedMappingItem
    {
        public int TreeId { get; set; }
        public int FileId { get; set; }
        public bool State { get; set; }
    }
}
