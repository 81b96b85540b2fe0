/*
 * Wraps a list of mapping tree nodes with two flags. The constructor starts Nodes as an empty
 * list.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingTreeRootModel
    {
        public MappingTreeRootModel()
        {
            Nodes = new List<MappingTreeViewModel>();
        }

        public bool IsEffected { get; set; }
        public bool IsTreeEffected { get; set; }
        public List<MappingTreeViewModel> Nodes { get; set; }
    }
}
