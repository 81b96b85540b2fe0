/*
 * Turns report data into Excel workbooks with EPPlus, saves the bytes under one shared folder and
 * returns the saved path in a ReturnModel along with any error codes. Requests that implement
 * IExcelRequest enter through GenerateExcel, which rejects empty row sets, lets
 * GenerateExcelByType pick a builder from the request's ExcelType, and saves what that builder
 * returns. Each builder casts the request to its concrete type, creates a column profile, then
 * calls ExcelWriterHelper in a fixed order: create sheet, apply defaults, header row, data rows,
 * optional total row, auto-fit, workbook styles, serialize. The other public methods get finished
 * bytes from ExcelWriterHelper and hand them to the byte-array GenerateExcel for saving.
 */
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.FileIO.Utility;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.Contracts;
using OfficeOpenXml;
using System.Collections.Generic;
using System.Linq;

namespace Domino.FileIO.Excel
{
    /// <summary>
    /// The class has no fields besides the constant folder, so calls share nothing; each builder
    /// creates and disposes its own ExcelPackage.
    /// </summary>
    public class ExcelWriter : IExcelWriter
    {
        /// <summary>
        /// Folder passed to FileUtility.GenerateFile for every saved workbook, tilde included; only
        /// the byte-array GenerateExcel strips the tilde from the path it returns.
        /// </summary>
        const string savePath = "~/Files/Excel/";

        public ExcelWriter()
        {
            // EPPlus 4.5.3.3 (LGPL, the version served) has no licence context to set: ExcelPackage.LicenseContext = LicenseContext.NonCommercial;
        }

        /// <summary>
        /// Saves a workbook built from a report request and returns its path in Model. A null or
        /// empty ReportRows list returns at once with one error and without setting Model, so no
        /// workbook is built or written. Otherwise the path from GenerateFile is returned as given,
        /// tilde included.
        /// </summary>
        public ReturnModel<string> GenerateExcel(IExcelRequest model)
        {
            var returnModel = new ReturnModel<string>();
            // Null is tested first so that Any() is never called on a null list; the short-circuit
            // || depends on this order.
            if (model.ReportRows == null || !model.ReportRows.Any())
            {
                returnModel.Errors.Add(new ErrorMessage() { Code = ErrorCodes.LoadPdfEmptyFileError });
                return returnModel;
            }

            // The bytes come from the builder chosen by ExcelType, and the file name comes from
            // the request's own BuildFileName.
            var binaryData = GenerateExcelByType(model);
            returnModel.Model = FileUtility.GenerateFile(binaryData, savePath, model.BuildFileName());
            // A null or empty path from GenerateFile counts as a failed save; Model keeps that
            // value and SaveFileError is added beside it.
            if (string.IsNullOrEmpty(returnModel.Model))
            {
                returnModel.Errors.Add(new ErrorMessage() { Code = ErrorCodes.SaveFileError });
            }
            return returnModel;
        }

        /// <summary>
        /// Saves ready-made workbook bytes under savePath with the given name. Model starts as an
        /// empty string, which is what callers receive together with SaveFileError when the save
        /// fails; on success it holds the stripped path. The bytes are not checked here, so an
        /// empty array still reaches GenerateFile.
        /// </summary>
        public ReturnModel<string> GenerateExcel(byte[] binaryData, string fileName)
        {
            var returnModel = new ReturnModel<string>()
            {
                Model = "",
            };

            // RemoveTilde runs before the emptiness check, so the check and the returned Model
            // both see the stripped path.
            var filePath = FileUtility.GenerateFile(binaryData, savePath, fileName).RemoveTilde();
            if (string.IsNullOrEmpty(filePath))
            {
                returnModel.Errors.Add(new ErrorMessage() { Code = ErrorCodes.SaveFileError });
                return returnModel;
            }

            returnModel.Model = filePath;
            return returnModel;
        }

        /// <summary>
        /// Builds a table-template workbook from the view models and saves it as fileName. The
        /// three flags and amountType pass unchanged to ExcelWriterHelper.TableTemplate, and all
        /// error reporting comes from the byte-array GenerateExcel.
        /// </summary>
        public ReturnModel<string> GenerateTableTemplateExcel(List<TableTemplateDataViewModel> models,
                                                              string fileName,
                                                              bool beCalculated,
                                                              bool hyperLink,
                                                              bool applyHidden,
                                                              AmountType amountType)
        {
            var binaryData = ExcelWriterHelper.TableTemplate(models, beCalculated, hyperLink, applyHidden, amountType) ;

            return GenerateExcel(binaryData, fileName);
        }

        /// <summary>
        /// sheetName is used twice: as the worksheet name inside the workbook and as the file name
        /// handed to GenerateExcel.
        /// </summary>
        public ReturnModel<string> GenerateComplexWorksheetExcel(CategorizedWorksheetModel model, string sheetName)
        {
            var binaryData = ExcelWriterHelper.GenerateComplexWorksheetExcel(model, sheetName);
            return GenerateExcel(binaryData, sheetName);
        }

        /// <summary>
        /// Same path as the categorized version but for a WorksheetPageModel; sheetName again
        /// doubles as the saved file name.
        /// </summary>
        public ReturnModel<string> GenerateWorksheetExcel(WorksheetPageModel model, string sheetName)
        {
            var binaryData = ExcelWriterHelper.GenerateWorksheetExcel(model, sheetName);
            return GenerateExcel(binaryData, sheetName);
        }

        /// <summary>
        /// The three usage lists go to ExcelWriterHelper.ConsolidateNodesReport, which returns the
        /// finished bytes; only fileName is used for saving.
        /// </summary>
        public ReturnModel<string> ConsolidateNodesReport(List<ConsolidateNodeUsage> allUsages,
            List<ConsolidateCompanyUsageReport> groupedUsages, List<ConsolidateNodeUsage> settingUsages, string fileName)
        {
            var binaryData = ExcelWriterHelper.ConsolidateNodesReport(allUsages, groupedUsages, settingUsages);
            return GenerateExcel(binaryData, fileName);
        }

        /// <summary>
        /// Maps a request's ExcelType to the builder that knows its concrete request type and
        /// column profile; every listed case returns straight from its builder.
        /// </summary>
        private byte[] GenerateExcelByType(IExcelRequest model)
        {
            // Fallback result for an ExcelType with no case: a 1000-byte array of zeros rather
            // than a workbook. It is allocated on every call, even when a case returns.
            var bytes = new byte[1000];
            switch (model.ExcelType)
            {
                case ReportEntity.AdjustmentItem:
                    return AdjustmentExcel(model);
                case ReportEntity.WorksheetCompanyTrial:
                    return TrialBalanceForCompanyExcel(model);
                case ReportEntity.WorksheetGroupTrial:
                    return TrialBalanceForGroupExcel(model);
                case ReportEntity.WorksheetGroupTotal:
                    return TotalBalanceForGroupExcel(model);
                case ReportEntity.BalanceSheetSimple:
                    return BalanceSheetSimpleExcel(model);
                case ReportEntity.BalanceSheetComplete:
                    return BalanceSheetCompleteExcel(model);
                case ReportEntity.NodeValue:
                    return NodeValuesExcel(model);
                case ReportEntity.MappingRulePreview:
                    return MappingRulePreviewExcel(model);
                case ReportEntity.MappingRuleResult:
                    return MappingRuleResultExcel(model);
                case ReportEntity.NodeMapping:
                    return NodeReportExcel(model);
                case ReportEntity.CompanyInfoReport:
                    return CompanyInfoExcel(model);
                case ReportEntity.UserActivity:
                    return UserActivityExcel(model);
                case ReportEntity.CellBind:
                    return BindCellsExcel(model);
                // Unlisted values break out and return the zero-filled fallback, and GenerateExcel
                // still passes it to GenerateFile.
                default:
                    break;
            }
            return bytes;
        }

        /// <summary>
        /// Builds the adjustment-item sheet, the only builder with a title block above the header
        /// and a profile shaped by request data.
        /// </summary>
        private byte[] AdjustmentExcel(IExcelRequest model)
        {
            // The request must be an AdjustmentItemExcelRequest; with any other type as yields
            // null and the next line throws NullReferenceException.
            var adjustmentModel = model as AdjustmentItemExcelRequest;
            var excelProfile = new AdjustmentItemExcelProfile(adjustmentModel.CompanyType, adjustmentModel.ReportColumns);
            // columnsCount comes from the profile built from CompanyType and ReportColumns, so the
            // special header below works from the same column set as the header and data rows.
            int columnsCount = excelProfile.GetDisplayedColumns().Count;
            using (ExcelPackage excel = new ExcelPackage())
            {
                // An ExcelPackage made without a stream lives only in memory until GetAsByteArray
                // serializes it; the using block disposes it after the bytes are produced.
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, adjustmentModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddAdjustmentItemSpecialHeader(sheet, columnsCount, adjustmentModel.CompanyName, adjustmentModel.PeriodName);
                // Header goes on row 4 and data starts at row 5, leaving rows 1 to 3 to the
                // special header added just before.
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 4);
                sheet = ExcelWriterHelper.AddDataRows(sheet, adjustmentModel.ReportRows, excelProfile, 5);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                // Workbook styles are registered after every cell is written and before
                // serialization; anything done after GetAsByteArray would not reach the returned
                // bytes.
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Plain layout shared by most builders: header on row 1, data from row 2, no total row. A
        /// request that is not an ExcelRequestModel makes reportModel null and fails on its first
        /// member access.
        /// </summary>
        private byte[] NodeValuesExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new NodeValueExcelProfile();
            using (ExcelPackage excel = new ExcelPackage())
            {
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Same plain layout as NodeValuesExcel; only the profile differs, and it alone decides the
        /// columns and sheet defaults.
        /// </summary>
        private byte[] BalanceSheetSimpleExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new BalanceSheetSimpleExcelProfile();
            using (ExcelPackage excel = new ExcelPackage())
            {
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Plain layout driven by the cell-bind description profile; the rows are written as the
        /// request supplies them.
        /// </summary>
        private byte[] BindCellsExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new CellBindDescriptionExcelProfile();
            using (ExcelPackage excel = new ExcelPackage())
            {
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Plain layout with the complete balance-sheet profile in place of the simple one.
        /// </summary>
        private byte[] BalanceSheetCompleteExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new BalanceSheetCompleteExcelProfile();
            using (ExcelPackage excel = new ExcelPackage())
            {
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Plain layout for mapping-rule results; unlike the preview builder, it writes no total
        /// row.
        /// </summary>
        private byte[] MappingRuleResultExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new MappingRuleResultExcelProfile();
            using (ExcelPackage excel = new ExcelPackage())
            {
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Plain layout plus a total row placed after the data by arithmetic on the row count.
        /// </summary>
        private byte[] MappingRulePreviewExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new MappingRulePreviewExcelProfile();

            using (ExcelPackage excel = new ExcelPackage())
            {
                // start counts the header row: 1 when the profile shows it, 0 when it does not.
                int start = excelProfile.HeaderStyle.ShowRow ? 1 : 0;
                // Example: ShowRow true and 10 report rows give 1 + 10 + 1 = 12, the first row
                // after data rows 2 to 11. With ShowRow false the result is 11, while the header
                // and data calls below still use rows 1 and 2.
                int totalSumRow = start + reportModel.ReportRows.Count + 1;
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                // The request's TotalSumRow is written at the computed row before AutoFitColumns,
                // so auto-fit runs over a sheet that already contains it.
                sheet = ExcelWriterHelper.AddTotalSumRow(sheet, reportModel.TotalSumRow, excelProfile, totalSumRow);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Plain layout for the node-mapping profile, no total row.
        /// </summary>
        private byte[] NodeReportExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new NodeMappingExcelProfile();
            using (ExcelPackage excel = new ExcelPackage())
            {

                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Group trial-balance sheet with the same header, data and total-row layout as
        /// MappingRulePreviewExcel.
        /// </summary>
        private byte[] TrialBalanceForGroupExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new WorksheetGroupTrialExcelProfile();

            using (ExcelPackage excel = new ExcelPackage())
            {
                int start = excelProfile.HeaderStyle.ShowRow ? 1 : 0;
                // Same placement arithmetic: 5 report rows under a shown header put the totals on
                // row 7.
                int totalSumRow = start + reportModel.ReportRows.Count + 1;
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AddTotalSumRow(sheet, reportModel.TotalSumRow, excelProfile, totalSumRow);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Company trial-balance sheet, built exactly like the group version with its own profile.
        /// </summary>
        private byte[] TrialBalanceForCompanyExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new WorksheetCompanyTrialExcelProfile();

            using (ExcelPackage excel = new ExcelPackage())
            {
                int start = excelProfile.HeaderStyle.ShowRow ? 1 : 0;
                // As in the other total-row builders, this is the row just past the last data row
                // when the header is shown.
                int totalSumRow = start + reportModel.ReportRows.Count + 1;
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AddTotalSumRow(sheet, reportModel.TotalSumRow, excelProfile, totalSumRow);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Group total-balance sheet, again with a total row after the data.
        /// </summary>
        private byte[] TotalBalanceForGroupExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new WorksheetGroupTotalExcelProfile();

            using (ExcelPackage excel = new ExcelPackage())
            {
                int start = excelProfile.HeaderStyle.ShowRow ? 1 : 0;
                // An empty ReportRows cannot reach here through GenerateExcel, so with a shown
                // header the total row is at least row 3.
                int totalSumRow = start + reportModel.ReportRows.Count + 1;
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AddTotalSumRow(sheet, reportModel.TotalSumRow, excelProfile, totalSumRow);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// The profile takes the request's ReportColumns, so the columns shown depend on the
        /// caller. They are read through the interface, so they do not rely on the cast.
        /// </summary>
        private byte[] CompanyInfoExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new CompanyInfoExcelProfile(model.ReportColumns);
            using (ExcelPackage excel = new ExcelPackage())
            {
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// User-activity sheet built with the action-log profile in the plain layout.
        /// </summary>
        private byte[] UserActivityExcel(IExcelRequest model)
        {
            var reportModel = model as ExcelRequestModel;
            var excelProfile = new ActionLogExcelProfile();
            using (ExcelPackage excel = new ExcelPackage())
            {
                ExcelWorksheet sheet = ExcelWriterHelper.CreateSheet(excel, reportModel.SheetName);
                sheet = ExcelWriterHelper.SetSheetDefaults(sheet, excelProfile.DefaultProperties);
                sheet = ExcelWriterHelper.AddHeaderRow(sheet, excelProfile, 1);
                sheet = ExcelWriterHelper.AddDataRows(sheet, reportModel.ReportRows, excelProfile, 2);
                sheet = ExcelWriterHelper.AutoFitColumns(sheet, excelProfile.DefaultProperties.AutoFitColumns);
                ExcelWriterHelper.WorksheetStyleClasses(excel.Workbook);
                return excel.GetAsByteArray();
            }
        }


    }
}
