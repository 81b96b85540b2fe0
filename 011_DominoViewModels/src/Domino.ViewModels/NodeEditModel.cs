/*
 * Edit request for a tree's nodes, built on a collection container of NodeUpdateModel items. It
 * carries the tree, period, reference period, company and user context, the tree root and the
 * consolidated companies. It also holds separate lists of nodes to update, nodes to copy and
 * parents of new nodes, plus a new-node count, two period ids and a create permission flag.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class NodeEditModel : CollectionContainerModel<NodeUpdateModel>, INameListHolder
    {
        /// <summary>
        /// All five lists start empty so callers can append to them without null checks; Root stays
        /// null until it is set.
        /// </summary>
        public NodeEditModel()
        {
            ConsolidatedCompanies = new List<ConsolidatedCompanyInfo>();
            NodesToCopy = new List<NodeViewModel>();
            NodesToUpdate = new List<NodeViewModel>();
            ParentsOfNewNodesList = new List<NodeViewModel>();
            NameList = new List<string>();
        }
        public int TreeId { get; set; }
        public int PeriodId { get; set; }
        public int ReferencePeriod { get; set; }
        public int CompanyId { get; set; }
        public string UserId { get; set; }
        public CompanyType CompanyType { get; set; }
        public TreeViewModel Root { get; set; }
        public List<ConsolidatedCompanyInfo> ConsolidatedCompanies { get; set; }
        public List<NodeViewModel> NodesToUpdate { get; set; }
        public List<NodeViewModel> NodesToCopy { get; set; }
        public List<NodeViewModel> ParentsOfNewNodesList { get; set; }
        public int NewNodesCount { get; set; }
        public int FirstPeriodId { get; set; }
        public int SecondPeriodId { get; set; }
        public bool CanCreateNewNode { get; set; }
        public List<string> NameList { get; set; }
    }
}
