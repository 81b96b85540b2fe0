/*
 * Paste request into a tree under a new parent, carrying user, company and period context plus
 * names for Excel output.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class NodePasteModel : INameHolder, INameListHolder
    {
        public NodePasteModel()
        {
            NameList = new List<string>();
        }

        public int TreeId { get; set; }

        public int NodeId { get; set; }

        public List<int> IdList { get; set; }

        public int NewParentId { get; set; }

        public int PeriodId { get; set; }

        public string UserId { get; set; }

        public int CompanyId { get; set; }

        public CompanyType CompanyType { get; set; }

        #region Excel data
        /// <summary>
        /// A positive NodeId means cut; NodeId 0 with a non-empty IdList means copy, so both never
        /// hold at once, while NodeId 0 with no ids, or a negative NodeId, is neither.
        /// </summary>
        public bool IsCut => NodeId > 0;

        public bool IsCopy => NodeId == 0 && IdList != null && IdList.Any();

        public string Name { get; set; }

        public List<string> NameList { get; set; }
        #endregion
    }
}
