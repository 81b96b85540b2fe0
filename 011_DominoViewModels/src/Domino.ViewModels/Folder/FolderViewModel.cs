/*
 * A folder with an optional id, a title and a priority.
 */
namespace Domino.ViewModels
{
    public class FolderViewModel
    {
        public int? Id { get; set; }
        public string Title { get; set; }
        public int Priority { get; set; }
    }
}
