/*
 * Log row that links a tree and a node to the kind of change recorded.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class TreeChangeLogViewModel
    {
        public int Id { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public TreeLogType TreeLogType { get; set; }
    }
}
