/*
 * Order-change data for a node, holding its id, its parent id and a priority.
 */
namespace Domino.ViewModels
{
    public class NodeChangeOrderModel
    {
        public int ParentId { get; set; }
        public int Id { get; set; }
        public int Priority { get; set; }
    }
}
