/*
 * Groups worksheet output into a group report, an integrated report and one partial report per
 * company.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class CategorizedWorksheetModel
    {
        #region Constructors
        /// <summary>
        /// The per-company list starts empty. The group and integrated reports stay null until they
        /// are assigned.
        /// </summary>
        public CategorizedWorksheetModel() => CompaniesBalanceReports = new List<CompanyPartialWorksheet>();
        #endregion
        #region Properties
        public CompanyPartialWorksheet GroupBalanceReport { get; set; }

        public WorksheetPageModel IntegratedBalanceReport { get; set; }

        public List<CompanyPartialWorksheet> CompaniesBalanceReports { get; set; }
        #endregion
    }
}
