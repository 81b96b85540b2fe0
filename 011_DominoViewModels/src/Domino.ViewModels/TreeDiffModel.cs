/*
 * Two node comparison lists, one for each tree side; both stay null until they are assigned.
 */
using System.Collections.Generic;
using Domino.ViewModels;


namespace Domino.ViewModels
{
    public class TreeDiffModel
    {
        public List<NodeCompareModel> ReferenceTree { get; set; }
        public List<NodeCompareModel> CurrentTree { get; set; }
    }
}
