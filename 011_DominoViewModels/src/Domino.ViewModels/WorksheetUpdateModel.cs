/*
 * Batches node updates for one period and tree. It holds separate lists for company-node and
 * group-node updates, plus the creator fields required by ICreatedByInfo.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class WorksheetUpdateModel : ICreatedByInfo
    {
        #region Constructors
        /// <summary>
        /// Both update lists start empty, so a caller can fill only the kind it needs and leave the
        /// other empty.
        /// </summary>
        public WorksheetUpdateModel()
        {
            CompanyNodeUpdates = new List<SpCompanyNodeUpdate>();
            GroupNodeUpdates = new List<SpGroupNodeUpdate>();
        }
        #endregion
        #region Properties
        public int PeriodId { get; set; }

        public int TreeId { get; set; }

        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        public CompanyType CompanyType { get; set; }

        public List<SpCompanyNodeUpdate> CompanyNodeUpdates { get; set; }

        public List<SpGroupNodeUpdate> GroupNodeUpdates { get; set; }
        #endregion
    }
}
