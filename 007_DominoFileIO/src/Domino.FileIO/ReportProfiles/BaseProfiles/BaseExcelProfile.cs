/*
 * Base for Excel report profiles. Its constructor creates the four style objects, then lets the
 * subclass fill ReportColumns and adjust styles. The two query methods then choose which columns a
 * report shows.
 */
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.Contracts;
using Domino.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Domino.FileIO.ReportProfiles.BaseProfiles
{
    public abstract class BaseExcelProfile : IBaseExcelProfile
    {
        /// <summary>
        /// The style objects are created before the two virtual calls because OverwriteProperties
        /// changes their members. InitializeColumns runs before any subclass constructor body, so a
        /// subclass constructor that assigns ReportColumns replaces the list built here.
        /// </summary>
        protected BaseExcelProfile()
        {
            DefaultProperties = new ExcelProfileDefaultProperties();
            CellStyle = new ExcelProfileCellStyle();
            HeaderStyle = new ExcelProfileHeaderStyle();
            TotalSumStyle = new ExcelProfileTotalSumStyle();
            InitializeColumns();
            OverwriteProperties();
        }

        public abstract ReportEntity ReportEntity { get; }

        public List<ReportColumn> ReportColumns { get; set; }

        public ExcelProfileDefaultProperties DefaultProperties { get; set; }
        public ExcelProfileCellStyle CellStyle { get; set; }
        public ExcelProfileHeaderStyle HeaderStyle { get; set; }
        public ExcelProfileTotalSumStyle TotalSumStyle { get; set; }

        public abstract void InitializeColumns();

        public virtual void OverwriteProperties()
        {
        }

        public List<ReportColumn> GetDisplayedColumns()
        {
            // For example, take A (Order 3), B (Order 1, Excluded), C (Order 2) and D
            // (horizontal). This method gives [C, A]. D is what GetHorizontalColumn returns, being
            // the first non-excluded horizontal column in list order; when there is no such
            // column, it returns null.
            return ReportColumns.Where(a => !a.Excluded && !a.IsHorizontal).OrderBy(a => a.Order).ToList();
        }

        public ReportColumn GetHorizontalColumn()
        {
            return ReportColumns.FirstOrDefault(a => !a.Excluded && a.IsHorizontal);
        }
    }
}
