/*
 * Carries what is needed to add a balance report: period, tree, the creator fields required by
 * ICreatedByInfo, company type, optional sheet and company ids, and the confirmation state.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class BalanceReportAddInfo : ICreatedByInfo
    {
        #region Properties
        public int PeriodId { get; set; }

        public int TreeId { get; set; }

        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        public CompanyType CompanyType { get; set; }

        public int? BalanceSheetId { get; set; }

        public int? CompanyId { get; set; }

        public ConfirmationState ConfirmationState { get; set; }
        #endregion
    }
}
