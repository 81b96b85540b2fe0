/*
 * Delete request for nodes of a tree. It carries the id list from its base type plus the use
 * types, period, reference period, company, root-group flag and process id.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class NodeDeleteModel : IdNameCollectionContainerModel<int>
    {
        /// <summary>
        /// IdList is declared on the base type and set to an empty list here, so a new request
        /// starts with an empty id list.
        /// </summary>
        public NodeDeleteModel()
        {
            IdList = new List<int>();
        }

        public int TreeId { get; set; }
        public List<NodeUseType> Items { get; set; }
        public bool JustFirstError { get; set; }
        public int PeriodId { get; set; }
        public int ReferencePeriod { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public bool IsRootGroup { get; set; }
        public string ProcessId { get; set; }
    }
}
