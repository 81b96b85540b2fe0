/*
 * Common filter for balance report and worksheet queries, extended by the balance report,
 * total-column and trial-column filters. It adds the Excel type, worksheet view, tree and node
 * selection, amount type, two search keys, current and reference periods, group and company to
 * FilterModel.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class BalanceReportBaseFilter : FilterModel
    {
        #region Constructors
        /// <summary>
        /// Runs the base constructor and then gives NodeIdList an empty list, so it is never null
        /// after construction.
        /// </summary>
        public BalanceReportBaseFilter():base() => NodeIdList = new List<int>();
        #endregion
        #region Properties
        public WorksheetExcelType Type { get; set; }

        public WorksheetView WorksheetView { get; set; }

        public int TreeId { get; set; }

        public int NodeId { get; set; }

        public List<int> NodeIdList { get; set; }

        public AmountType AmountType { get; set; }

        public string TableSearchKey { get; set; }

        public string SheetSearchKey { get; set; }

        public int PeriodId { get; set; }
        public int ReferencePeriodId { get; set; }


        public int GroupId { get; set; }

        public int CompanyId { get; set; }

        public CompanyType CompanyType { get; set; }

        #endregion
    }
}
