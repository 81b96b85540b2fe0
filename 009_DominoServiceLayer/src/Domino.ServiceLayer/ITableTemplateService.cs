/*
 * Declares report table template management: validating, creating, updating and deleting
 * templates, keeping an int priority order within each period, filtering, copying and importing,
 * export and lock handling. The Rearrange methods each take a period and priority values and
 * return the template view models they cover. Validation returns a list of errors before create or
 * update but a single ErrorMessage before delete.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public interface ITableTemplateService
    {
        int GetReportTemplatePriority(int periodId, int id);

        List<ErrorMessage> ValidateBeforeCreate(TableTemplateAddModel model);
        /// <summary>
        /// Takes the raw file bytes and a FileType and returns one ErrorMessage; emptyContent is
        /// passed in for the read to use.
        /// </summary>
        ErrorMessage ReadTableTemplateFromFile(byte[] fileBytes, FileType fileType,
            TableTemplateData emptyContent);
        TableTemplateViewModel Create(TableTemplateAddModel model);

        List<ErrorMessage> ValidateBeforeUpdate(TableTemplateViewModel model);
        TableTemplateViewModel Update(TableTemplateViewModel model);

        ErrorMessage ValidateBeforeDelete(int periodId, int id);
        void Delete(int id);

        /// <summary>
        /// Before create only the new priority is needed, before update both the old and the new,
        /// and after delete the freed target priority.
        /// </summary>
        List<TableTemplateViewModel> RearrangePrioritiesBeforeCreate(int periodId, int priority);
        List<TableTemplateViewModel> RearrangePrioritiesBeforeUpdate(int periodId, int oldPriority, int newPriority);

        ResponseWithPriorityModel<TableTemplateViewModel> IncreaseOrDecreasePriority(ChangePriorityModel model);

        bool IsLowerPriorityExist(int periodId, int targetPriority);

        List<TableTemplateViewModel> RearrangePrioritiesAfterDelete(int periodId, int targetPriority);

        /// <summary>
        /// folders is optional and defaults to null in both Fill methods.
        /// </summary>
        void FillResponseInfo(ResponseWithPriorityModel<TableTemplateViewModel> response, string userId,
            int periodId, List<DomainClasses.Folder> folders = null);

        void FillTemplatesInfo(List<TableTemplateViewModel> list, string userId,
            List<DomainClasses.Folder> folders = null);

        TableTemplatePageModel FilterBy(TableTemplateFilterModel model);

        TableTemplateViewModel CopyReportTemplate(int id, string userId);
        
        List<TableTemplateViewModel> ImportReportTemplates(List<ExportedReportTemplate> sourceReportTemplates, int periodId, int companyId, string userId);

        /// <summary>
        /// Returns a Tuple: Item1 holds int id connections and Item2 string connections, the types
        /// that SetPeriodCopySummary and ResetLinkTagsAfterCopy take; folder connections from an
        /// earlier copy are passed in.
        /// </summary>
        System.Tuple<List<CopyRecordsConnection<int>>, List<CopyRecordsConnection<string>>> CopyPeriodTemplates(int sourcePeriodId, int destinationPeriodId, string userId, List<CopyRecordsConnection<int>> folders);

        int GetLastPriority(int periodId);

        bool IsTableTemplateTitleUnique(int periodId, int id, string value);

        /// <summary>
        /// checkContent is optional and defaults to false.
        /// </summary>
        TableTemplateViewModel GetReportTemplateViewModel(int id, bool checkContent = false);
        /// <summary>
        /// The result is nullable.
        /// </summary>
        AccountType? GetTemplateAccountType(int id);
        TemplateTableType GetTemplateType(int id);
        TableTemplateInfoModel GetTemplateInfo(int id);
        List<string> GetTableTemplatesName(List<int> idList, int periodId);

        List<ExportedReportTemplate> GetTemplatesToExport(List<int> idList);
        PageModel<ReportTemplateSelectItem> GetTableTemplatesForMagazine(TableTemplateFilterModel model);

        List<ReportTemplateWithTypeSelectItem> GetTableTemplatesForLink(int periodId);

        PeriodSummaryModel FinancialTemplatesForPeriod(int periodId);

        TableTemplatePreviewOptions GetCompanyTableTemplateOptionsInGroup(int templateId, int periodId);

        /// <summary>
        /// isAdmin is optional and defaults to false.
        /// </summary>
        ReturnModel<LockStateModel> ChangeTableTemplateLock(LockCheckModel<int> model, bool isAdmin = false);

        List<LockStateModel> GetLockedTableTemplates(int periodId, string userId);
        ErrorMessage IsTableTemplateOpenToSave(int id, string userId);
    }
}
