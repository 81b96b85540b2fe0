/*
 * Data for completing a connection run: connection, period, reference period, user, company,
 * company type and controller name. Only AutoBalanceSheetUpdateModelList starts as an empty list;
 * BalanceSheetInsertModel and DynamicTableInsertDataModel stay null until assigned.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class CompleteRunModel
    {
        public CompleteRunModel()
        {
            AutoBalanceSheetUpdateModelList = new List<AutoBalanceSheetUpdateModel>();
        }

        public int ConnectionId { get; set; }

        public int PeriodId { get; set; }

        public int ReferencePeriodId { get; set; }

        public string UserId { get; set; }

        public int CompanyId { get; set; }

        public CompanyType CompanyType { get; set; }

        public ControllerName ControllerName { get; set; }

        public BalanceSheetInsertModel BalanceSheetInsertModel { get; set; }

        public List<AutoBalanceSheetUpdateModel> AutoBalanceSheetUpdateModelList { get; set; }

        public DynamicTableInsertDataModel DynamicTableInsertDataModel { get; set; }
    }
}
