using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    /// <summary>
    /// Adds the mapped node, balance sheet, node code and info type to the base balance report
    /// filter.
    /// </summary>
    public class TrialColumnFilterModel: BalanceReportBaseFilter
    {

        #region Properties
        public int MappedNodeId { get; set; }

        public int BalanceSheetId { get; set; }

        public string NodeCode { get; set; }

        public WorksheetTrialInfoType InfoType { get; set; }

        /// <summary>
        /// شرکت های نمایش داده شده در ستون تراز گروه (همه شرکت ها، یا فقط شرکت های مرتبط با گره)
        /// </summary>
        public DisplayCompaniesOption DisplayCompaniesOption { get; set; }
        #endregion
    }
}
