/*
 * Supplies the column set for adjustment-item reports without deriving from BaseExcelProfile, and
 * repeats its two column queries. The defaults are seven columns, with an eighth company-name
 * column for group companies. The third constructor keeps columns that come back from the report
 * page and fills their captions and data properties from those defaults, matched by Name. The
 * parameterless constructor uses Subsidiary.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Domino.FileIO.ReportProfiles.EntityProfiles
{
    public abstract class AdjustmentItemReportProfile
    {
        protected AdjustmentItemReportProfile()
            : this(CompanyType.Subsidiary)
        {
        }

        protected AdjustmentItemReportProfile(CompanyType companyType)
        {
            ReportColumns = InitializeColumns(companyType);
        }

        //ستون هایی که از صفحه گزارش برمی گردند نام فارسی و ویژگی های داده را ندارند، از ستون های پیش فرض کامل می شوند
        protected AdjustmentItemReportProfile(CompanyType companyType, List<ReportColumn> columns)
        {
            // The defaults are rebuilt for the given company type, so the CompanyName default
            // exists only when companyType is Group. With Subsidiary, an incoming CompanyName
            // column keeps its own names.
            var defaults = InitializeColumns(companyType);
            foreach (var column in columns)
            {
                var profile = defaults.FirstOrDefault(a => a.Name == column.Name);
                // A column with no default of the same name stays in the list unchanged rather
                // than being dropped. Order, Excluded, IsHorizontal and Required keep the incoming
                // values.
                if (profile == null) continue;
                column.PersianName = profile.PersianName;
                // The default's DataProperties object replaces whatever the incoming column
                // carried, and the incoming objects are changed in place. For example, an incoming
                // {Name = NodeCode, Order = 5} ends with PersianName =
                // ReportColumnFaNames.NodeCode and still has Order 5.
                column.DataProperties = profile.DataProperties;
            }
            // The caller's own list becomes ReportColumns, so later changes made through either
            // reference are seen by both.
            ReportColumns = columns;
        }

        public List<ReportColumn> ReportColumns { get; set; }

        public List<ReportColumn> GetDisplayedColumns()
        {
            return ReportColumns.Where(a => !a.Excluded && !a.IsHorizontal).OrderBy(a => a.Order).ToList();
        }

        public ReportColumn GetHorizontalColumn()
        {
            return ReportColumns.FirstOrDefault(a => !a.Excluded && a.IsHorizontal);
        }

        /// <summary>
        /// Builds a new list on every call, so profiles never share column objects. The first five
        /// columns are Required, and Order runs 1 to 7, or 1 to 8 for a group company.
        /// </summary>
        private static List<ReportColumn> InitializeColumns(CompanyType companyType)
        {
            var columns = new List<ReportColumn>() {
                  new ReportColumn  {
                   Order = 1,  Name = ReportsColumnNames.Code,  PersianName = ReportColumnFaNames.Code,  Required = true},
                  new ReportColumn { Order = 2,  Name = ReportsColumnNames.NodeCode,  PersianName = ReportColumnFaNames.NodeCode,  Required = true},
                  new ReportColumn { Order = 3,  Name = ReportsColumnNames.NodeName,  PersianName = ReportColumnFaNames.NodeName,  Required = true},
                  new ReportColumn { Order = 4,  Name = ReportsColumnNames.Debtor,  PersianName = ReportColumnFaNames.Debtor,  Required = true},
                  new ReportColumn { Order = 5,  Name = ReportsColumnNames.Creditor,  PersianName = ReportColumnFaNames.Creditor,  Required = true},
                  new ReportColumn { Order = 6,  Name = ReportsColumnNames.Description,  PersianName = ReportColumnFaNames.Description,  Required = false},
                  new ReportColumn { Order = 7,  Name = ReportsColumnNames.Path,  PersianName = ReportColumnFaNames.Path,  Required = false}
            };

            //در گروه، شرکت هر ردیف تعدیل هم نمایش داده می شود
            if (companyType == CompanyType.Group)
            {
                columns.Add(new ReportColumn { Order = 8, Name = ReportsColumnNames.CompanyName, PersianName = ReportColumnFaNames.CompanyName, Required = false });
            }

            return columns;
        }
    }
}
