/*
 * Update request for tree settings. It holds the consolidated node ids, the period, company and
 * user context, and the consolidation companies and nodes to add or remove.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;


namespace Domino.ViewModels
{
    public class TreeSettingPutModel
    {
        /// <summary>
        /// The four add and delete lists start empty, so a request with nothing to change holds
        /// empty lists, not nulls.
        /// </summary>
        public TreeSettingPutModel()
        {
            ConsolidationCompaniesToAdd = new List<int>();
            ConsolidationCompaniesToDelete = new List<int>();
            DeletedConsolidationNodes = new List<NodeViewModel>();
            AddedConsolidationNodes = new List<NodeViewModel>();
        }
        public List<int> ConsolidatedNodes { get; set; }
        public int PeriodId { get; set; }
        public int ReferencePeriod { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public string UserId { get; set; }
        public bool IsRootGroup { get; set; }
        public int RootGroup { get; set; }
        public bool HasChangedConsolidationCompanies { get; set; }
        public List<int> ConsolidationCompaniesToAdd { get; set; }
        public List<int> ConsolidationCompaniesToDelete { get; set; }
        public List<NodeViewModel> DeletedConsolidationNodes { get; set; }
        public List<NodeViewModel> AddedConsolidationNodes { get; set; }

    }
}
