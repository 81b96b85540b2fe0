/*
 * Declares the company operations of the service layer: uniqueness checks, paged filtering,
 * creating a company under a parent, updating, deleting, copying companies between periods, and
 * lookups of the root, of groups and of descendants. Most reads take a period id, some of them
 * optional, so a company is looked up as it stands in a given period. The create group and the
 * update group each pair a validation method that returns an ErrorMessage with the method that
 * writes.
 */
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    public interface ICompanyService
    {
        #region Uniqueness
        bool CheckCompanyUniqueness(PropertyUniquenessCheckModel model);
        #endregion

        #region Get Requests
        /// <summary>
        /// Generic over the shape of the result; the new() constraint lets an implementation create
        /// an instance of T, and periodId defaults to null when the caller omits it.
        /// </summary>
        T GetCompanyInfo<T>(int id, int? periodId = null) where T : new();
        PageModel<CompanyShowModel> FilterBy(CompanyFilterModel model);
        #endregion

        #region Create
        void CreateCompanyBasic(CompanyAddModel model, CompanyViewModel parent);
        ErrorMessage ValidateBeforeCreate(CompanyAddModel model);
        /// <summary>
        /// Takes the parent company as a view model next to the new company's data, and returns the
        /// created company wrapped in a ResponseModel.
        /// </summary>
        ResponseModel<CompanyShowModel> Create(CompanyAddModel model, CompanyViewModel parent);
        #endregion

        #region Update
        ErrorMessage ValidateBeforeUpdate(CompanyViewModel originalCompany, CompanyViewModel model, int currentCompanyId);
        ResponseModel<CompanyShowModel> Update(CompanyViewModel model);
        #endregion

        #region Delete
        void Delete(int id, int referencePeriod);
        bool CopyCompanies(int sourcePeriodId, int destinationPeriodId);
        void CopyRootCompany(int companyId, int periodId);
        #endregion

        #region General
        CompanyViewModel GetRoot(int? periodId);
        int GetRootId();
        T Get<T>(int id, int? periodId) where T : class;
        CompanyViewModel Get(int id, int? referencePeriodId);
        List<T> GetByIdList<T>(List<int> idList, int? periodId = null);
        List<T> GetGroupDescendants<T>(int groupId, int? referencePeriodId) ;
        List<SelectItem> GetSelectList(bool onlyGroup, int? periodId, int activeCompanyId = 0);
        List<CompanyWithIsRootSelectItem> GetGroupAndChildren(int groupId, bool justConsolidateds, int periodId, int referencePeriodId);        
        List<T> GetGroupChildren<T>(int groupId, int periodId);
        CompanyType GetCompanyType(int id);
        List<CompanyShowModel> GetCompaniesWithSimilarName(CompanyAutoCompleteModel model);
        List<int> GetPeriodsHavingCompany(int companyId);
        Dictionary<int, int> GetParentsInPeriods(int companyId, List<int> referencePeriods);
        ErrorMessage CanCompanyBeDeleted(int id, int currentCompanyId, int referencePeriod);
        /// <summary>
        /// Only referencePeriod is optional here and defaults to null; periodId must always be
        /// given.
        /// </summary>
        bool IsCompanyActive(int companyId, int periodId, int? referencePeriod = null);
        /// <summary>
        /// Validating and applying a state-type change are separate calls, and both take the active
        /// company id.
        /// </summary>
        ErrorMessage ValidateBeforeUpdateStateType(ChangeStateTypeInPeriodModel<int> model, int activeCompanyId);
        void UpdateStateType(ChangeStateTypeInPeriodModel<int> model, int activeCompanyId);
        List<int> EnableCompanyByIdList(List<int> idList);
        int GetCompanyRootId();
        #endregion
    }
}
