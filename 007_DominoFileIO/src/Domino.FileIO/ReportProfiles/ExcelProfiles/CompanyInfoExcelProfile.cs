/*
 * Excel profile for company information. It has five fixed columns and a plain header, and
 * AddDynamicColumns can append form-field columns numbered after them. The second constructor runs
 * after the base constructor has already filled the fixed columns, so it replaces them with the
 * caller's list.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.ViewModels;
using OfficeOpenXml.Style;
using System.Collections.Generic;
using System.Linq;

namespace Domino.FileIO.ReportProfiles.ExcelProfiles
{
    public sealed class CompanyInfoExcelProfile : BaseExcelProfile
    {
        public CompanyInfoExcelProfile()
        {
        }

        public CompanyInfoExcelProfile(List<ReportColumn> columns)
        {
            ReportColumns = columns;
        }

        public override ReportEntity ReportEntity => ReportEntity.CompanyInfoReport;

        public override void OverwriteProperties()
        {
            HeaderStyle.FontBold = false;
            HeaderStyle.FillStyle = ExcelFillStyle.None;
            HeaderStyle.BorderStyle = ExcelBorderStyle.None;
        }

        public override void InitializeColumns()
        {
            ReportColumns = new List<ReportColumn>() {
                  new ReportColumn  {
                   Order = 1,  Name = ReportsColumnNames.CompanyName,  PersianName = ReportColumnFaNames.CompanyName,  Required = true},
                  new ReportColumn { Order = 2,  Name = ReportsColumnNames.NationalIdentity,  PersianName = ReportColumnFaNames.NationalIdentity,  Required = true},
                  new ReportColumn { Order = 3,  Name = ReportsColumnNames.CompanyParent,  PersianName = ReportColumnFaNames.CompanyParent,  Required = false},
                  new ReportColumn { Order = 4,  Name = ReportsColumnNames.LastUpdate,  PersianName = ReportColumnFaNames.LastUpdate,  Required = false},
                  new ReportColumn { Order = 5,  Name = ReportsColumnNames.CreateByUser,  PersianName = ReportColumnFaNames.UserName,  Required = false}
    };
        }

        //ستون های داینامیک (فیلدهای فرم) بعد از ستون های ثابت و به ترتیب خودشان قرار می گیرند
        public void AddDynamicColumns(List<ReportColumn> columns)
        {
            // Numbering starts at the current column count, not at the highest existing Order. For
            // example, with the five fixed columns and dynamic columns of Order 7 and 2, the
            // dynamic columns are sorted to 2, 7 and renumbered 6 and 7. The passed objects are
            // changed in place and appended without checking for duplicate names.
            var order = ReportColumns.Count;
            foreach (var column in columns.OrderBy(a => a.Order))
            {
                column.Order = ++order;
                column.IsDynamicColumn = true;
                ReportColumns.Add(column);
            }
        }
    }
}
