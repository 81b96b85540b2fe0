/*
 * Declares the operations on custom forms and their data: listing and fetching forms, create and
 * update with separate validation, deletion, priority order, paging and archiving. It also
 * declares setting values, importing files, handling stored files, filtering data and generating
 * Excel.
 */
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels.DynamicForm;
using System.Collections.Generic;
using System.Web;

namespace Domino.ServiceLayer
{
    public interface IFormService
    {
        #region READ
        List<FormViewModel> GetList(int companyId);
        /// <summary>
        /// GetForm returns a FormViewModel, while FindForm returns the CustomForm domain object
        /// that the update and delete validation methods take.
        /// </summary>
        FormViewModel GetForm(int id);
        CustomForm FindForm(int id);
        #endregion

        #region Create
        List<ErrorMessage> ValidateBeforeCreate(FormViewModel model);
        FormViewModel Create(FormViewModel model);
        #endregion

        #region Update
        List<ErrorMessage> ValidateBeforeUpdate(FormViewModel model, CustomForm form);
        FormViewModel Update(FormViewModel model, CustomForm form);
        #endregion

        #region Delete
        /// <summary>
        /// form is optional and defaults to null, and the caller passes isRootCompany in.
        /// </summary>
        ErrorMessage ValidateBeforeDelete(int id, bool isRootCompany, CustomForm form = null);
        void Delete(int id);
        #endregion

        #region Priority
        /// <summary>
        /// The priority methods here take no company or period, unlike those in the other services.
        /// </summary>
        int GetLastPriority();
        List<FormViewModel> RearrangePrioritiesBeforeCreate(int priority);
        List<FormViewModel> RearrangePrioritiesBeforeUpdate(int oldPriority, int newPriority);
        bool IsLowerPriorityExist(int targetPriority);
        List<FormViewModel> RearrangePrioritiesAfterDelete(int targetPriority);
        #endregion

        #region Page
        PageWithPriorityModel<FormViewModel> FilterBy(FormFilterModel model);
        FormViewModel SetArchiveState(int id);
        #endregion

        #region Form Data
        ErrorMessage ValidateValues(FormValueSetModel model);
        /// <summary>
        /// Two overloads: one sets values from a FormValueSetModel and returns a ResponseModel, and
        /// the other takes a FormFileImportModel and returns nothing.
        /// </summary>
        ResponseModel<FormDataRowViewModel> SetFormValue(FormValueSetModel model);
        void SetFormValue(FormFileImportModel model);
        void DeleteCompanyData(FormDataDeleteModel model);
        void DeleteStoredFile(FormFileDeleteModel model);
        string DownloadStoredFile(FormFileDownloadModel model);
        FormDataPageModel FormDataFilterBy(FormDataFilterModel model);
        ReturnModel<string> GenerateFormDataExcel(List<FormFieldViewModel> fields, List<FormDataRowViewModel> rows);
        #endregion
    }
}
