/*
 * Request to reload a set of nodes in one tree and period; the With flags also ask for ancestors,
 * descendants, affected nodes and the master branch. Both lists start empty from the constructor,
 * so neither is null after construction.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class GetRefreshedNodesModel
    {
        public GetRefreshedNodesModel()
        {
            NodeIdList = new List<int>();
            EffectedNodes = new List<int>();
        }

        public List<int> NodeIdList { get; set; }

        public int PeriodId { get; set; }

        public int TreeId { get; set; }

        public CompanyType CompanyType { get; set; }

        public bool WithAncestors { get; set; }

        public bool WithDescendents { get; set; }

        public bool WithEffected { get; set; }

        public List<int> EffectedNodes { get; set; }

        public bool WithMasterBranch { get; set; }
    }
}
