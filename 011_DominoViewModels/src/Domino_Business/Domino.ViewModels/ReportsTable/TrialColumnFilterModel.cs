using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class TrialColumnFilterModel: BalanceReportBaseFilter
    {

        #region Properties
        public int MappedNodeId { get; set; }

        public int BalanceSheetId { get; set; }

        public string NodeCode { get; set; }

        public WorksheetTrialInfoType InfoType { get; set; }
        #endregion
    }
}
