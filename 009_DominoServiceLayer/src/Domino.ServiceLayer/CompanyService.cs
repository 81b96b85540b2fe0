using Domino.DataLayer.Constants;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DomainClasses;
using Domino.FileIO.Utility;
using Domino.Security.Handler;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Domino.ServiceLayer
{
  public partial class CompanyService : ICompanyService
  {
    private readonly IMapper mapper;
    private readonly IUnitOfWork uow;
    private readonly IDbSet<Company> db_Company;
    private readonly IDbSet<CompanyBasic> db_CompanyBasic;
    private readonly IDbSet<ConsolidatedPeriod> db_ConsolidatedPeriod;
    private readonly IDbSet<Period> db_Period;
    private readonly IDbSet<TreeSetting> db_TreeSetting;
    private readonly ITokenService _tokenHandler;

    public CompanyService(IMapper mapper, IUnitOfWork uow, ITokenService tokenHandler)
    {
      this.uow = uow;
      this._tokenHandler = tokenHandler;
      this.mapper = mapper;
      #region [ DB Tables ]

      // The sets come from the unit of work, so every query and each Commit share its context.
      this.db_Company = this.uow.Set<Company>();
      this.db_CompanyBasic = this.uow.Set<CompanyBasic>();
      this.db_ConsolidatedPeriod = this.uow.Set<ConsolidatedPeriod>();
      this.db_Period = this.uow.Set<Period>();
      this.db_TreeSetting = this.uow.Set<TreeSetting>();

      #endregion
    }

    #region [ - Checks - ]

    public bool CheckCompanyUniqueness(PropertyUniquenessCheckModel model)
    {
      switch (model.PropertyName)
      {
        case "AliasName":
          return CheckCompanyAliasNameUniqueness(model.GetIntId(), model.GetStringValue());
        case "NationalIdentity":
          return CheckCompanyNationalIdentityUniqueness(model.GetIntId(), model.GetStringValue());
      }

      // An unknown property name is reported as not unique.
      return false;
    }

    private bool CheckCompanyAliasNameUniqueness(int id, string value)
    {
      // A positive id is an edit, so the company's own row is excluded. An alias must not match
      // any other company's alias in any period, nor any company's basic name.
      if (id > 0)
      {
        if (db_Company.AsQueryable().Any(item => item.AliasName == value && item.Id != id))
          return false;

        return !db_CompanyBasic.AsQueryable().Any(item => item.Name == value && item.Id != id);
      }

      if (db_Company.AsQueryable().Any(item => item.AliasName == value))
        return false;

      return !db_CompanyBasic.AsQueryable().Any(item => item.Name == value);
    }

    private bool CheckCompanyNationalIdentityUniqueness(int id, string value)
    {
      if (id > 0)
      {
        // National identity is checked only in CompanyBasic, which holds one row per company
        // across all periods.
        return !db_CompanyBasic.AsQueryable()
            .Any(item => item.NationalIdentity == value && item.Id != id);
      }
      else
        return !db_CompanyBasic.AsQueryable()
            .Any(item => item.NationalIdentity == value);
    }

    #endregion

    #region [ - Copy - ]

    public void CopyRootCompany(int companyId, int periodId)
    {
      #region [ - Find Last Period - ]

      // The company's latest other period by creation time is the copy source. With no earlier
      // period, nothing is copied.
      Period lastPeriod = db_Period.AsQueryable()
        .Where(item => item.CreatedByCategoryId == companyId && item.Id != periodId)
        .OrderByDescending(item => item.TimeCreated).FirstOrDefault();

      if (lastPeriod == null)
        return;

      #endregion

      #region [ - Company - ]

      var model = Get(companyId, lastPeriod.Id);
      Company company = mapper.Map<Company>(model);
      company.PeriodId = periodId;

      db_Company.Add(company);
      uow.Commit();

      #endregion
    }


    /// <summary>
    /// Copies the companies of the source period that the destination period lacks
    /// </summary>
    /// <returns>true if any company was copied</returns>
    public bool CopyCompanies(int sourcePeriodId, int destinationPeriodId)
    {
      List<int> existingIds = db_Company.AsQueryable().Where(item => item.PeriodId == destinationPeriodId).Select(item => item.Id).ToList();
      // The rows are read without tracking, so Add treats each one as a new row that keeps its Id
      // and is re-keyed only by PeriodId. Ids already in the destination are skipped, so running
      // this twice adds nothing the second time.
      List<Company> companies = db_Company.AsNoTracking()
        .Where(item => item.PeriodId == sourcePeriodId && !existingIds.Contains(item.Id)).ToList();

      foreach (Company company in companies)
      {
        company.PeriodId = destinationPeriodId;
        db_Company.Add(company);
      }

      uow.Commit();
      return companies.Any();
    }
    #endregion

    #region [ - Get - ]

    public T GetCompanyInfo<T>(int id, int? periodId = null) where T : new()
    {
      CompanyViewModel model = Get(id, periodId);
      try
      {
        return mapper.Map<T>(model);
      }
      catch (Exception e)
      {
        // A mapping failure yields a default instance instead of an exception. Get<T> below
        // returns null in the same case.
        return new T();
      }
    }
    public PageModel<CompanyShowModel> FilterBy(CompanyFilterModel model)
    {
      // Get may return null for the active company when it has no row in the period, so nulls are
      // dropped before filtering.
      List<CompanyViewModel> companies = FilterCompanies(GetGroupDescendants(model.ActiveCompanyId, model.ReferencePeriod).Where(item => item != null).ToList(), model);

      return new PageModel<CompanyShowModel>
      {
        Total = companies.Count,
        List = mapper.Map<List<CompanyShowModel>>(companies.OrderBy(model.SortProperty, (int)model.SortDirection)
          .Paging(model.PageNumber, model.PageSize).ToList())
      };
    }

    private List<CompanyViewModel> FilterCompanies(List<CompanyViewModel> result, CompanyFilterModel filterModel)
    {
      List<CompanyViewModel> ret = new List<CompanyViewModel>();
      ret.AddRange(result);

      if (!string.IsNullOrEmpty(filterModel.SimpleSearchKey))
        ret = ret.Where(item => (!string.IsNullOrEmpty(item.Name) && item.Name.Contains(filterModel.SimpleSearchKey, StringComparison.OrdinalIgnoreCase)) ||
                          (!string.IsNullOrEmpty(item.Description) && item.Description.Contains(filterModel.SimpleSearchKey, StringComparison.OrdinalIgnoreCase)))
                  .ToList();

      if (filterModel.CompanyType != null)
        ret = ret.Where(item => item.CompanyType == filterModel.CompanyType).ToList();
      if (filterModel.StateType != null)
        ret = ret.Where(item => item.StateType == filterModel.StateType).ToList().ToList();
      if (filterModel.CurrencyName != null)
        ret = ret.Where(item => item.CurrencyName == filterModel.CurrencyName).ToList();

      if (filterModel.TimeCreated != null)
        ret = ret.Where(item => item.TimeCreated.Date == filterModel.TimeCreated.Value.Date).ToList();
      if (filterModel.DateOfAcquisition != null)
        ret = ret.Where(item => item.DateOfAcquisition.Date == filterModel.DateOfAcquisition.Value.Date).ToList();

      return ret;
    }

    public T Get<T>(int id, int? periodId) where T : class
    {
      CompanyViewModel model = Get(id, periodId);
      try
      {
        return mapper.Map<T>(model);
      }
      catch (Exception e)
      {
        return null;
      }
    }

    public CompanyViewModel Get(int id, int? referencePeriodId)
    {
      CompanyBasic company = db_CompanyBasic.AsQueryable().FirstOrDefault(item => item.Id == id);
      // When no period is given, the period that created the company is used.
      referencePeriodId = referencePeriodId ?? company.CreatedByPeriodId;

      Company existing = db_Company.AsQueryable()
        .FirstOrDefault(item => item.Id == id && item.PeriodId == referencePeriodId);

      // The company has no row in that period, so callers must expect null.
      if (existing == null)
        return null;

      CompanyViewModel result = mapper.Map<Company, CompanyViewModel>(existing);
      // Hierarchy root, national identity, type and creation data live once per company in
      // CompanyBasic. They are laid over the per-period row.
      result.RootId = company.RootId;
      result.IsRoot = company.IsRoot;
      result.NationalIdentity = company.NationalIdentity;
      result.CompanyType = company.CompanyType;

      // The period-specific name from Company wins. The name in CompanyBasic is only the fallback.
      result.Name = result.Name ?? company.Name;
      result.TimeCreated = company.TimeCreated;
      result.CreatedByCategoryId = company.CreatedByCategoryId;
      result.CreatedByUserId = company.CreatedByUserId;
      return result;
    }

    public CompanyViewModel GetRoot(int? periodId)
    {
      // A missing root gives id 0.
      var rootId = db_CompanyBasic.AsQueryable().FirstOrDefault(item => item.IsRoot)?.Id ?? 0;
      return Get(rootId, periodId);
    }

    public int GetRootId()
    {
      return db_CompanyBasic.AsQueryable().FirstOrDefault(item => item.IsRoot)?.Id ?? 0;
    }

    #endregion

    #region [ - Create - ]

    public void CreateCompanyBasic(CompanyAddModel model, CompanyViewModel parent)
    {
      // A model with an id already has its CompanyBasic row. Only a new company gets one here.
      if (model.Id > 0)
        return;

      CompanyBasic company = mapper.Map<CompanyBasic>(model);
      // Every company points at the root: a child of the root gets the root's id, and deeper
      // companies inherit the parent's RootId.
      company.RootId = (parent.IsRoot ? (int?)parent.Id : parent.RootId);
      company.IsRoot = false;
      company.CreatedByPeriodId = model.PeriodId;

      db_CompanyBasic.Add(company);
      uow.Commit();
      // The generated id is written back to the model so later steps use the same company id.
      model.Id = company.Id;
    }

    public ErrorMessage ValidateBeforeCreate(CompanyAddModel model)
    {
      if (model.ParentId == null)
        return new ErrorMessage() { Code = ErrorCodes.RequiredCompanyParent, PropertyName = "ParentId" };

      if (Get(model.ParentId.Value, model.PeriodId) == null)
        return new ErrorMessage() { Code = ErrorCodes.RequiredCompanyParent, PropertyName = "ParentId" };

      if (model.CompanyType == CompanyType.Entity)
        return model.MainCompany ? DoesParentHaveConsolidation(model.ParentId.Value, model.PeriodId,
          ErrorCodes.MainCompanyCantChangeDueToConsolidation) : null;

      return null;
    }

    public ResponseModel<CompanyShowModel> Create(CompanyAddModel model, CompanyViewModel parent)
    {
      ResponseModel<CompanyShowModel> result = new ResponseModel<CompanyShowModel>();

      Company company = mapper.Map<Company>(model);
      company.PeriodId = model.PeriodId;
      company.Depth = parent.Depth + 1;
      company.StateType = StateType.Active;

      if (model.CompanyType == CompanyType.Group)
        company.MainCompany = false;
      else if (company.MainCompany)
      {
        // The parent's current main company is demoted before the new one is added. Passing 0 as
        // companyId excludes no existing row. The demoted company is returned first so the caller
        // can refresh it too.
        Company updatedCompany = ReMapMainCompany(company.ParentId.Value, 0, model.PeriodId);
        if (updatedCompany != null)
          result.Models.Add(mapper.Map<CompanyShowModel>(updatedCompany));
      }

      db_Company.Add(company);
      uow.Commit();

      var model1 = Get(company.Id, model.PeriodId);
      var showModel = mapper.Map<CompanyShowModel>(model1);
      showModel.Added = true;

      result.Models.Add(showModel);
      return result;
    }

    #endregion

    #region [ - Update - ]

    public ErrorMessage ValidateBeforeUpdate(CompanyViewModel originalCompany, CompanyViewModel model, int currentCompanyId)
    {
      if (originalCompany == null)
        return new ErrorMessage() { Code = ErrorCodes.RecordNotFound };

      if (model.StateType == StateType.InActive && model.Id == currentCompanyId)
        return new ErrorMessage() { Code = ErrorCodes.CompanyCantDisableItself };

      // The checks below run only when the parent changes. Their order decides which error is
      // reported first.
      if (originalCompany.ParentId != model.ParentId)
      {
        if (originalCompany.IsRoot && model.ParentId != null)
          return new ErrorMessage() { Code = ErrorCodes.RootCompanyCantHaveParent, PropertyName = "ParentId" };
        if (!originalCompany.IsRoot && model.ParentId == null)
          return new ErrorMessage() { Code = ErrorCodes.RequiredCompanyParent, PropertyName = "ParentId" };

        if (model.ParentId == originalCompany.Id)
          return new ErrorMessage() { Code = ErrorCodes.CompanyCantBeParentOfItself, PropertyName = "ParentId" };

        if (originalCompany.CompanyType == CompanyType.Group)
        {
          var descendants = GetHierarchy(originalCompany.Id, model.PeriodId)
            .Select(item => item.Id).ToList();
          // GetHierarchy returns the group and all its descendants, so moving a group under any
          // node of its own subtree is refused. The self case was already caught above. When this
          // line is reached, model.ParentId is not null: the checks above return for a root given
          // a parent and for a non-root left without one.
          if (descendants.Contains(model.ParentId.Value))
            return new ErrorMessage() { Code = ErrorCodes.DescendentCompanyCantBeParentOfItsParent, PropertyName = "ParentId" };
        }

        // A period created by this company that references this period freezes its parent.
        if (IsActivePeriodExists(model.Id, model.PeriodId))
          return new ErrorMessage() { Code = ErrorCodes.CompanyParentCantBeChangedDueToPeriod };

        var parentCreatorPeriod = CheckParentConsolidaion(model.Id, model.PeriodId);
        if (parentCreatorPeriod != null)
          return new ErrorMessage()
          {
            Code = ErrorCodes.CompanyParentCantBeChangedDueToBeingConsolidated,
            KeyValues =
            {
              new KeyValuePair() { Key = "Title", Value = parentCreatorPeriod.Key },
              new KeyValuePair() { Key = "CompanyName", Value = parentCreatorPeriod.Value }
            }
          };

        // A main company must give up the flag before it can move.
        if (originalCompany.MainCompany)
          return new ErrorMessage() { Code = ErrorCodes.CompanyParentCantChangeDutToBeingMain };

        if (model.MainCompany)
          return DoesParentHaveConsolidation(model.ParentId.Value, model.PeriodId, ErrorCodes.MainCompanyCantChangeDueToConsolidation);
      }

      // This runs even when the parent is unchanged. Any change to the main flag of an entity is
      // refused while the parent has a consolidated period.
      if (originalCompany.CompanyType == CompanyType.Entity
        && originalCompany.MainCompany != model.MainCompany)
        return DoesParentHaveConsolidation(model.ParentId.Value, model.PeriodId,
          ErrorCodes.MainCompanyCantChangeDueToConsolidation);

      return null;
    }

    public ResponseModel<CompanyShowModel> Update(CompanyViewModel model)
    {
      ResponseModel<CompanyShowModel> result = new ResponseModel<CompanyShowModel>();

      Company company = db_Company.AsQueryable().FirstOrDefault(item => item.Id == model.Id && item.PeriodId == model.PeriodId);

      db_Company.Attach(company);
      // A missing parent keeps the current one.
      if (!model.ParentId.HasValue)
        model.ParentId = company.ParentId;
      var parent = db_Company.AsQueryable().FirstOrDefault(item => item.Id == model.ParentId);

      company.ParentId = model.ParentId;
      // Depth follows the new parent. When no parent row is found, as for the root, the old depth
      // stays.
      company.Depth = parent != null ? (parent.Depth + 1) : company.Depth;
      company.AliasName = model.Name;
      company.CurrencyType = model.CurrencyName;
      company.DateOfAcquisition = model.DateOfAcquisition;
      company.Description = model.Description;

      int updatedCompanyId = 0;
      if (model.CompanyType == CompanyType.Entity && company.MainCompany != model.MainCompany
        && model.MainCompany) // ==> newMain
      {
        // The current main sibling under the same parent loses the flag. This company's own id is
        // excluded so it is not demoted, and both changes are saved by the one Commit below.
        Company updatedCompany = ReMapMainCompany(company.ParentId.Value, company.Id, model.PeriodId);
        if (updatedCompany != null)
          updatedCompanyId = updatedCompany.Id;

        // The flag is written only on the way to becoming main. The branch is skipped when it
        // already matches or is being turned off.
        company.MainCompany = model.MainCompany;
      }

      // Clearing the logo deletes the stored file and stores an empty string. Otherwise the
      // model's value is copied as given.
      if (string.IsNullOrEmpty(model.LogoUrl) && !string.IsNullOrEmpty(company.LogoUrl))
      {
        FileUtility.Delete(company.LogoUrl);
        company.LogoUrl = string.Empty;
      }
      else
        company.LogoUrl = model.LogoUrl;

      uow.Commit();

      // The response carries the updated company, followed by the demoted former main company when
      // there was one.
      var updatedModel = Get(company.Id, model.PeriodId);
      var showModel = mapper.Map<CompanyShowModel>(updatedModel);
      result.Models.Add(showModel);

      if (updatedCompanyId != 0)
      {
        var updatedModel1 = Get(updatedCompanyId, model.PeriodId);
        var showModel1 = mapper.Map<CompanyShowModel>(updatedModel1);
        result.Models.Add(showModel1);
      }

      return result;
    }

    #endregion

    #region [ - Delete - ]

    public void Delete(int id, int referencePeriod)
    {
      Company existing = db_Company.AsQueryable()
        .FirstOrDefault(item => item.Id == id && item.PeriodId == referencePeriod);

      if (existing == null)
        return;

      // The logo file is deleted only when no other period still holds the company. Rows copied
      // into other periods keep the same LogoUrl, so deleting it earlier would break those copies.
      if (!db_Company.AsQueryable().Any(item => item.Id == id && item.PeriodId != referencePeriod))
      {
        if (!string.IsNullOrEmpty(existing.LogoUrl))
          FileUtility.Delete(existing.LogoUrl);

        DeleteCompanyAllPeriods(id);
        return;
      }

      // The company exists in other periods, so only this period's row goes and the shared data
      // and logo stay.
      db_Company.Remove(existing);
      uow.Commit();
    }

    /// <summary>
    /// Deletes the company from all periods when it exists in no other period
    /// </summary>
    /// <param name="id"></param>
    private void DeleteCompanyAllPeriods(int id)
    {
      var parameter = new SpCompanyIdInput()
      {
        CompanyId = id
      };
      uow.CallProcedure(SqlStoreProcedures.SpDeleteCompanyInformation, parameter);
    }

    #endregion

    #region [ - Get List Methods - ]

    /// <summary>
    /// Gets a list of companies recieving a list of their ids
    /// </summary>
    /// <param name="idList"></param>
    /// <param name="periodId"></param>
    /// <returns></returns>
    private List<CompanyViewModel> GetByIdList(List<int> idList, int? periodId)
    {
      var parameter = new SpGetListOfEntitiesInput()
      {
        PeriodId = periodId ?? 0,
        EntityType = EntityType.Company,
        IdList = idList.Select(item => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel() { Id = item }).ToList()
      };

      return uow.CallProcedure<CompanyViewModel>(SqlStoreProcedures.SpGetListOfEntities, parameter).ToList();
    }

    public List<T> GetByIdList<T>(List<int> idList, int? periodId = null)
    {
      return mapper.Map<List<T>>(GetByIdList(idList, periodId));
    }

    /// <summary>
    /// Gets the ids of the given companies that are active
    /// </summary>
    /// <param name="idList"></param>
    /// <returns></returns>
    public List<int> EnableCompanyByIdList(List<int> idList)
    {
      return db_Company.AsQueryable()
              .Where(item => idList.Contains(item.Id) && (int)item.StateType == (int)StateType.Active)
              .Select(item => item.Id).ToList();
    }

    private List<CompanyViewModel> GetHierarchy(int id, int? periodId)
    {
      var parameter = new SpGetHierarchyInput()
      {
        Entity = HierarchyEntity.Company,
        Type = HierarchyType.SelfAndDescendants,
        Id = id,
        PeriodId = periodId ?? 0
      };

      // The result includes the company itself, so callers filter by Id or ParentId as they need.
      return uow.CallProcedure<CompanyViewModel>(SqlStoreProcedures.SpGetHierarchy, parameter).ToList();
    }

    /// <summary>
    /// Gets the select list of a company and its descendants
    /// </summary>
    /// <param name="onlyGroup"></param>
    /// <param name="periodId"></param>
    /// <param name="activeCompanyId">Company whose hierarchy is listed; the root company is used when it is zero</param>
    /// <returns></returns>
    public List<SelectItem> GetSelectList(bool onlyGroup, int? periodId, int activeCompanyId = 0)
    {
      // Zero means the root company. When there is no root, it stays 0.
      if (activeCompanyId == 0)
        activeCompanyId = db_CompanyBasic.AsQueryable().FirstOrDefault(item => item.IsRoot)?.Id ?? 0;

      return (onlyGroup
        ? GetGroupDescendants(activeCompanyId, periodId).Where(item => item.CompanyType == CompanyType.Group).ToList()
        : GetGroupDescendants(activeCompanyId, periodId)
      ).Select(item => new SelectItem()
      {
        Text = item.Name,
        Value = item.Id
      }).ToList();
    }

    public List<CompanyWithIsRootSelectItem> GetGroupAndChildren(int groupId, bool justConsolidateds, int periodId, int referencePeriodId)
    {
      List<CompanyWithIsRootSelectItem> result = new List<CompanyWithIsRootSelectItem>();

      // Only the group and its direct children are kept.
      List<CompanyViewModel> hierarchy = GetGroupDescendants(groupId, referencePeriodId).Where(item => item.Id == groupId || item.ParentId == groupId).ToList();
      if (hierarchy.Count() == 0)
        return result;

      CompanyViewModel groupModel = hierarchy.FirstOrDefault(item => item.Id == groupId);
      if (groupModel == null)
        return result;

      // The group always comes first and is the only item flagged IsRoot. The consolidation filter
      // below does not remove it.
      result.Add(new CompanyWithIsRootSelectItem()
      {
        Text = groupModel.Name,
        Value = groupModel.Id,
        IsRoot = true
      });

      if (justConsolidateds)
      {
        // Only children consolidated into the group period periodId are kept.
        List<int> groupPeriodIds = db_ConsolidatedPeriod.AsQueryable()
          .Where(item => item.GroupPeriodId == periodId)
          .Select(item => item.CompanyId).ToList();

        hierarchy = hierarchy.Where(item => groupPeriodIds.Contains(item.Id)).ToList();
      }

      // The main company follows the group with a label. The remaining children come after it,
      // sorted by name.
      CompanyViewModel mainCompany = hierarchy.FirstOrDefault(item => item.ParentId == groupId && item.MainCompany);
      if (mainCompany != null)
      {
        result.Add(new CompanyWithIsRootSelectItem()
        {
          Text = mainCompany.Name + " - " + Titles.MainCompany,
          Value = mainCompany.Id
        });
      }

      var entityCompanies = hierarchy.Where(item => item.Id != groupId && !item.MainCompany).OrderBy(item => item.Name).ToList();
      result.AddRange(entityCompanies.Select(item => new CompanyWithIsRootSelectItem()
      {
        Text = item.Name,
        Value = item.Id
      }));
      return result;
    }


    public CompanyType GetCompanyType(int id)
    {
      // First throws when no company has this id.
      return (db_CompanyBasic.AsQueryable().Where(item => item.Id == id)
                        .Select(item => item.CompanyType)).First();
    }

    /// <summary>
    /// Gets the companies of the other periods of the reference period's category whose names contain the search key
    /// and that are not in the reference period, each taken from its latest period
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public List<CompanyShowModel> GetCompaniesWithSimilarName(CompanyAutoCompleteModel model)
    {
      List<CompanyShowModel> result = new List<CompanyShowModel>();

      Period period = db_Period.AsQueryable().FirstOrDefault(item => item.Id == model.ReferencePeriod);
      List<int> companyIds = db_Company.AsQueryable().Where(item => item.PeriodId == model.ReferencePeriod).Select(item => item.Id).ToList();
      // These are the other periods created by the same category as the reference period. Their
      // ids fill createdByCategoryIds.
      List<Period> periods = db_Period.AsQueryable()
        .Where(item => item.CreatedByCategoryId == period.CreatedByCategoryId && item.Id != model.ReferencePeriod)
        .OrderBy(item => item.Id).ThenBy(item => item.TimeEnd).ToList();
      List<int> createdByCategoryIds = periods.Select(item => item.Id).ToList();

      List<Company> orderedCompanies = db_Company.AsQueryable()
        .Where(item => item.AliasName.Contains(model.SearchKey) && createdByCategoryIds.Contains(item.PeriodId)
        && !companyIds.Contains(item.Id)).ToList();
      if (!orderedCompanies.Any())
        return result;

      List<int> ids = orderedCompanies.Select(item => item.Id).Distinct().ToList();

      List<CompanyBasic> countableCompanies = db_CompanyBasic.AsQueryable().Where(item => ids.Contains(item.Id)).ToList();
      foreach (Company createdCompany in orderedCompanies)
      {
        // A company found in several periods is handled at its first occurrence, and later rows
        // are skipped.
        if (result.Any(item => item.Id == createdCompany.Id))
          continue;

        if (orderedCompanies.Count(item => item.Id == createdCompany.Id) == 1)
        {
          // only one time created in period
          var createdSingleModel = mapper.Map<CompanyShowModel>(createdCompany);
          var countable = countableCompanies.FirstOrDefault(item => item.Id == createdCompany.Id);
          createdSingleModel.RootId = countable.RootId;
          createdSingleModel.IsRoot = countable.IsRoot;
          createdSingleModel.NationalIdentity = countable.NationalIdentity;
          createdSingleModel.CompanyType = countable.CompanyType;
          createdSingleModel.Name = createdSingleModel.Name ?? countable.Name;
          createdSingleModel.TimeCreated = countable.TimeCreated;
          createdSingleModel.CreatedByCategoryId = countable.CreatedByCategoryId;
          createdSingleModel.CreatedByUserId = countable.CreatedByUserId;
          result.Add(createdSingleModel);
        }
        else
        {
          // more than one time created in period, must get the latest period

          var addeds = orderedCompanies.Where(item => item.Id == createdCompany.Id).ToList();
          var addedIds = addeds.Select(item => item.PeriodId).ToList();
          // A company present in several periods is taken from the period with the latest TimeEnd.
          var createdCompanyPeriod = periods.Where(item => addedIds.Contains(item.Id)).OrderBy(item => item.TimeEnd).LastOrDefault();
          var lastCreatedCompany = addeds.FirstOrDefault(item => item.PeriodId == createdCompanyPeriod.Id);

          var createdModel = mapper.Map<CompanyShowModel>(lastCreatedCompany);
          var countable = countableCompanies.FirstOrDefault(item => item.Id == createdCompany.Id);
          createdModel.RootId = countable.RootId;
          createdModel.IsRoot = countable.IsRoot;
          createdModel.NationalIdentity = countable.NationalIdentity;
          createdModel.CompanyType = countable.CompanyType;
          createdModel.Name = createdModel.Name ?? countable.Name;
          createdModel.TimeCreated = countable.TimeCreated;
          createdModel.CreatedByCategoryId = countable.CreatedByCategoryId;
          createdModel.CreatedByUserId = countable.CreatedByUserId;
          result.Add(createdModel);
        }
      }

      return result;
    }

    public List<int> GetPeriodsHavingCompany(int companyId)
    {
      return db_Company.AsQueryable()
        .Where(item => item.Id == companyId)
        .Select(item => item.PeriodId).ToList();
    }

    public Dictionary<int, int> GetParentsInPeriods(int companyId, List<int> referencePeriods)
    {
      return db_Company.AsQueryable()
            .Where(item => item.Id == companyId && referencePeriods.Contains(item.PeriodId))
            .ToList()
            .ToDictionary(item => item.PeriodId, item => item.ParentId.GetValueOrDefault());
    }

    #endregion

    #region [ - Helpers - ]

    #region [ SubmitPeriodExists]

    private bool DoesChildrenExist(int id, int periodId)
    {
      return db_Company.AsQueryable()
        .Any(item => item.ParentId == id && item.PeriodId == periodId);
    }

    private int ChildrenCount(int parentId, int periodId)
    {
      return db_Company.AsQueryable()
        .Count(item => item.ParentId == parentId && item.PeriodId == periodId);
    }

    private bool IsActivePeriodExists(int companyId, int periodId)
    {
      return db_Period.AsQueryable()
        .Any(item => item.CreatedByCategoryId == companyId && item.ReferencePeriod == periodId);
    }

    private KeyValuePair CheckParentConsolidaion(int id, int periodId)
    {
      // These are the periods that reference periodId. A consolidated tree setting of any of them
      // that lists this company blocks the change. The result holds that period's title and the
      // alias of the company that created it. Either can be null.
      var sidIdList = db_Period.AsQueryable()
        .Where(item => item.ReferencePeriod == periodId)
        .Select(item => new { item.Id, item.CreatedByCategoryId, item.Title }).ToList();
      List<int> periodIds = sidIdList.Select(item => item.Id).ToList();

      List<TreeSetting> treeSettings = db_TreeSetting.AsQueryable()
        .Where(item => (int)item.TreeSettingType == (int)TreeSettingType.Consolidated
        && periodIds.Contains(item.PeriodId)).ToList();

      TreeSetting treeSetting = treeSettings.FirstOrDefault(
          item => item.ConsolidatedSetting.Contains(id));
      if (treeSetting == null)
        return null;

      var sideId = sidIdList.FirstOrDefault(item => item.Id == treeSetting.PeriodId);
      var company = db_Company.AsQueryable().FirstOrDefault(item => item.Id == sideId.CreatedByCategoryId && item.PeriodId == periodId);

      return new KeyValuePair()
      {
        Key = sideId?.Title,
        Value = company?.AliasName
      };
    }

    /// <summary>
    /// This checks whether this company is consolidated in one of the parent's periods that
    /// reference periodId.
    /// </summary>
    private ErrorMessage IsParentInConsolidationTree(int parentId, int companyId, int periodId, string errorCode)
    {
      List<Period> periods = db_Period.AsQueryable()
        .Where(item => item.CreatedByCategoryId == parentId && item.ReferencePeriod == periodId).ToList();
      var periodIds = periods.Select(item => item.Id).ToList();

      var consolidated = db_ConsolidatedPeriod.AsQueryable()
        .FirstOrDefault(item => periodIds.Contains(item.GroupPeriodId) && item.CompanyId == companyId);
      if (consolidated == null)
        return null;

      return new ErrorMessage()
      {
        Code = errorCode,
        KeyValues =
        {
          new KeyValuePair() { Key = "CompanyName", Value = Get(parentId, periodId).Name },
          new KeyValuePair() { Key = "Title", Value = periods.FirstOrDefault(item => item.Id == consolidated.GroupPeriodId)?.Title }
        }
      };
    }

    /// <summary>
    /// Unlike IsParentInConsolidationTree, any consolidation in the parent's periods is enough,
    /// whatever company it holds.
    /// </summary>
    public ErrorMessage DoesParentHaveConsolidation(int parentId, int referencePeriod, string errorCode)
    {
      List<Period> periods = db_Period.AsQueryable()
        .Where(item => item.CreatedByCategoryId == parentId && item.ReferencePeriod == referencePeriod).ToList();
      var periodIds = periods.Select(item => item.Id).ToList();

      var consolidated = db_ConsolidatedPeriod.AsQueryable().FirstOrDefault(item => periodIds.Contains(item.GroupPeriodId));
      if (consolidated == null)
        return null;

      return new ErrorMessage()
      {
        Code = errorCode,
        KeyValues =
        {
          new KeyValuePair() { Key = "CompanyName", Value = Get(parentId, referencePeriod).Name },
          new KeyValuePair() { Key = "Title", Value = periods.FirstOrDefault(item => item.Id == consolidated.GroupPeriodId)?.Title }
        }
      };
    }

    private ErrorMessage UsedInActivePeriodForSubmited(int companyId, int referencePeriod)
    {
      // A period created by the company, referencing this one, in submit state 1 or 2 blocks the
      // change.
      if (db_Period.AsQueryable().FirstOrDefault(item =>
          item.CreatedByCategoryId == companyId && item.ReferencePeriod == referencePeriod
          && ((int)item.SubmitState == 1 || (int)item.SubmitState == 2)) != null)
      {
        return new ErrorMessage()
        {
          Code = ErrorCodes.CompanyCantBeDisabledDueToSubmittedPeriod
        };
      }

      return null;
    }

    #endregion

    #region [ GetCompanyInfo ]
    public ErrorMessage CanCompanyBeDeleted(int id, int currentCompanyId, int referencePeriod)
    {
      Company existing = db_Company.AsQueryable()
        .FirstOrDefault(item => item.Id == id && item.PeriodId == referencePeriod);

      if (existing == null)
        return new ErrorMessage() { Code = ErrorCodes.RecordNotFound };

      CompanyBasic company = db_CompanyBasic.AsQueryable().FirstOrDefault(item => item.Id == id);

      if (id == currentCompanyId)
        return new ErrorMessage() { Code = ErrorCodes.CompanyCantDeleteItself };
      if (company.CompanyType == CompanyType.Group && DoesChildrenExist(id, referencePeriod))
        return new ErrorMessage() { Code = ErrorCodes.CompanyCantBeDeletedDueToChildren };
      if (IsActivePeriodExists(id, referencePeriod))
        return new ErrorMessage() { Code = ErrorCodes.CompanyCantBeDeletedDueToPeriod };

      if (existing.ParentId != null && existing.MainCompany)
      {
        // The count includes the main company itself. A parent with three children, one of them
        // main, gives 3 and blocks the delete. A main company that is the only child gives 1 and
        // may be deleted.
        if (ChildrenCount(existing.ParentId.Value, referencePeriod) > 1)
          return new ErrorMessage() { Code = ErrorCodes.CompanyCantBeDeletedDueToBeingMain };
      }

      ErrorMessage createdByPeriodCheck = CheckDeletingByCreatedByPeriod(id, referencePeriod);
      if (createdByPeriodCheck != null)
        return createdByPeriodCheck;

      KeyValuePair parentConsolidation = CheckParentConsolidaion(id, referencePeriod);
      if (parentConsolidation != null)
        return new ErrorMessage()
        {
          Code = ErrorCodes.CompanyCantBeDeletedDueToBeingConsolidated,
          KeyValues =
          {
            new KeyValuePair() { Key = "Title", Value = parentConsolidation.Key },
            new KeyValuePair() { Key = "CompanyName", Value = parentConsolidation.Value }
          }
        };

      return null;
    }

    private ErrorMessage CheckDeletingByCreatedByPeriod(int id, int periodId)
    {
      // The procedure's first row names a period that depends on the company. Value holds the
      // period id and Text its name. No row means no dependency.
      SelectItem createdByPeriod = GetCreatedByPeriod(id, periodId);
      if (createdByPeriod == null)
        return null;

      var period = db_Period.AsQueryable().FirstOrDefault(item => item.Id == createdByPeriod.Value);

      var company = Get(period.CreatedByCategoryId, periodId);

      return new ErrorMessage()
      {
        Code = ErrorCodes.CompanyCantBeDeletedDueToBeingUsed,
        KeyValues =
        {
          new KeyValuePair() { Key = "Title", Value = period.Title },
          new KeyValuePair() { Key = "CompanyName", Value = company.Name },
          new KeyValuePair() { Key = "PeriodName", Value = createdByPeriod.Text }
        }
      };
    }

    private SelectItem GetCreatedByPeriod(int companyId, int periodId)
    {
      var parameter = new SpPeriodIdCompanyIdInput()
      {
        PeriodId = periodId,
        CompanyId = companyId,
      };

      return uow.CallProcedure<SelectItem>(SqlStoreProcedures.SpCheckCompanyDependencies, parameter).FirstOrDefault();
    }

    #endregion

    #region [ ChangeStateType ]

    public bool IsCompanyActive(int companyId, int periodId, int? referencePeriod = null)
    {
      // Without a reference period, the given period's ReferencePeriod is used. A periodId of 0 or
      // less makes Get fall back to the company's creating period.
      referencePeriod = referencePeriod ??
        (periodId > 0 ? db_Period.AsQueryable().FirstOrDefault(item => item.Id == periodId)?.ReferencePeriod : null);

      return Get(companyId, referencePeriod).StateType == StateType.Active;
    }

    #endregion

    #region [ IsParentConsolidation ]

    public ErrorMessage ValidateBeforeUpdateStateType(ChangeStateTypeInPeriodModel<int> model, int activeCompanyId)
    {
      // Only the first id is validated. An empty list gives 0.
      int id = model.IdList.FirstOrDefault();

      if (id == activeCompanyId)
        return new ErrorMessage() { Code = ErrorCodes.CompanyCantDisableItself };

      Company existing = db_Company.AsQueryable().FirstOrDefault(item => item.Id == id && item.PeriodId == model.PeriodId);

      if (existing == null)
        return new ErrorMessage() { Code = ErrorCodes.RecordNotFound };

      // A company without a parent can be activated but never deactivated.
      if (existing.ParentId == null && model.StateType == StateType.InActive)
        return new ErrorMessage() { Code = ErrorCodes.RootCompanyStateTypeCantChange };

      ErrorMessage activeConsolidationError = UsedInActivePeriodForSubmited(id, model.PeriodId);
      if (activeConsolidationError != null)
        return activeConsolidationError;

      if (existing.ParentId != null)
      {
        ErrorMessage consolidationError = IsParentInConsolidationTree(existing.ParentId.Value, id, model.PeriodId,
          ErrorCodes.CompanyStateTypeCantChangeDueToConsolidation);
        if (consolidationError != null)
          return consolidationError;
      }

      // A main company can be deactivated only when it is its parent's only child in the period.
      // The same rule applies to deletion.
      if (model.StateType == StateType.InActive && existing.ParentId != null
          && existing.MainCompany && ChildrenCount(existing.ParentId.Value, model.PeriodId) > 1)
      {
        return new ErrorMessage()
        {
          Code = ErrorCodes.CompanyCantBeDisabledDueToBeingMain
        };
      }

      return null;
    }

    public void UpdateStateType(ChangeStateTypeInPeriodModel<int> model, int activeCompanyId)
    {
      int id = model.IdList.FirstOrDefault();

      Company existing = db_Company.AsQueryable().FirstOrDefault(item => item.Id == id && item.PeriodId == model.PeriodId);
      existing.StateType = model.StateType;
      // The state is saved before the tokens are flagged. Only deactivation flags the company's
      // tokens.
      uow.Commit();

      if (existing.StateType == StateType.InActive)
      {
        this._tokenHandler.SetTokenStatusCodeForCompanies(new List<int>() { id }, CustomHttpStatusCodes.TokenCompanyDesativated);
      }
    }

    /// <summary>
    /// Removes IsMain in update
    /// </summary>
    /// <param name="parentId">Equal to new Parent</param>
    /// <param name="companyId">Company to update 0 for creating</param>
    /// <returns>Main Company if exist</returns>
    private Company ReMapMainCompany(int parentId, int companyId, int referencePeriod)
    {
      Company existing = db_Company.AsQueryable()
        .FirstOrDefault(item => item.PeriodId == referencePeriod && item.ParentId == parentId
              && item.MainCompany == true && item.Id != companyId);

      if (existing == null)
        return null;

      existing.MainCompany = false;
      // Nothing is saved here. The caller's Commit writes the demotion together with its own
      // change.
      uow.MarkAsChanged(existing);
      return existing;
    }

    #endregion

    private List<CompanyViewModel> GetGroupDescendants(int companyId, int? periodId)
    {
      List<CompanyViewModel> result = new List<CompanyViewModel>();
      // The company comes first when it has a row in the period, followed by its descendants.
      var parentModel = Get(companyId, periodId);

      if (parentModel != null)
        result.Add(parentModel);

      List<CompanyViewModel> models = GetGroupDescendants<CompanyViewModel>(companyId, periodId);
      result.AddRange(models);
      
      return result;
    }
    public List<T> GetGroupDescendants<T>(int groupId, int? referencePeriodId)
    {
      // The group itself is excluded. GetGroupChildren below keeps only direct children.
      return mapper.Map<List<T>>(GetHierarchy(groupId, referencePeriodId).Where(item => item.Id != groupId).ToList());
    }

    public List<T> GetGroupChildren<T>(int groupId, int periodId)
    {
      return mapper.Map<List<T>>(GetHierarchy(groupId, periodId).Where(item => item.ParentId == groupId).ToList());
    }

    public int GetCompanyRootId()
    {
      return db_CompanyBasic.AsQueryable().FirstOrDefault(item => item.IsRoot == true)?.Id ?? 0;
    }

    #endregion

  }
}
