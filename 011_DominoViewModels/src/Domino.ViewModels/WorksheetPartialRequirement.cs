/*
 * Inputs for building one company's partial worksheet: company id, name and type, period, and the
 * balance report values to draw from.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;
using Domino.ViewModels.ViewModels.BalanceReport;

namespace Domino.ViewModels
{
    public class WorksheetPartialRequirement
    {
        /// <summary>
        /// BalanceReportValues starts as an empty list rather than null.
        /// </summary>
        public WorksheetPartialRequirement()
        {
            BalanceReportValues = new List<BalanceReportBasic>();
        }
        #region Properties
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public CompanyType CompanyType { get; set; }
        public int PeriodId { get; set; }
        public List<BalanceReportBasic> BalanceReportValues { get; set; }
        #endregion
    }
}
