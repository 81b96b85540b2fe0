/*
 * Extends the general filter with a node and its descendant ids, group and reference periods, and
 * a map from node id to leaf ids; the constructor starts the list and the map empty.
 */
using System.Collections.Generic;

namespace Domino.ViewModels;

/// <summary>
/// Filter Model for Indicator's Screen filtering
/// </summary>
public class NodeValueFilterModel : FilterModel
{
    public NodeValueFilterModel()
    {
        LeavesUnderNode = new Dictionary<int, List<int>>();
        NodeDescendents = new List<int>();
    }

    public int NodeId { get; set; }
    public List<int> NodeDescendents { get; set; }
    public int GroupPeriodId { get; set; }
    public int ReferencePeriod { get; set; }
    public Dictionary<int, List<int>> LeavesUnderNode { get; set; }
    public NodeViewModel Node { get; set; }
}
