/*
 * Adds to the adjustment service the report and lookup helpers: grouping adjustments into folder
 * pages, checking title and code uniqueness within a period, and turning adjustment data into PDF
 * and Excel output. A report request flows from GetReportColumns, optionally
 * CompleteDataPropertiesOfReportColumns, to GetReportRows, and the resulting preview goes to
 * GetReportExcel or GetReportPdf. GetReportPdf renders HTML pages in groups and hands them to
 * CreatePdfFromPages, which builds large outputs in chunks in a temporary folder.
 * FindExcludedBalanceAdjustmentItems looks up which balance adjustment formulas already have an
 * item in the period.
 */
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.FileIO.Excel;
using Domino.FileIO.Html;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using AutoMapper;
using Domino.DataLayer;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.FileIO.Utility;
using Domino.FileIO.Pdf;
using Domino.Utility.Extensions;
using System.IO;
using System.Web.Hosting;

namespace Domino.ServiceLayer
{
    public partial class AdjustmentService : BaseSqlStoredService, IAdjustmentService
    {
        #region CustomFunctions

        /// <summary>
        /// Builds one page of grouped adjustments. Only folder grouping fills the groups; any other
        /// group property returns an empty GroupList with Total 0.
        /// </summary>
        private AdjustmentPageModel BuildPage(AdjustmentFilterModel model, List<AdjustmentViewModel> folderAdjustments, List<Folder> folders)
        {
            #region Variables
            var list = new List<Group<AdjustmentViewModel>>();

            #endregion

            // "Type" grouping is stored back on the caller's model as "Parent", so the caller sees
            // the rewritten value.
            model.GroupProperty = model.GroupProperty == "Type" ? "Parent" : model.GroupProperty;

            var total = 0;

            if (model.GroupProperty.ToLower() == "folder")
            {
                // Only positive folder ids are collected here. Adjustments with a null FolderId
                // still land in the folder-0 group later through the ?? 0 match, but only if id 0
                // is added below.
                var folderIds = folderAdjustments.Where(a => a.FolderId > 0).Select(a => a.FolderId.Value).Distinct().ToList();

                // Id 0 stands for adjustments outside any folder. It is added when no positive ids
                // exist or some adjustment has FolderId exactly 0. For example, ids {3, 0, 3} give
                // [3, 0].
                if (!folderIds.Any() || folderAdjustments.Any(a => a.FolderId == 0))
                {
                    folderIds.Add(0);
                }

                // OrganizeFolders returns the folders for the requested page in Item1 and the
                // overall count in Item2. That count becomes the page Total, not the number of
                // adjustments.
                var items = folderService.OrganizeFolders(folders, folderIds, model.GroupDirection, model.PageNumber, model.PageSize);
                total = items.Item2;

                items.Item1.ForEach(folder =>
                {
                    list.Add(new Group<AdjustmentViewModel>
                    {
                        Title = folder.Title,
                        List = folderAdjustments.Where(a => (a.FolderId ?? 0) == (folder.Id ?? 0)).ToList(),
                        Id = folder.Id
                    });
                });
            }

            var result = new AdjustmentPageModel()
            {
                Total = total,
                GroupList = list
            };

            return result;
        }

        public bool CheckAdjustmentUniqueness(PropertyUniquenessCheckModel model, int periodId)
        {
            // Property names match case-sensitively. Any name other than "title" or "code" reports
            // false.
            switch (model.PropertyName)
            {
                case "title":
                    return IsTitleTaken(periodId, model.GetIntId(), model.GetStringValue());
                case "code":
                    return IsCodeTaken(periodId, model.GetIntId(), model.GetIntValue());
            }

            return false;
        }

        /// <summary>
        /// Returns true when the title is free, meaning no adjustment in the period has it. When id
        /// is positive, the record being edited is skipped so it does not clash with itself.
        /// </summary>
        private bool IsTitleTaken(int periodId, int id, string title)
        {
            if (id > 0)
                return !adjustmentSet.Any(a => a.PeriodId == periodId && a.Title == title && a.Id != id);
            return !adjustmentSet.Any(a => a.PeriodId == periodId && a.Title == title);
        }

        /// <summary>
        /// Same rule as IsTitleTaken, applied to the numeric code: true means no other adjustment
        /// in the period uses it.
        /// </summary>
        private bool IsCodeTaken(int periodId, int id, int code)
        {
            if (id > 0)
                return !adjustmentSet.Any(a => a.PeriodId == periodId && a.Code == code && a.Id != id);
            return !adjustmentSet.Any(a => a.PeriodId == periodId && a.Code == code);
        }

        /// <summary>
        /// Returns null when the balance sheet is unused in the period. Otherwise it returns an
        /// error naming the first matching adjustment's title under the "Title" key.
        /// </summary>
        public ErrorMessage IsAdjustmentForBalancesheet(int periodId, int balancesheetId)
        {
            var adjustmentItem = adjustmentSet.FirstOrDefault(e => e.PeriodId == periodId && e.BalanceSheetId == balancesheetId);

            if (adjustmentItem == null) { return null; }

            return new ErrorMessage
            {
                Code = ErrorCodes.BalanceSheetIsUsedInAdjustment,
                KeyValues =
                {
                    new KeyValuePair
                    {
                        Key = "Title",
                        Value = adjustmentItem.Title
                    }
                }
            };
        }

        #endregion

        #region PDF

        /// <summary>
        /// Builds the printable adjustment, renders it as HTML and converts it to a PDF. It returns
        /// the processed path string, or an error when there is nothing to print or PDF creation
        /// throws.
        /// </summary>
        public ReturnModel<string> GetAdjustmentPdf(int id, string periodTitle, string companyName)
        {
            var result = new ReturnModel<string>();
            var model = GetAdjustmentPrint(id, periodTitle, companyName);

            if (model == null)
            {
                result.Errors.Add(new ErrorMessage { Code = ErrorCodes.LoadPdfEmptyFileError });
                return result;
            }

            // The file name prefers the description and falls back to the title, ending as an
            // empty string when both are missing.
            var fileName = string.IsNullOrEmpty(model.Description)
                ? model.Title ?? string.Empty
                : model.Description ?? string.Empty;

            var html = Html.CreateHtmlAdjustmentReport(model);

            // Only the PDF step is guarded. A failure while building the HTML is not caught here
            // and reaches the caller.
            try
            {
                var pdfResult = Pdf.Create(html, PdfMode.NewProcess, string.Empty, fileName, false);
                result.Model = pdfResult.RemoveTilde();
            }
            catch (Exception)
            {
                result.Errors.Add(new ErrorMessage { Code = ErrorCodes.PostSaveMagazinePdfError });
            }

            return result;
        }

        public List<ReportColumn> GetReportColumns(CompanyType companyType)
        {
            var profile = new AdjustmentItemExcelProfile(companyType);
            return profile.ReportColumns;
        }

        /// <summary>
        /// Copies DataProperties from the profile column with the same Order and case-insensitive
        /// Name. Columns with no match keep whatever DataProperties they already have.
        /// </summary>
        public void CompleteDataPropertiesOfReportColumns(List<ReportColumn> reportColumns, CompanyType companyType)
        {
            var profiles = new AdjustmentItemExcelProfile(companyType).ReportColumns;

            foreach (var reportColumn in reportColumns)
            {
                var profile = profiles.FirstOrDefault(p => p.Order == reportColumn.Order && p.Name.ToLower() == reportColumn.Name.ToLower());

                if (profile != null)
                {
                    reportColumn.DataProperties = profile.DataProperties;
                }
            }
        }

        public List<ReportRow> GetReportRows(List<ReportColumn> columns, AdjustmentItemFilterModel model, List<int> excludedRows = null)
        {
            // The filtered adjustment items are sorted by the model's sort property and direction
            // before any rows are removed, so the remaining rows keep that order.
            var adjustmentItemsResult =
                GetAdjustmentItemPage(model).List.OrderBy(model.SortProperty, (int)model.SortDirection).ToList();

            if (excludedRows != null && excludedRows.Any())
            {
                // Rows listed in excludedRows are removed by item Id. A null or empty list leaves
                // every row in.
                adjustmentItemsResult = adjustmentItemsResult.Where(a => !excludedRows.Contains(a.Id)).ToList();
            }

            return adjustmentItemsResult.CreateReportRows(columns);
        }

        /// <summary>
        /// The Excel sheet is named after the period, and the preview's rows and columns are passed
        /// through unchanged.
        /// </summary>
        public ReturnModel<string> GetReportExcel(ReportPreviewModel reportPreview, string periodName, string companyName, CompanyType companyType)
        {
            var excelRequest = new AdjustmentItemExcelRequest
            {
                CompanyName = companyName,
                ExcelType = ReportEntity.AdjustmentItem,
                PeriodName = periodName,
                ReportColumns = reportPreview.Columns,
                ReportRows = reportPreview.Rows,
                SheetName = periodName,
                CompanyType = companyType
            };
            return excelWriter.GenerateExcel(excelRequest);
        }

        public ReturnModel<string> GetReportPdf(ReportPreviewModel reportPreview, PageOrientation pageOrientation, string periodName, string companyName)
        {
            var result = new ReturnModel<string> { Model = string.Empty };

            // Only non-excluded columns are printed, ordered by their Order value. The same model
            // object is reused for every page.
            var reportModel = new AdjustmentOutputModel
            {
                Columns = reportPreview.Columns.Where(cc => !cc.Excluded).OrderBy(r => r.Order).ToList(),
                PeriodTitle = periodName,
                CompanyTitle = companyName,
                PrintDate = DateTime.Now.Date,
                PageOrientation = pageOrientation
            };

            // Wider rows leave fewer rows per page. For example, MaxRowLength 160 gives 4
            // sub-columns, and landscape then allows 14 − 4 = 10 rows. With 5 sub-columns, the odd
            // count removes one more row, giving 14 − 5 − 1 = 8.
            var numberOfSubColumns = (reportPreview.MaxRowLength - 120) / 10;
            var rowCountInPage = pageOrientation == PageOrientation.Landscape ? 14 : 22;
            rowCountInPage = numberOfSubColumns % 2 == 0 ? rowCountInPage - numberOfSubColumns : rowCountInPage - numberOfSubColumns - 1;

            var rowCount = reportPreview.Rows.Count;

            if (reportPreview.Columns.Any(r => !r.Excluded && r.IsHorizontal))
            {
                // When a horizontal column is shown, each row is counted twice. This only enlarges
                // the page-count bound; the actual page slices still come from the original row
                // list.
                rowCount *= 2;
            }

            // A comment column halves the rows per page. For example, 10 becomes 5.
            var takeCount = reportPreview.Columns.Any(r => !r.Excluded && r.AddComment) ? rowCountInPage / 2 : rowCountInPage;

            // This is ceiling division: 23 rows at 10 per page give 2 full pages plus 1, so 3
            // pages.
            var pageCount = rowCount / takeCount;

            if (rowCount % takeCount > 0)
            {
                pageCount++;
            }

            var pagesPart = new List<string>();

            for (var i = 0; i < pageCount; i++)
            {
                reportModel.Rows = reportPreview.Rows.Skip(i * takeCount).Take(takeCount).ToList();

                // When the doubled row count overshoots the real rows, the loop stops at the first
                // empty slice rather than emitting blank pages.
                if (!reportModel.Rows.Any())
                {
                    break;
                }

                reportModel.PageNumber = i + 1;

                var html = Html.CreateHtmlAdjustmentItemReport(reportModel);

                pagesPart.Add(html);
            }

            // The file name is the period name with spaces hyphenated and a date-time added, then
            // cleaned in CreatePdfFromPages.
            result.Model = CreatePdfFromPages(pagesPart,
                periodName
                    .SpacesToHyphen()
                    .AddDateTimeToFileName());

            return result;
        }

        private string CreatePdfFromPages(List<string> pagesPart, string fileName)
        {
            fileName = FileUtility.CleanFileName(fileName);
            var style = @"<style type='text/css'>.page{width: 870px; align-items: center; direction: rtl;} .print-table{border-collapse: collapse;width: 100%;border: 0 solid black;} .print-table th{text-align: right !important; height: 0px !important; padding-bottom: 0px !important; border: 0 solid black;} .print-table td{vertical-align: middle; text-align: right !important; height: 0px !important; padding-bottom: 10px !important; padding: 10px !important; border: 0 solid black;} .table-title-row{background-color: #bfbfbf; height: 20px !important; padding-bottom: 20px !important; padding-left: 0px !important; font-weight: bold;} .table-header-row{background-color: #dde1eb; height: 20px !important; padding-bottom: 20px !important; font-weight: bold;} .print-table .col01{width: 56px; text-align: center !important;} .print-table .col01{width: 56px; text-align: center !important;} .print-table .col03{width: 116px; text-align: center !important;} .print-table .col04{width: 10px; text-align: center !important;} .print-table .col05{width: 10px; text-align: center !important;} .print-table .col06{width: 40px; text-align: center !important;} .print-table .col07{width: 40px; text-align: center !important;} .no-table{width: 36px; font-size: 12px; margin: 0px; text-align: center;} .desc-table{font-size: 12px; margin: 0px; width: 86px;} .desc-title-table{font-size: 12px; margin: 0px;} .print-table th.right, .print-table td.right{text-align: right !important;}</style>";

            // The inline stylesheet is passed through HtmlParser before use, and every page or
            // chunk shares the result.
            style = HtmlParser.ReplaceAdjustmentStyleFile(style);

            // Up to 20 page fragments go into one HTML body and one PDF.
            if (pagesPart.Count <= 20)
            {
                var indexTable = HtmlParser.FillBodyTag(style, string.Join(string.Empty, pagesPart));
                return Pdf.Create(indexTable,
                    PdfMode.NewProcess,
                    string.Empty,
                    fileName, false);
            }

            // Larger jobs are split into 20-page chunks. For example, 45 pages give 2 full chunks
            // plus 1, so 3 chunks, each written as its own PDF into a temporary folder.
            var pageChunk = 20;

            var chunkCount = pagesPart.Count / pageChunk;

            if (pagesPart.Count % pageChunk > 0)
            {
                chunkCount++;
            }

            var chunkCounter = 1;

            // The temporary folder name is a random number from 1000 to 9998 under the general
            // temp path, and it is created through its mapped physical path.
            var voter = $@"{DownloadPaths.GeneralTempFilePath}\{new Random().Next(1000, 9999)}";

            Directory.CreateDirectory(HostingEnvironment.MapPath(voter));

            for (var i = 0; i < chunkCount; i++)
            {
                var pageContent = string.Join(string.Empty, pagesPart.Skip(i * pageChunk).Take(pageChunk));
                pageContent = HtmlParser.FillBodyTag(style, pageContent);
                Pdf.Create(pageContent,
                    PdfMode.NewProcess,
                    voter + @"\",
                    chunkCounter.ToChar().ToString(), false);
                chunkCounter++;
            }

            // Magazine mode is given the folder path rather than HTML, and its result is the final
            // PDF returned to the caller.
            var pdfFile = Pdf.Create(voter,
                PdfMode.Magazine,
                string.Empty,
                fileName, false);

            // The temporary folder and its chunk files are removed recursively once the combined
            // PDF has been created.
            Directory.Delete(HostingEnvironment.MapPath(voter), true);

            return pdfFile;
        }

        /// <summary>
        /// Returns the ItemId of each balance adjustment item formula whose target node and company
        /// already carry an item in the period. A formula listed twice is added twice.
        /// </summary>
        public List<int> FindExcludedBalanceAdjustmentItems(int periodId, CompanyType companyType, List<NodeFormulaModel> formulaModels)
        {
            #region Variables
            
            // Only formulas of type BalanceAdjustmentItem are checked; all other formula types are
            // ignored.
            var balanceSheetNodeFormulaModels = formulaModels.Where(fm => fm.FormulaType == FormulaType.BalanceAdjustmentItem).ToList();
            
            #endregion

            var adjustmentItems = GetItemsOfPeriodByType(periodId);

            var result = new List<int>();

            foreach (var bsNodeFormulaModel in balanceSheetNodeFormulaModels)
            {
                // a balance adjustment item of the destination period already stands on the formula's target node and company
                if (adjustmentItems.Any(a => a.NodeId == bsNodeFormulaModel.TargetNode
                                             && (a.CompanyId ?? 0) == bsNodeFormulaModel.TargetCompany))
                {
                    result.Add(bsNodeFormulaModel.ItemId);
                }
            }

            return result;
        }

        #endregion
    }
}
