/*
 * Inputs for building a group balance report from one company: group and company periods, company,
 * company type, tree, and the creator fields required by ICreatedByInfo.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class GroupBalanceReportRequirements : ICreatedByInfo
    {
        #region Properties
        public int GroupPeriodId { get; set; }

        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }
        public int CompanyId { get; set; }

        public int CompanyPeriodId { get; set; }

        public CompanyType CompanyType { get; set; }

        public int TreeId { get; set; }
        #endregion
    }
}
