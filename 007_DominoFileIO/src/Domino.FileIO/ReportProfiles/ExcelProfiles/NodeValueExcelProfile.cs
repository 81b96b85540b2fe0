/*
 * Sets up a protected sheet for entering node values. Every column except Value is locked, and the
 * Path column is flagged for a cell comment.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.ViewModels;
using OfficeOpenXml.Style;
using System.Collections.Generic;

namespace Domino.FileIO.ReportProfiles.ExcelProfiles
{
    public sealed class NodeValueExcelProfile : BaseExcelProfile
    {
        public override ReportEntity ReportEntity => ReportEntity.NodeValue;

        /// <summary>
        /// Right-aligns a plain header. It then switches on sheet protection, which blocks deleting
        /// rows and columns. AllowSelectLockedCells is true, so users can still click into the
        /// locked code, name and path cells.
        /// </summary>
        public override void OverwriteProperties()
        {
            HeaderStyle.Alignment = ExcelHorizontalAlignment.Right;
            HeaderStyle.FontBold = false;
            HeaderStyle.FillStyle = ExcelFillStyle.None;
            HeaderStyle.BorderStyle = ExcelBorderStyle.None;
            DefaultProperties.IsProtected = true;
            DefaultProperties.AllowDeleteColumns = false;
            DefaultProperties.AllowDeleteRows = false;
            DefaultProperties.AllowSelectLockedCells = true;
        }

        public override void InitializeColumns()
        {
            ReportColumns = new List<ReportColumn>() {
                  new ReportColumn  {
                   // All four columns are required. Locked is false only on Value, so under the
                   // protection above that is the only editable column. AddComment is set only on
                   // Path.
                   Order = 1,  Name = ReportsColumnNames.Code,  PersianName = ReportColumnFaNames.Code,  Required = true, Locked = true},
                  new ReportColumn { Order = 2,  Name = ReportsColumnNames.Name,  PersianName = ReportColumnFaNames.Title,  Required = true, Locked = true},
                  new ReportColumn { Order = 3,  Name = ReportsColumnNames.Value,  PersianName = ReportColumnFaNames.Value,  Required = true, Locked = false},
                  new ReportColumn { Order = 4,  Name = ReportsColumnNames.Path,  PersianName = ReportColumnFaNames.Path,  Required = true, Locked = true, AddComment = true }
    };
        }
    }
}
