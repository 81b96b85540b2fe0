/*
 * Declares the operations on financial statements, whose view models are named after magazines.
 * These cover filtering, create and update with separate validation, deletion, copying between
 * periods, title uniqueness, page content, checks on which report templates are used, preview
 * options, PDF and HTML output, and saving and listing generated files. The download group has
 * parallel members for ordinary statements, which take table and chart HTML models, and for
 * total-cost statements, which take table template data models instead.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using System;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    public interface IFinancialStatementService
    {
        #region FilterBy
        PageModel<MagazineViewModel> FilterBy(MagazineFilterModel model);
        #endregion

        #region Create
        List<ErrorMessage> ValidateBeforeCreate(MagazineAddModel model);
        ResponseModel<MagazineViewModel> Create(MagazineAddModel model);
        #endregion

        #region Update
        List<ErrorMessage> ValidateBeforeUpdate(MagazineViewModel model);
        ResponseModel<MagazineViewModel> Update(MagazineViewModel model);
        #endregion

        #region Delete
        void Delete(int id);
        #endregion

        #region Copy
        /// <summary>
        /// Takes the source and destination period ids, the user id, and template and folder
        /// mappings as int-keyed CopyRecordsConnection lists; checkForTitle defaults to false.
        /// </summary>
        void CopyPeriodStatements(int sourcePeriodId, int desytinationPeriodId, string userId,
            List<CopyRecordsConnection<int>> templateConnection, List<CopyRecordsConnection<int>> folders, bool checkForTitle = false);
        #endregion

        #region Uniqueness
        bool IsFinancialStatementTitleUnique(int periodId, int id, string value);
        #endregion

        #region Page
        void SavePages(StatementContent model);
        StatementContent GetPages(int id);
        #endregion

        #region Report Inspection
        List<int> GetUsedReportTemplatesInPeriod(int periodId);
        List<int> GetUsedReportTemplatesInStatement(int id);
        ErrorMessage IsReportTemplateUsedInStatements(int templateId, int periodId);
        #endregion

        #region Magazine Type
        MagazineType GetMagazineType(int id);
        #endregion

        #region Download Access
        SavedStatement GetStatementNameOfSavedFile(int periodId, string fileId);
        void FixSavedVersion(int periodId, string fileId, string code);
        #endregion

        #region Magazine Preview
        TableTemplatePreviewOptions GetReportPreviewOptionsForMagazine(FinancialStatementPdfRequest model);
        /// <summary>
        /// This overload takes the statement id, reference period, current company, user id and
        /// single-page flag directly, and templateId is optional, defaulting to null.
        /// </summary>
        TableTemplatePreviewOptions GetReportPreviewOptionsForMagazine(
            int id, int referencePeriod, MiniTokenCompanyInfo currentCompany, string userId, bool singlePage, int? templateId = null);
        #endregion

        #region Download Magazine
        ErrorMessage CheckPdfOptions(FinancialStatementPdfOptions options);
        StatementPdfRequirements GetPdfRequirements(int id, MiniTokenCompanyInfo currentCompany, int referencePeriod);
        StatementPdfRequirements GetPdfRequirements(FinancialStatementPdfOptions pdfOptions);
        ReturnModel<string> GetPagePdf(string htmlString, List<TableTemplateHtmlModel> templates, List<ChartHtmlModel> charts);
        ReturnModel<string> GetTotalCostPagePdf(string htmlString, List<TableTemplateDataViewModel> templates);
        /// <summary>
        /// Returns the HTML in a ReturnModel of string and also gives back a file name through the
        /// out parameter.
        /// </summary>
        ReturnModel<string> GetStatementHtml(StatementPdfRequirements requirements, List<TableTemplateHtmlModel> templates, out string filename);
        ReturnModel<string> GetTotalCostStatementHtml(StatementPdfRequirements requirements, List<TableTemplateDataViewModel> templates, out string filename);
        /// <summary>
        /// Returns void and takes a ProcessingUpdateModel, unlike GetPagePdf, which returns a
        /// ReturnModel of string.
        /// </summary>
        void GetFinancialStatementPdfProcess(StatementPdfRequirements requirements,
            List<TableTemplateHtmlModel> templates, List<ChartHtmlModel> charts,
            ProcessingUpdateModel processingUpdate);
        void GetTotalCostStatementPdfProcess(StatementPdfRequirements requirements,
            List<TableTemplateDataViewModel> templates,
            ProcessingUpdateModel processingUpdate);
        void SaveStatementFile(int id, string fileName, string fileCode, string title, string description, string pages);
        /// <summary>
        /// Returns a pair of a bool and an int for the given file id and period.
        /// </summary>
        Tuple<bool, int> DeleteStatementFile(string fileId, int periodId);
        #endregion

        #region Saved Versions
        PageModel<MagazineFileViewModel> GetStatementFiles(MagazineFilterModel model);
        List<MagazineFileViewModel> GetStatementSavedVersions(int periodId, string searchKey);
        List<TimedSelectItem<string>> GetStatementSavedVersionSelectList(int periodId);
        #endregion
    }
}
