using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class BalanceReportChangeModel : ICreatedByInfo
    {
        #region Properties
        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        public int PeriodId { get; set; }

        public int TreeId { get; set; }

        public int NodeId { get; set; }

        public CompanyType CompanyType { get; set; }

        public int? BalanceSheetId { get; set; }

        public int? CompanyId { get; set; }

        public string NodeCode { get; set; }
        #endregion
    }
}
