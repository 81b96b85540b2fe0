/*
 * Declares report-template generation: initializing, validating and saving table data; calculating
 * previews and building Excel, PDF and HTML output; copying, importing and deleting template
 * content and link data; custom report info; and routines that rework stored templates. Many
 * methods take a TableTemplatePreviewOptions, and the Process variants also take a
 * ProcessingUpdateModel. Node usage is passed as a Dictionary from int keys to NodeViewModel
 * lists, the type FindNodesInReportContentToSave returns and SaveReportData and ValidateExcelData
 * accept. Link cells computed by CalculateLinkSourcesProcess have the dictionary type that
 * GetReportTemplateContentsProcess accepts as preCalculatedCells.
 */
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels.Report;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    public interface IReportGeneratorService
    {
        void InitializeFinancialReportData(ReportContent existedContent, TableTemplateData reportTable, int periodId, int companyId, CompanyType companyType);

        /// <summary>
        /// usedNodes has the same type that FindNodesInReportContentToSave returns.
        /// </summary>
        ReportSaveResponseModel SaveReportData(TableTemplateDataViewModel model, int periodId, int companyId, CompanyType companyType, Dictionary<int, List<NodeViewModel>> usedNodes);

        TableTemplateDataViewModel PrepareReportDataToDisplay(int tableTemplateId, string userId, int companyId,
            int referencePeriod, CompanyType companyType);

        /// <summary>
        /// Takes both a periodId and a referencePeriodId, plus the comparative periods, the same
        /// list type that FindNodesInReportContentToSave takes.
        /// </summary>
        CommonResponse ValidateExcelData(TableTemplateDataViewModel model, int periodId, int referencePeriodId, int companyId,
            Dictionary<int, List<NodeViewModel>> usedNodes, List<ComparativePeriod> comparativePeriods);

        Dictionary<int, List<NodeViewModel>> FindNodesInReportContentToSave(TableTemplateDataViewModel model,
            int periodId, List<ComparativePeriod> comparativePeriods);

        void CopyReportTemplateContent(TableTemplateViewModel copiedTemplate, int sourceTemplateId, CompanyType companyType);

        void ImportReportTemplateContent(List<ExportedReportTemplate> sourceReportTemplates,
            List<TableTemplateViewModel> copiedReportTemplates,
            int periodId, int companyId, CompanyType companyType);

        /// <summary>
        /// The result is wrapped in a ReturnModel rather than returned bare.
        /// </summary>
        ReturnModel<TableTemplateDataViewModel> CalculateReportTableData(TableTemplatePreviewOptions model);
        List<ReportTemplate> GetReportTemplates(List<int> idList, int periodId, bool withContent = false);
        ChartRenderViewModel GetChartInfo(int reportTemplateId, string chartId, bool withTitle = true);

        /// <summary>
        /// accountType is nullable; minusRedText and minusParenthese are optional and default to
        /// false.
        /// </summary>
        ReportContent CreateEmptyContent(int rows, int cols, string userId, int companyId, AccountType? accountType,
            bool minusRedText = false, bool minusParenthese = false);

        void ResetLinkTagsAfterCopy(List<CopyRecordsConnection<string>> tagConnections, int periodId);
        void DeleteReportContent(int reportTemplateId);

        void DeleteLinkSourcesOfTemplate(int periodId, int reportTemplateId);

        void DeleteLinkDestinationsOfTemplate(int periodId, int reportTemplateId);
        List<SelectItem> LinkedTemplatesReport(int id, int periodId);
        ErrorMessage IsReportTemplateUsedForLink(int id, int periodId);

        /// <summary>
        /// These routines take no arguments and return nothing, so their only effect is on stored
        /// state.
        /// </summary>
        void SetSummaryForAllTemplates();
        void MarkLinkedTemplates(int periodId);
        void CompleteSummaryForAllTemplates();
        void ReformatReportContentJsonNew();
        void ReformatValuesOfReportTemplateCells();
        void UpdateReportTemplatesForVersion306();
        void ResetFinancialPeriodForLinkSourcesForVersion306();
        void ReformatNodeSummariesOfReportTemplateCells();
        void RefreshCellsAccountType(int templateId, AccountType oldAccountType, AccountType newAccountType, CompanyType companyType);

        /// <summary>
        /// Returns only a bool for a formula string; GetNodeFormulaParts splits the same kind of
        /// string into NodeInCell items for a given comparative period and period id.
        /// </summary>
        bool IsNodeFormulaValid(string expression);
        List<NodeInCell> GetNodeFormulaParts(string expression, int comparativePeriod, int periodId);
        ReportPreviewResponseModel CalculateDynamicReportTableData(TableTemplatePreviewOptions model);
        ReportTableApiModel PreviewReportTemplateForApi(TableTemplateApiGetModel model);

        ReturnModel<string> GetTableTemplateExcel(TableTemplatePreviewOptions model);

        ReturnModel<string> GetTableTemplatePdf(TableTemplatePreviewOptions options,
            TableTemplateInfoModel template);

        List<TableTemplateHtmlModel> GetReportTemplateContentsHtml(List<TableTemplateDataReturnModel> templateContents);
        List<TableTemplateHtmlModel> GetReportTemplateContentsHtml(List<int> reportTemplates, TableTemplatePreviewOptions options);

        void GenerateCellBindExcelReport(List<CelLBindDescription> data,
            ViewModels.ViewModels.ProcessingUpdateModel processUpdateModel);
        /// <summary>
        /// Returns void while taking chartList, so its results reach the caller through that list
        /// or through stored state.
        /// </summary>
        void GetReportTemplateChartsHtml(List<TableTemplateDataViewModel> templateContents, List<ChartHtmlModel> chartList, string siteName, string requestScheme);

        List<TableTemplateDataReturnModel> GetReportTemplateContents(List<int> reportTemplates, TableTemplatePreviewOptions options);

        /// <summary>
        /// The int-keyed dictionary returned here has the type that
        /// GetReportTemplateContentsProcess accepts as preCalculatedCells, so those cells can be
        /// passed on.
        /// </summary>
        Dictionary<int, List<TableTemplateCellViewModel>> CalculateLinkSourcesProcess(List<ReportTemplate> reportTemplates, TableTemplatePreviewOptions options,
            ViewModels.ViewModels.ProcessingUpdateModel processingUpdate);

        /// <summary>
        /// preCalculatedCells is optional and defaults to null.
        /// </summary>
        List<TableTemplateDataReturnModel> GetReportTemplateContentsProcess(List<ReportTemplate> reportTemplates,
            TableTemplatePreviewOptions options, ViewModels.ViewModels.ProcessingUpdateModel processingUpdate, Dictionary<int, List<TableTemplateCellViewModel>> preCalculatedCells = null);

        List<TableTemplateDataViewModel> GetTotalCostReportTemplateContents(List<int> reportTemplates, TableTemplatePreviewOptions options);
        List<TableTemplateDataViewModel> GetTotalCostTemplateContentsProcess(List<int> reportTemplates, TableTemplatePreviewOptions options, ViewModels.ViewModels.ProcessingUpdateModel processingUpdate);

        void ReFormatCustomReportInfo(int periodId);
        List<CustomReportInfoViewModel> GetCustomReportInfos(int periodId, string companyName);
        ErrorMessage ValidateCustomReportInfo(List<CustomReportInfoViewModel> list);
        void SaveCustomReportInfo(SetCustomReportInfoModel model);
        /// <summary>
        /// Only the CellInfoType values in infoTypesToReset are named for the reset.
        /// </summary>
        void ResetCustomReportInfo(int periodId, List<CellInfoType> infoTypesToReset);
        void DeleteCustomReportInfoForPeriods(int periodId, List<int> comparatives);

        /// <summary>
        /// comparativePeriods is optional and defaults to null.
        /// </summary>
        DefaultTemplatePreviewModel GetDefaultTemplatePreviewOptions(int periodId, int companyId,
            List<ComparativePeriod> comparativePeriods = null);
    }
}
