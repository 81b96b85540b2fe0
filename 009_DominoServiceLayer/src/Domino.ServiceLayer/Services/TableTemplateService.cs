/*
 * Manages report templates (table templates) that belong to a period, using entity sets from one
 * unit of work and AutoMapper to turn entities into view models. The ValidateBefore* methods only
 * return error lists and change nothing, so callers run them before Create, Update or Delete.
 * Ordering within a period lives in each template's Priority, and the Rearrange* and
 * IncreaseOrDecreasePriority methods pass a period-filtered query to base-class helpers. Copying
 * and importing give new rows titles and numeric codes that do not clash in the target period.
 * Lock methods record who holds a template, and saving or deleting is checked against that lock.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.FileIO.Excel;
using Domino.FileIO.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Uses the inherited _uow and _mapper for every query and mapping, so all entity changes made
    /// here are saved together by the next _uow.Commit call.
    /// </summary>
    public class TableTemplateService : BaseSqlStoredService, ITableTemplateService
    {
        #region Private Fields

        /// <summary>
        /// The entity sets are taken once from the unit of work in the constructor and shared by
        /// every method, so tracked entities found through them are the ones that Commit saves.
        /// </summary>
        private readonly IExcelReader _excelReader;
        private readonly IDbSet<Period> _periodsDbSet;
        private readonly IDbSet<ReportTemplate> _reportTemplatesDbSet;
        private readonly IDbSet<ReportContent> _reportContentDbSet;
        private readonly IDbSet<Company> _companyDbSet;
        private readonly IDbSet<CompanyBasic> _companyBasicDbSet;
        private readonly IDbSet<FolderAccess> _folderAccessDbSet;
        private readonly IFolderService _folderService;
        private readonly IUserService _userService;
        private readonly IFluentValidationService _fluentValidationService;
        private readonly ICommonService _commonService;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Only stores the collaborators and entity sets; no query runs until a method is called.
        /// </summary>
        public TableTemplateService(IMapper mapper, IUnitOfWork uow, IExcelReader excelReader, IFolderService folderService, IFluentValidationService validationService, IUserService userService, ICommonService commonService) : base(uow, mapper)
        {           
            this._excelReader = excelReader;
            this._periodsDbSet = this._uow.Set<Period>();
            this._reportTemplatesDbSet = this._uow.Set<ReportTemplate>();
            this._reportContentDbSet = this._uow.Set<ReportContent>();
            this._companyDbSet = this._uow.Set<Company>();
            this._companyBasicDbSet = this._uow.Set<CompanyBasic>();
            this._folderService = folderService;
            this._fluentValidationService = validationService;
            _userService = userService;
            _commonService = commonService;
            _folderAccessDbSet = _uow.Set<FolderAccess>();
        }

        #endregion Constructors

        #region Private Methods
        /// <summary>
        /// Base query reused by most period-scoped methods; it stays an IQueryable so callers can
        /// add filters that still run in the database.
        /// </summary>
        private IQueryable<ReportTemplate> GetAllTemplatesInPeriodQuery(int periodId)
            => _reportTemplatesDbSet.Where(r => r.PeriodId == periodId);
        /// <summary>
        /// Hands the period query to the inherited GetPriority, so the result is a priority among
        /// this period's templates only.
        /// </summary>
        public int GetReportTemplatePriority(int periodId, int id)
            => GetPriority(GetAllTemplatesInPeriodQuery(periodId), id);
        /// <summary>
        /// Matches both period and id, so an id from another period gives null rather than that
        /// template.
        /// </summary>
        private ReportTemplate FindReportTemplateByPeriodAndId(int periodId, int id)
                         => _reportTemplatesDbSet.FirstOrDefault(r => r.PeriodId == periodId && r.Id == id);
        #endregion Private Methods

        #region ITableTemplateService

        /// <summary>
        /// Returns null when no template has the id; otherwise the mapped info model.
        /// </summary>
        public TableTemplateInfoModel GetTemplateInfo(int id)
        {
            var template = _reportTemplatesDbSet.FirstOrDefault(r => r.Id == id);

            if (template != null)
            {
                var model = _mapper.Map<TableTemplateInfoModel>(template);
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the report template view model with mapping
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="checkContent">if set to <c>true</c> [check content].</param>
        /// <returns></returns>
        public TableTemplateViewModel GetReportTemplateViewModel(int id, bool checkContent = false)
        {
            // Find may return a tracked instance without a database round trip; the optional
            // HasContent check runs a separate query against the content set.
            var reportTemplate = this.GetReportTemplate(id);
            var model = _mapper.Map<TableTemplateViewModel>(reportTemplate);
            if (checkContent)
            {
                model.HasContent = this.HasContent(id);
            }
            return model;
        }

        private ReportTemplate GetReportTemplate(int id)
                                         => _reportTemplatesDbSet.Find(id);

        /// <summary>
        /// Ids in the list that are not in the given period are skipped, so the result can have
        /// fewer titles than ids, and its order follows the database, not idList.
        /// </summary>
        public List<string> GetTableTemplatesName(List<int> idList, int periodId)
        {
            return this._reportTemplatesDbSet
                .Where(t => t.PeriodId == periodId && idList.Contains(t.Id))
                .Select(t => t.Title).ToList();
        }

        /// <summary>
        /// Find returns null for an unknown id, so the property read here expects the id to exist.
        /// </summary>
        public AccountType? GetTemplateAccountType(int id)
        {
            return _reportTemplatesDbSet.Find(id).AccountType;
        }

        public TemplateTableType GetTemplateType(int id)
        {
            return _reportTemplatesDbSet.Find(id).TemplateTableType;
        }

        /// <summary>
        /// Reads without tracking and builds the select items in memory after ToList, so the
        /// projection is not translated to SQL.
        /// </summary>
        public List<ReportTemplateWithTypeSelectItem> GetTableTemplatesForLink(int periodId)
        {
            return this._reportTemplatesDbSet
                .AsNoTracking()
                .Where(r => r.PeriodId == periodId)
                .ToList()
                .Select(r => new ReportTemplateWithTypeSelectItem
                {
                    Text = r.Title,
                    Value = r.Id,
                    TableTemplateType = r.TemplateTableType
                })
                .ToList();
        }

        /// <summary>
        /// Filters by period and optional title substring in the database, then maps every match
        /// and fills content, folder and lock details before sorting and paging in memory, so Total
        /// is the count before paging.
        /// </summary>
        public TableTemplatePageModel FilterBy(TableTemplateFilterModel model)
        {
            var query = GetAllTemplatesInPeriodQuery(model.PeriodId);
            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
            {
                query = query.Where(r => r.Title.Contains(model.SimpleSearchKey));
            }

            var list = _mapper.Map<List<TableTemplateViewModel>>(query.ToList());
            // Runs before paging, so every match gets its HasContent, FolderName and lock data,
            // not only the page that is returned.
            FillTemplatesInfo(list, model.UserId);
            return new TableTemplatePageModel
            {
                Total = list.Count,
                List = list.OrderBy(model.SortProperty, (int)model.SortDirection).Paging(model.PageNumber, model.PageSize).ToList(),
                LastPriority = GetLastPriority(model.PeriodId)
            };
        }

        /// <summary>
        /// Loads each template with its ReportContent in one query and orders by Priority, so an
        /// export keeps the relative order; ids not found are skipped.
        /// </summary>
        public List<ExportedReportTemplate> GetTemplatesToExport(List<int> idList)
        {
            var templates = _reportTemplatesDbSet.Include(r => r.ReportContent)
                .Where(r => idList.Contains(r.Id))
                .OrderBy(r => r.Priority)
                .ToList();
            return _mapper.Map<List<ExportedReportTemplate>>(templates);
        }

        /// <summary>
        /// A TotalCost magazine lists only TotalCost templates, and any other magazine type lists
        /// every template except TotalCost.
        /// </summary>
        public PageModel<ReportTemplateSelectItem> GetTableTemplatesForMagazine(TableTemplateFilterModel model)
        {
            var query = GetAllTemplatesInPeriodQuery(model.PeriodId);
            query = model.MagazineType == MagazineType.TotalCost
                ? query.Where(r => r.TemplateTableType == TemplateTableType.TotalCost)
                : query.Where(r => r.TemplateTableType != TemplateTableType.TotalCost);
            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
            {
                query = query.Where(r => r.Title.Contains(model.SimpleSearchKey));
            }

            // Sorts by priority in the database, projects in memory, and then counts the whole
            // list before paging, so Total reflects all matches.
            var list = query.OrderBy(r => r.Priority).ToList()
                .Select(r => new ReportTemplateSelectItem
                {
                    Id = r.Id,
                    Title = r.Title,
                    TemplateTableType = r.TemplateTableType
                }).ToList();
            return new PageModel<ReportTemplateSelectItem>
            {
                Total = list.Count,
                List = list.Paging(model.PageNumber, model.PageSize).ToList()
            };
        }

        /// <summary>
        /// Returns null for an unknown period; otherwise only FinanceStatement templates, ordered
        /// by priority, together with the period's title and submitted magazine.
        /// </summary>
        public PeriodSummaryModel FinancialTemplatesForPeriod(int periodId)
        {
            var period = _periodsDbSet.FirstOrDefault(p => p.Id == periodId);
            if (period == null)
            {
                return null;
            }

            var templates = GetAllTemplatesInPeriodQuery(periodId)
                .Where(r => r.TemplateTableType == TemplateTableType.FinanceStatement)
                .OrderBy(r => r.Priority)
                .ToList();
            return new PeriodSummaryModel
            {
                Id = period.Id,
                Title = period.Title,
                SubmittedMagazine = period.SubmittedMagazine,
                TableTemplates = _mapper.Map<List<TableTemplateInfoModel>>(templates)
            };
        }

        /// <summary>
        /// Maps only locked templates in the period and then lets the user service fill in who
        /// locked each one.
        /// </summary>
        public List<LockStateModel> GetLockedTableTemplates(int periodId, string userId)
        {
            var lockedTemplates = _mapper.Map<List<LockStateModel>>(GetAllTemplatesInPeriodQuery(periodId).Where(r => r.Locked).ToList());
            _userService.FillUserLockBy(lockedTemplates);
            return lockedTemplates;
        }

        /// <summary>
        /// Builds default preview options for a template, using the company the period was created
        /// by, as it exists in the period's reference period.
        /// </summary>
        public TableTemplatePreviewOptions GetCompanyTableTemplateOptionsInGroup(int templateId, int periodId)
        {
            var period = _periodsDbSet.FirstOrDefault(p => p.Id == periodId);
            if (period == null)
            {
                return null;
            }
            TableTemplatePreviewOptions options;
            // Company rows are scoped by period, so the lookup pairs the creating category id with
            // the reference period; the basic company row is looked up by id alone to get its
            // type.
            var company = _companyDbSet.FirstOrDefault(c => c.Id == period.CreatedByCategoryId
                                                                && c.PeriodId == period.ReferencePeriod);
            var companyBasic = _companyBasicDbSet.FirstOrDefault(c => c.Id == period.CreatedByCategoryId);

            // Defaults are fixed here: original-currency amounts, simple display and no data;
            // comparative periods are copied as order and id pairs.
            options = new TableTemplatePreviewOptions
            {
                AmountType = AmountType.AmountInOriginalCurrency,
                CurrentCompanyPeriodId = periodId,
                DisplayType = DisplayType.Simple,
                ComparativePeriods = period.ComparativePeriods
                    .Select(p => new AutoSetComparativePeriod {Order = p.Order, Id = p.Id})
                    .ToList(),
                TableTemplateId = templateId,
                CurrentCompanyId = company.Id,
                CurrentCompanyType = companyBasic.CompanyType,
                CurrentCompanyName = company.AliasName,
                ReferencePeriod = period.ReferencePeriod,
                Data = null,
            };
            return options;
        }

        /// <summary>
        /// Returns the validator's errors when there are any; otherwise returns null when there is
        /// no file or the file passes the size check, and adds the size error only when it fails.
        /// </summary>
        public List<ErrorMessage> ValidateBeforeCreate(TableTemplateAddModel model)
        {
            var errors = _fluentValidationService.Validate(model);
            if (CollectionHelpers.HasItems(errors))
            {
                return errors;
            }

            if (model.FileBytes == null)
            {
                return null;
            }

            var fileSizeError = model.ValidateExcelFile(SystemConfigs.ValidTableTemplateFileSize);
            if (fileSizeError == null)
            {
                return null;
            }

            errors.Add(fileSizeError);
            return errors;
        }

        /// <summary>
        /// The code is chosen before the insert so it is unique within the period at that moment;
        /// Added is set on the returned model for the caller.
        /// </summary>
        public TableTemplateViewModel Create(TableTemplateAddModel model)
        {
            var mappedModel = _mapper.Map<TableTemplateAddModel, ReportTemplate>(model);
            mappedModel.Code = GetTableTemplateCode(model.TemplateTableType, model.PeriodId);
            _reportTemplatesDbSet.Add(mappedModel);

            // Commit happens before mapping, so the result reflects the saved entity.
            _uow.Commit();

            var result = _mapper.Map<TableTemplateViewModel>(mappedModel);
            result.Added = true;
            return result;
        }

        /// <summary>
        /// Parsing is delegated to the Excel reader, which fills the given empty content and
        /// returns an error message object.
        /// </summary>
        public ErrorMessage ReadTableTemplateFromFile(byte[] fileBytes, FileType fileType, TableTemplateData emptyContent)
                                            => _excelReader.ImportReportTemplate(fileBytes, fileType, emptyContent);

        /// <summary>
        /// Keeps drawing random codes for the type until none of the period's templates already
        /// uses one, with one database check per draw.
        /// </summary>
        private int GetTableTemplateCode(TemplateTableType type, int periodId)
        {
            var code = GetTableTemplateBaseCodeFromType(type);
            while (_reportTemplatesDbSet.Any(r => r.PeriodId == periodId && r.Code == code))
            {
                code = GetTableTemplateBaseCodeFromType(type);
            }
            return code;
        }
        /// <summary>
        /// A code is a type prefix plus a random number from 1000 to 9998, because Random.Next
        /// excludes its upper bound; for example Balance with a draw of 4321 gives 114321. A type
        /// not in the switch gets a prefix of 0.
        /// </summary>
        private int GetTableTemplateBaseCodeFromType(TemplateTableType type)
        {
            var firstTwoNumbers = 0;
            switch (type)
            {
                case TemplateTableType.Income:
                    firstTwoNumbers = 100000;
                    break;

                case TemplateTableType.Balance:
                    firstTwoNumbers = 110000;
                    break;

                case TemplateTableType.Flow:
                    firstTwoNumbers = 120000;
                    break;

                case TemplateTableType.Section:
                    firstTwoNumbers = 130000;
                    break;

                case TemplateTableType.Custome:
                    firstTwoNumbers = 140000;
                    break;
            }

            var lastNumbers = new Random().Next(1000, 9999);

            return firstTwoNumbers + lastNumbers;

        }
        /// <summary>
        /// Keeps the prefix of an existing code and redraws the rest; for example 114321 / 10000 =
        /// 11 by integer division, 11 * 10000 = 110000, and then 1000 to 9998 is added.
        /// </summary>
        private int GetTableTemplateBaseCodeFromOldCode(int code)
        {
            var firstTwoNumbers = (code/10000) * 10000;
           
            var lastNumbers = new Random().Next(1000, 9999);

            return firstTwoNumbers + lastNumbers;

        }

        /// <summary>
        /// Checks run in order and stop at the first failure: validator errors, then a missing
        /// template, then a change to the default row or column count while content exists, and
        /// then the file size.
        /// </summary>
        public List<ErrorMessage> ValidateBeforeUpdate(TableTemplateViewModel model)
        {
            var errors = _fluentValidationService.Validate(model);
            if (CollectionHelpers.HasItems(errors))
            {
                return errors;
            }

            var originalReportTemplate = _reportTemplatesDbSet.Find(model.Id);
            if (originalReportTemplate == null)
            {
                errors.Add(new ErrorMessage { Code = ErrorCodes.RecordNotFound });
                return errors;
            }

            // Once content exists for the template, its default row and column counts are fixed;
            // other fields may still change.
            if (HasContent(model.Id))
            {
                if (originalReportTemplate.DefaultRowNumber != model.DefaultRowNumber
                    || originalReportTemplate.DefaultColumnNumber != model.DefaultColumnNumber)
                {
                    errors.Add(new ErrorMessage { Code = ErrorCodes.CannotChangeDefaultRowColDueToContent });
                    return errors;
                }
            }

            // With no uploaded file, null is returned, meaning there are no errors.
            if (model.FileBytes == null)
            {
                return null;
            }

            var fileSizeError = model.ValidateExcelFile(SystemConfigs.ValidTableTemplateFileSize);
            if (fileSizeError == null)
            {
                return errors;
            }

            errors.Add(fileSizeError);
            return errors;
        }

        /// <summary>
        /// Copies the editable fields onto the tracked entity; a null FolderId is stored as 0.
        /// </summary>
        public TableTemplateViewModel Update(TableTemplateViewModel model)
        {
            var reportTemplate = _reportTemplatesDbSet.Find(model.Id);
            reportTemplate.Title = model.Title;
            reportTemplate.DefaultColumnNumber = model.DefaultColumnNumber;
            reportTemplate.DefaultRowNumber = model.DefaultRowNumber;
            reportTemplate.TemplateTableType = model.TemplateTableType;
            reportTemplate.PaperSize = model.PaperSize;
            reportTemplate.AccountType = model.AccountType;
            reportTemplate.FolderId = model.FolderId ?? 0;
            reportTemplate.Priority = model.Priority;
            _uow.MarkAsChanged(reportTemplate);

            _uow.Commit();

            return _mapper.Map<TableTemplateViewModel>(reportTemplate);
        }

        /// <summary>
        /// A template that is missing or outside the period gives RecordNotFound; otherwise the
        /// lock decides.
        /// </summary>
        public ErrorMessage ValidateBeforeDelete(int periodId, int id)
        {
            var reportTemplate = FindReportTemplateByPeriodAndId(periodId, id);
            if (reportTemplate == null)
            {
                return new ErrorMessage { Code = ErrorCodes.RecordNotFound };
            }
            return CheckLock(periodId, id, reportTemplate);
        }
        /// <summary>
        /// When no template is passed, it is looked up by period and id. A locked template gives an
        /// error that carries the full name of the user holding the lock.
        /// </summary>
        private ErrorMessage CheckLock(int periodId, int id, ReportTemplate template)
        {
            template = template ?? FindReportTemplateByPeriodAndId(periodId, id);
            if (!template.Locked)
            {
                return null;
            }
            var user = _userService.FindUserById<UserViewModel>(template.LockedByUserId);
            return new ErrorMessage(ErrorCodes.UnableToDeleteReportTemplateDueToLock, new KeyValuePair { Key = Constants.LockPropertyName, Value = user.FullName });
        }

        /// <summary>
        /// Content rows that reference the template are removed before the template itself, and
        /// both deletes go through DeleteFromQuery rather than through tracked entities.
        /// </summary>
        public void Delete(int id)
        {
            _uow.DeleteFromQuery<ReportContent>(t => t.ReportTemplateId == id);
            _uow.DeleteFromQuery<ReportTemplate>(t => t.Id == id);
        }

        /// <summary>
        /// Delegates to the base helper with this period's templates, so priorities are counted per
        /// period.
        /// </summary>
        public int GetLastPriority(int periodId)
                      => GetLastPriority(GetAllTemplatesInPeriodQuery(periodId));

        #region ChangePriority
        /// <summary>
        /// Before an insert at a given priority, the base helper shifts existing templates that
        /// would collide and logs this under the table-template priority action.
        /// </summary>
        public List<TableTemplateViewModel> RearrangePrioritiesBeforeCreate(int periodId, int priority)
        {
            
            var query = GetAllTemplatesInPeriodQuery(periodId);
            return DecreasePriorityIfFoundRepetitivePriority<ReportTemplate, TableTemplateViewModel>(query, priority, (int)ActionLogNameId.ChangeTableTemplatePriority).ToList();
        }

        /// <summary>
        /// Moves the templates between the old and new priority through the base ChangePriority so
        /// the period's ordering stays consistent, and returns the affected models.
        /// </summary>
        public List<TableTemplateViewModel> RearrangePrioritiesBeforeUpdate(int periodId, int oldPriority, int newPriority)
        {
           
            var query = GetAllTemplatesInPeriodQuery(periodId);
            return ChangePriority<ReportTemplate, TableTemplateViewModel>(query,oldPriority, newPriority, (int)ActionLogNameId.ChangeTableTemplatePriority).ToList();
        }
 
        /// <summary>
        /// The typed model is resolved and named first so that it can be stored back on
        /// model.InputData after the move; the changed models then get content, folder and lock
        /// details.
        /// </summary>
        public ResponseWithPriorityModel<TableTemplateViewModel> IncreaseOrDecreasePriority(ChangePriorityModel model)
        {
            var typedModel = model.GetChangePriorityInPeriodModel<int>();
            FillEntityName<ReportTemplate>(typedModel, typedModel.Id, model.ControllerName);

            var query = _reportTemplatesDbSet.Where(template => template.PeriodId == model.PeriodId);
            var result = IncreaseOrDecreasePriority<ReportTemplate, TableTemplateViewModel>(query, typedModel.Id, typedModel.Direction);

            FillTemplatesInfo(result.Models, model.UserId);
            model.InputData = typedModel;
            return result;
        }

        /// <summary>
        /// Delegates to the query extension with the period's templates.
        /// </summary>
        public bool IsLowerPriorityExist(int periodId, int targetPriority)
        {
            var query = GetAllTemplatesInPeriodQuery(periodId);
            return query.IsLowerPriorityExist(targetPriority);
        }

        /// <summary>
        /// Closes the gap left by a deleted template by shifting the templates after it, logged
        /// under a separate after-delete action.
        /// </summary>
        public List<TableTemplateViewModel> RearrangePrioritiesAfterDelete(int periodId, int targetPriority)
        {
            var query = GetAllTemplatesInPeriodQuery(periodId);
            return IncreasePriorityAfterDelete<ReportTemplate, TableTemplateViewModel>(query, targetPriority, (int)ActionLogNameId.ChangeTableTemplatePriorityAfterDelete).ToList();
        }

        /// <summary>
        /// Sorts by the current priority and then numbers the templates consecutively from
        /// startPriority; the entities themselves are changed, so the caller's list sees the new
        /// values.
        /// </summary>
        private void RearrangePriorities(List<ReportTemplate> reportTemplates, int startPriority)
        {
            reportTemplates = reportTemplates.OrderBy(x => x.Priority).ToList();
            foreach (var template in reportTemplates)
            {
                template.Priority = startPriority;
                startPriority++;
            }
        }

        /// <summary>
        /// Returns the templates in one shifting window, renumbered. Moving forward from 2 to 5
        /// selects priorities 3 to 5 and makes them 2 to 4. Moving back from 5 to 2 selects 2 to 4
        /// and makes them 3 to 5.
        /// </summary>
        private List<ReportTemplate> GetTemplatesByPriority(int periodId,  int startPriority, int targetPriority)
        {
            var reportTemplates = startPriority <= targetPriority ?
                 _reportTemplatesDbSet.Where(r => r.PeriodId == periodId &&
                                                  r.Priority > startPriority && r.Priority <= targetPriority) :
                _reportTemplatesDbSet.Where(r => r.PeriodId == periodId &&
                                                    r.Priority >= targetPriority && r.Priority < startPriority);
            var result = reportTemplates.ToList();
            if (startPriority > targetPriority)
            {
                RearrangePriorities(result, targetPriority + 1);
            }
            else
            {
                RearrangePriorities(result, startPriority);
            }
            return result;
        }

        /// <summary>
        /// Always refreshes LastPriority; per-model details are filled only when models are
        /// present.
        /// </summary>
        public void FillResponseInfo(ResponseWithPriorityModel<TableTemplateViewModel> response, string userId, int periodId, List<Folder> folders = null)
        {
            response.LastPriority = GetLastPriority(periodId);
           
            if (response.Models != null && CollectionHelpers.HasItems(response.Models))
            {
                FillTemplatesInfo(response.Models, userId, folders);
            }

        }
        /// <summary>
        /// Fills display-only data in three passes: HasContent from one content query over all ids,
        /// FolderName from the folders of the first item's period, and lock user names only if any
        /// item is locked.
        /// </summary>
        public void FillTemplatesInfo(List<TableTemplateViewModel> list, string userId, List<Folder> folders = null)
        {
            // An empty or null list returns at once, which also keeps GetFirstItem below from
            // running on no items.
            if (!CollectionHelpers.HasItems(list))
            {
                return;
            }

            List< int> templateIds = list.Select(x => x.Id).ToList();
            var templateIdsWithContent = _reportContentDbSet.Where(x => templateIds.Contains(x.ReportTemplateId)).Select(x=> x.ReportTemplateId).ToList();
           
            list.Where(x => templateIdsWithContent.Contains(x.Id)).ToList().ForEach(x => x.HasContent = true);
            // Folders are looked up for the first item's period only, so every item is expected to
            // share that period; a folder list passed in skips the lookup.
            int periodId = CollectionHelpers.GetFirstItem(list).PeriodId;
            folders = folders ?? _folderService.GetSectionFolders(ControllerName.TableTemplates, periodId);
            if (CollectionHelpers.HasItems(folders))
            {
                // An item whose FolderId matches no folder gets a null FolderName.
                list.ForEach(x => x.FolderName = folders.FirstOrDefault(f => f.Id == x.FolderId)?.Title);
            }

            bool lockEnabled = list.Any(x => x.Locked);
            if (lockEnabled)
            {
                _userService.FillUserLockBy(list);
            }

        }

        #endregion ChangePriority

        #region Copy Tables

        /// <summary>
        /// Copies all templates of one period into another with a stored procedure, passing the
        /// folder old-to-new id pairs so the copies can be placed in the matching new folders. It
        /// returns two lists of old-to-new connections, one with int keys and one with string keys.
        /// </summary>
        public Tuple<List<CopyRecordsConnection<int>>, List<CopyRecordsConnection<string>>> CopyPeriodTemplates(int sourcePeriodId, int destinationPeriodId,
                                                                                string userId, List<CopyRecordsConnection<int>> folders)
        {
            // A null folder list is sent to the procedure as an empty one.
            folders = folders ?? new List<CopyRecordsConnection<int>>();
            
            var result = new Tuple<List<CopyRecordsConnection<int>>, List<CopyRecordsConnection<string>>>(new List<CopyRecordsConnection<int>>(), new List<CopyRecordsConnection<string>>());
            try
            {
               
                result = _uow.CallProcedure<CopyRecordsConnection<int>, CopyRecordsConnection<string>>(Domino.DataLayer.Constants.SqlStoreProcedures.SpCopyPeriodReportTemplates,
                            new SpPeriodCopyUserIdFoldersInput
                            {
                                SourcePeriodId = sourcePeriodId,
                                DestinationPeriodId = destinationPeriodId,
                                UserId = userId,
                                Folders = folders.Select(x=> new DbConnectionModel { OldRecordId = x.OldRecordId, NewRecordId= x.NewRecordId}).ToList()
                            },false);
            }
            catch (Exception ex)
            {
                // The failure is logged with message and stack trace and then rethrown, so callers
                // still see the exception.
                Logger.WriteEntry("Failed Copy Template", new[] { "In Copy Period(s) data", "Error: " + ex.Message, "Trace: " + ex.StackTrace });
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns null for an unknown id; otherwise the copy is inserted, committed and returned
        /// marked as Added.
        /// </summary>
        public TableTemplateViewModel CopyReportTemplate(int id, string userId)
        {
            var originalReportTemplate = _reportTemplatesDbSet.FirstOrDefault(r => r.Id == id);
            if (originalReportTemplate == null)
            {
                return null;
            }

            var mappedModel = InsertCopiedReportTemplate(originalReportTemplate, userId);
            _uow.Commit();

            var result = _mapper.Map<TableTemplateViewModel>(mappedModel);
            result.Added = true;
            return result;
        }

        /// <summary>
        /// Imports exported templates into a period: it assigns period, owner and trailing
        /// priorities, renames titles and recodes codes that already exist there, inserts all rows,
        /// and commits once.
        /// </summary>
        public List<TableTemplateViewModel> ImportReportTemplates(List<ExportedReportTemplate> sourceReportTemplates, int periodId, int companyId, string userId)
        {
            var resultList = new List<TableTemplateViewModel>();

            // Taken before any insert, so imported templates follow every existing one; a last
            // priority of 7 and three imports give 8, 9 and 10.
            int lastPriority = GetLastPriority(periodId);

            FixImportedTemplates(sourceReportTemplates, periodId, companyId, userId, lastPriority);

            // Both maps are built from the database state before any insert, so they only detect
            // clashes with templates already in the period.
            List<string> sourceTitles = sourceReportTemplates.Select(x => x.Title).ToList();
            var titlesMap = GetTitlesMap(periodId, sourceTitles);

            List<int> sourceCodes = sourceReportTemplates.Select(x => x.Code).ToList();
            var codesMap = GetCodesMap(periodId, sourceCodes);


            var insertedReportTemplates = new List<ReportTemplate>();
            foreach (var sourceReportTemplate in sourceReportTemplates)
            {
                var mappedModel = InsertImportedReportTemplate(sourceReportTemplate, titlesMap, codesMap);
                // The content reference is cleared on each new entity after it is added and before
                // the single commit.
                mappedModel.ReportContent = null;
                insertedReportTemplates.Add(mappedModel);
            }
            _uow.Commit();
            // Mapping runs after Commit, so the returned models reflect the saved entities.
            foreach (var reportTemplate in insertedReportTemplates)
            {
                var result = _mapper.Map<TableTemplateViewModel>(reportTemplate);
                result.Added = true;
                resultList.Add(result);
            }
            return resultList;
        }
        /// <summary>
        /// The copy stays in the original's period, goes after the last priority, gets a numbered
        /// copy title and a fresh code; the caller commits.
        /// </summary>
        private ReportTemplate InsertCopiedReportTemplate(ReportTemplate originalReportTemplate, string userId)
        {
            var mappedModel = _mapper.Map<ReportTemplate>(originalReportTemplate);
            mappedModel.CreatedByUserId = userId;
            mappedModel.PeriodId = originalReportTemplate.PeriodId;
            mappedModel.Title = GetCopyTableTitle(originalReportTemplate.PeriodId, originalReportTemplate.Title);
            mappedModel.Priority = GetLastPriority(originalReportTemplate.PeriodId) + 1;
            mappedModel.Code = this.GetTableTemplateCode(mappedModel.TemplateTableType, originalReportTemplate.PeriodId);
            _reportTemplatesDbSet.Add(mappedModel);
            return mappedModel;
        }
        
        /// <summary>
        /// Id is reset to 0 so the row is inserted as new; code and title are replaced only when
        /// the maps hold an entry for them, otherwise the exported values are kept.
        /// </summary>
        private ReportTemplate InsertImportedReportTemplate(ExportedReportTemplate sourceReportTemplate, Dictionary<string, string> titlesMap, Dictionary<int, int> codesMap)
        {
            var mappedModel = _mapper.Map<ReportTemplate>(sourceReportTemplate);
            mappedModel.Id = 0;
            mappedModel.Code = codesMap.ContainsKey(sourceReportTemplate.Code) ? codesMap[sourceReportTemplate.Code] : sourceReportTemplate.Code;
            mappedModel.Title = titlesMap.ContainsKey(sourceReportTemplate.Title) ? titlesMap[sourceReportTemplate.Title] : sourceReportTemplate.Title;
            _reportTemplatesDbSet.Add(mappedModel);
            return mappedModel;
        }

        /// <summary>
        /// Changes the exported objects in place, so the caller's list carries the new period,
        /// owner and priorities afterwards.
        /// </summary>
        private void FixImportedTemplates(List<ExportedReportTemplate> templates, int periodId, int companyId, string userId, int lastPriority)
        {
            foreach (var template in templates)
            {
                template.PeriodId = periodId;
                template.CreatedByCategoryId = companyId;
                template.CreatedByUserId = userId;
                template.Priority = ++lastPriority;
            }
        }


        /// <summary>
        /// The database prefilters titles that start with the title, and the regex then counts only
        /// titles of the form title plus the numbered copy suffix. That count is put into the title
        /// template to form the new name.
        /// </summary>
        private string GetCopyTableTitle(int periodId, string title)
        {
            var templates = this._reportTemplatesDbSet
                                .AsNoTracking()
                                .Where(t => t.PeriodId == periodId && t.Title.StartsWith(title))
                                .Select(t => t.Title)
                                .ToList();
            // The title is escaped so characters such as brackets or dots in it are matched
            // literally.
            string pattern = Regex.Escape(title) + Constants.CopyTemplateSuffixWithNum;
            var count = templates.Count(a => RegexHandler.IsMatch(a, pattern, false));
            return string.Format(Constants.CopyTemplateSuffixWithNumTemplate, title, count);
        }

        /// <summary>
        /// Maps each source title that already exists in the period to the title with the imported
        /// suffix; titles with no clash get no entry and are kept as they are.
        /// </summary>
        private Dictionary<string, string> GetTitlesMap(int periodId, List<string> sourceTitles)
        {
            List<string> targetTitles = this._reportTemplatesDbSet
                                    .AsNoTracking()
                                    .Where(t => t.PeriodId == periodId && sourceTitles.Contains(t.Title))
                                    .Select(t => t.Title)
                                    .ToList();

            Dictionary<string, string> titlesMap = new Dictionary<string, string>();
            targetTitles.ForEach(title =>
            {
                // The period can hold a title more than once, and this check keeps Dictionary.Add
                // from throwing on a repeat.
                if (!titlesMap.ContainsKey(title))
                {
                    titlesMap.Add(title, title + Titles.ImportedTemplateSuffix);
                }
            });
            return titlesMap;
        }

        /// <summary>
        /// Gives every source code that already exists in the period a new code with the same
        /// prefix. Each clash gets a chain starting with the original code, and every redraw is
        /// appended until no new code exists in the period; the map then goes from the first to the
        /// last entry of each chain.
        /// </summary>
        private Dictionary<int, int> GetCodesMap(int periodId, List<int> sourceCodes)
        {
            Dictionary<int, int> codesMap = new Dictionary<int, int>();
            List<int> existingCodes = GetExistingCodes(periodId, sourceCodes);
            // With no clashes, the map is empty and every imported code is kept.
            if (!CollectionHelpers.HasItems(existingCodes))
            {
                return codesMap;
            }

            var codeChains = new List<List<int>>();
            var newCodes = new List<int>();
            foreach (var code in existingCodes)
            {
                var chain = new List<int> { code };
                int newCode = GetTableTemplateBaseCodeFromOldCode(code);
                // Redraws until the code is not already among the codes drawn in this batch.
                while (newCodes.Any(c => c == newCode))
                {
                    newCode = GetTableTemplateBaseCodeFromOldCode(code);
                }
                newCodes.Add(newCode);
                chain.Add(newCode);
                codeChains.Add(chain);
            }

            // The new codes are checked against the database, and only the conflicting ones are
            // redrawn in each round until none clash.
            List<int> conflictingCodes = GetExistingCodes(periodId, newCodes);
            while (CollectionHelpers.HasItems(conflictingCodes))
            {
                newCodes.Clear();
                foreach (var conflictingCode in conflictingCodes)
                {
                    // The chain is found by any code it contains, and the redraw starts from its
                    // first entry so the original type prefix is kept.
                    var chain = codeChains.FirstOrDefault(list => list.Any(c => c == conflictingCode));
                    int newCode = GetTableTemplateBaseCodeFromOldCode(CollectionHelpers.GetFirstItem(chain));
                    while (newCodes.Any(c => c == newCode))
                    {
                        newCode = GetTableTemplateBaseCodeFromOldCode(CollectionHelpers.GetFirstItem(chain));
                    }
                    newCodes.Add(newCode);
                    chain.Add(newCode);
                }
                conflictingCodes = GetExistingCodes(periodId, newCodes);
            }

            // The first entry is the original code and the last is the final accepted replacement.
            foreach (var chain in codeChains)
            {
                codesMap.Add(CollectionHelpers.GetFirstItem(chain), chain.LastOrDefault());
            }
            return codesMap;
        }

        /// <summary>
        /// Returns the codes from the list that are used in the period, read without tracking.
        /// </summary>
        private List<int> GetExistingCodes(int periodId, List<int> codes)
        {
            return this._reportTemplatesDbSet
                       .AsNoTracking()
                       .Where(t => t.PeriodId == periodId && codes.Contains(t.Code))
                       .Select(t => t.Code)
                       .ToList();
        }

        #endregion Copy template

        /// <summary>
        /// Check if title of table template is unique or not
        /// </summary>
        /// <param name="periodId">The period identifier.</param>
        /// <param name="id">The table template identifier.</param>
        /// <param name="value">The title of table template.</param>
        /// <returns></returns>
        public bool IsTableTemplateTitleUnique(int periodId, int id, string value)
        {
            // An id of 0 means a new template, so any equal title in the period counts; otherwise
            // the template being edited is excluded from the check.
            return id != 0 ? 
                 !_reportTemplatesDbSet.Any(p => p.PeriodId == periodId && p.Title == value && p.Id != id) 
                 :
                !_reportTemplatesDbSet.Any(p => p.PeriodId == periodId && p.Title == value);
        }

        /// <summary>
        /// True when at least one content row references the template.
        /// </summary>
        private bool HasContent(int reportTempalteId)
        {
            return this._reportContentDbSet.Any(rc => rc.ReportTemplateId == reportTempalteId);
        }
        #region Lock unlock Operation

        /// <summary>
        /// Locks or unlocks according to model.Lock and commits only when no error was added;
        /// admins may unlock templates locked by others.
        /// </summary>
        public ReturnModel<LockStateModel> ChangeTableTemplateLock(LockCheckModel<int> model, bool isAdmin = false)
        {
            var reportTemplate = GetReportTemplate(model.Id);
            var response = model.Lock ? LockModel(reportTemplate, model.UserId) : UnlockModel(reportTemplate, model.UserId, isAdmin);
            if (!CollectionHelpers.HasItems(response.Errors))
            {
                _uow.Commit();
            }
            return response;
        }
        /// <summary>
        /// Locking an already locked template adds TemplateIsLocked even if the same user holds the
        /// lock, and the lock state is left unchanged.
        /// </summary>
        private ReturnModel<LockStateModel> LockModel(ReportTemplate reportTemplate, string userId)
        {
            var response = new ReturnModel<LockStateModel>();
            if (!reportTemplate.Locked)
            {
                reportTemplate.Locked = true;
                reportTemplate.LockedByUserId = userId;
                reportTemplate.LockTime = DateTime.Now;
                _uow.MarkAsChanged(reportTemplate);
            }
            else
            {
                var error = new ErrorMessage(ErrorCodes.TemplateIsLocked);
                response.Errors.Add(error);
            }
            response.Model = _mapper.Map<LockStateModel>(reportTemplate);
            return response;
        }

        /// <summary>
        /// Clears the lock only for an admin or the user who holds it; for anyone else nothing
        /// changes and no error is added, so the returned model still shows the lock.
        /// </summary>
        private ReturnModel<LockStateModel> UnlockModel(ReportTemplate reportTemplate, string userId, bool isAdmin)
        {
            var response = new ReturnModel<LockStateModel>();
            if (isAdmin || reportTemplate.LockedByUserId == userId)
            {
                reportTemplate.Locked = false;
                reportTemplate.LockedByUserId = null;
                reportTemplate.LockTime = null;
                _uow.MarkAsChanged(reportTemplate);
            }

            response.Model = _mapper.Map<LockStateModel>(reportTemplate);
            return response;
        }

        /// <summary>
        /// Saving content needs the caller to hold the lock: an unlocked template gives
        /// TemplateIsNotLocked, and a lock held by someone else gives an error naming that user.
        /// </summary>
        public ErrorMessage IsTableTemplateOpenToSave(int id, string userId)
        {
            var reportTemplate = GetReportTemplate(id);
            if (!reportTemplate.Locked)
            {
                return new ErrorMessage(ErrorCodes.TemplateIsNotLocked);
            }
            if (reportTemplate.LockedByUserId == userId)
            {
                return null;
            }
            var user = _userService.FindUserById<UserViewModel>(reportTemplate.LockedByUserId);
            return new ErrorMessage(ErrorCodes.UnableToSaveReportContentDueToLock, new KeyValuePair { Key = Constants.LockPropertyName, Value = user.FullName });
        }
        #endregion Lock unlock Operation
        #endregion ITableTemplateService
    }
}
