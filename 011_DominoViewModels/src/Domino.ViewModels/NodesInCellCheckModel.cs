/*
 * Result of checking a cell's nodes: a validity flag and the nodes found.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class NodesInCellCheckModel
    {
        public NodesInCellCheckModel()
        {
            // Nodes starts as an empty list rather than null.
            Nodes = new List<NodeInCell>();
        }
        public bool IsValid { get; set; }
        public List<NodeInCell> Nodes { get; set; }
    }
}
