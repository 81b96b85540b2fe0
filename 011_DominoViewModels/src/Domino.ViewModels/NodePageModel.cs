/*
 * Paged node response that also carries a tree value string.
 */
namespace Domino.ViewModels
{
    public class NodePageModel : ResponseModel<NodeShowModel>
    {
        public string TreeValue { get; set; }
    }
}
