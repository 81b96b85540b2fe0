/*
 * Pending updates for one tree during a recalculation: group node updates, company node updates
 * and ids of modified nodes, all starting empty.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class TreeRecalculationModel
    {
        public TreeRecalculationModel()
        {
            GroupNodeUpdates = new List<SpGroupNodeUpdate>();
            CompanyNodeUpdates = new List<SpCompanyNodeUpdate>();
            ModifiedNodes = new List<int>();
        }

        public int TreeId { get; set; }

        public TreeType TreeType { get; set; }

        public List<SpGroupNodeUpdate> GroupNodeUpdates { get; set; }

        public List<SpCompanyNodeUpdate> CompanyNodeUpdates { get; set; }

        public List<int> ModifiedNodes { get; set; }

        /// <summary>
        /// Empties the three lists but keeps TreeId and TreeType; RecalculationModel.ClearObject
        /// calls this for each tree model it holds.
        /// </summary>
        public void ClearObject()
        {
            GroupNodeUpdates.Clear();
            CompanyNodeUpdates.Clear();
            ModifiedNodes.Clear();
        }
    }
}
