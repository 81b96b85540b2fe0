/*
 * Exposes shared Web API endpoints under api/common. A ControllerName carried on each request
 * model picks the behavior, so one route serves adjustments, adjustment items, dynamic tables,
 * report templates, trees, forms and other entity kinds. Most actions read the caller's period,
 * company and user from GetUserData and copy them onto the incoming model, overwriting whatever
 * the client sent. They then switch on ControllerName and delegate to the matching lazily resolved
 * service. Validation and business failures go into the response's Errors list and are returned
 * through Ok, not as error status codes. Adjustment state changes follow a fixed order: build a
 * recalculation model, run workflow preparation, apply the change only if preparation reports no
 * errors, then run workflow completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource.Enums;
using System.Web.Http;
using Domino.Security.Filters;
using Domino.ServiceLayer;
using AutoMapper;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using Domino.CommonResource.Constants;
using Domino.Security.Handler;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Domino.DomainClasses;
using Domino.FileIO.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// _commonService, _tokenHandler and _mapper are used in this class but never declared here.
    /// They come from ApiControllerBase, which receives commonService, tokenHandler and mapper
    /// through the base constructor call.
    /// </summary>
    public class CommonController : ApiControllerBase
    {
        /// <summary>
        /// Every dependency is held as Lazy&lt;T&gt;, so a service is created only when an action
        /// first reads its Value. A request that reaches one switch branch resolves only the
        /// services used on that branch.
        /// </summary>
        private readonly Lazy<ITreeService> _treeService;
        private readonly Lazy<IConditionTranslator> _conditionTranslator;
        private readonly Lazy<IRuleTranslator> _ruleTranslator;
        private readonly Lazy<IFolderService> _folderService;
        private readonly Lazy<ITableTemplateService> _tableTemplateService;
        private readonly Lazy<IPeriodService> _periodService;
        private readonly Lazy<IOwnershipService> _ownershipService;
        private readonly Lazy<IMappingService> _mappingService;
        private readonly Lazy<IMappingRuleService> _mappingRuleService;
        private readonly Lazy<IAccessService> _accessService;
        private readonly Lazy<IAdjustmentService> _adjustmentService;
        private readonly Lazy<IAdjustmentItemService> _adjustmentItemService;
        private readonly Lazy<IBalanceSheetService> _balanceSheetService;
        private readonly Lazy<ICompanyService> _companyService;
        private readonly Lazy<IDynamicDocumentService> _dynamicDocumentService;
        private readonly Lazy<IDynamicTableService> _dynamicTableService;
        private readonly Lazy<IFinancialStatementService> _financialStatementService;
        private readonly Lazy<IUserService> _userService;
        private readonly Lazy<IBackupService> _backupService;
        private readonly Lazy<IReportGeneratorService> _reportGeneratorService;
        private readonly Lazy<INodeService> _nodeService;
        private readonly Lazy<IWorkflowService> _workflowService;
        private readonly Lazy<ISettingService> _settingService;
        private readonly Lazy<IFormService> _formService;
        private readonly Lazy<IXbrlService> _xbrlService;
        private readonly Lazy<IConnectionService> _connectionService;
        /// <summary>
        /// Parameter order differs from field order, but each assignment below is matched by name.
        /// commonService, tokenHandler and mapper are handed to the base constructor and get no
        /// fields in this class.
        /// </summary>
        public CommonController(
            Lazy<ITreeService> treeService,
            Lazy<IConditionTranslator> conditionTranslator,
            Lazy<IFolderService> folderService,
            Lazy<ITableTemplateService> tableTemplateService,
            Lazy<IPeriodService> periodService,
            Lazy<IOwnershipService> ownershipService,
            Lazy<IRuleTranslator> ruleTranslator,
            Lazy<IMappingService> mappingService,
            Lazy<IAccessService> accessService,
            Lazy<IAdjustmentService> adjustmentService,
            Lazy<IBalanceSheetService> balanceSheetService,
            Lazy<ICompanyService> companyService,
            Lazy<IDynamicDocumentService> dynamicDocumentService,
            Lazy<IDynamicTableService> dynamicTableService,
            Lazy<IFinancialStatementService> financialStatementService,
            Lazy<IUserService> userService,
            Lazy<ISettingService> settingService,
            IMapper mapper,
            Lazy<IBackupService> backupService,
            Lazy<IReportGeneratorService> reportGeneratorService,
            Lazy<ICommonService> commonService,
            Lazy<INodeService> nodeService,
            Lazy<IWorkflowService> workflowService,
            Lazy<IFormService> formService,
            Lazy<ITokenService> tokenHandler,
            Lazy<IXbrlService> xbrlService,
            Lazy<IConnectionService> connectionService,
            Lazy<IAdjustmentItemService> adjustmentItemService,
            Lazy<IMappingRuleService> mappingRuleService
        ) : base(commonService, tokenHandler, mapper)
        {
            // Only the Lazy wrappers are stored here; no service instance is resolved while the
            // controller is constructed.
            _treeService = treeService;
            _conditionTranslator = conditionTranslator;
            _folderService = folderService;
            _tableTemplateService = tableTemplateService;
            _periodService = periodService;
            _ownershipService = ownershipService;
            _ruleTranslator = ruleTranslator;
            _mappingService = mappingService;
            _accessService = accessService;
            _adjustmentService = adjustmentService;
            _balanceSheetService = balanceSheetService;
            _companyService = companyService;
            _dynamicDocumentService = dynamicDocumentService;
            _dynamicTableService = dynamicTableService;
            _financialStatementService = financialStatementService;
            _userService = userService;
            _settingService = settingService;
            _backupService = backupService;
            _reportGeneratorService = reportGeneratorService;
            _nodeService = nodeService;
            _workflowService = workflowService;
            _formService = formService;
            _xbrlService = xbrlService;
            _connectionService = connectionService;
            _adjustmentItemService = adjustmentItemService;
            _mappingRuleService = mappingRuleService;
        }

        #region post 


        /// <summary>
        /// Raises or lowers an item's priority through the service that matches ControllerName.
        /// Period, reference period, company, company type and user on the model are overwritten
        /// from the caller's data before dispatch, so every service sees the same scope.
        /// </summary>
        [HttpPost]
        [PermissionRequired]
        [CheckPeriod(ControllerName.Adjustment, ControllerName.AdjustmentItem, ControllerName.MappingRule, ControllerName.ReportTemplate)]
        [CheckConsolidationProcess(ControllerName.Adjustment, ControllerName.AdjustmentItem)]
        [Route("api/common/putpriority")]
        public IHttpActionResult PutPriority([FromBody]ChangePriorityModel model)
        {
            var currentData = GetUserData();
            model.PeriodId = currentData.Period.Id;
            model.ReferencePeriodId = currentData.Period.ReferencePeriod;
            model.CompanyId = currentData.Company.Id;
            model.CompanyType = currentData.Company.CompanyType;
            model.UserId = currentData.User.UserId;
            // Each case returns directly, so no code after the switch runs. The MappingRule case
            // is handled by _mappingService, and ReportTemplate by the table template service.
            switch (model.ControllerName)
            {
                case ControllerName.Adjustment:
                    var adjustmentChangeResult = _adjustmentService.Value.IncreaseOrDecreasePriority(model);
                    return Ok(adjustmentChangeResult);
                case ControllerName.AdjustmentItem:
                    var adjustmentItemChangeResult = _adjustmentItemService.Value.IncreaseOrDecreasePriority(model);
                    return Ok(adjustmentItemChangeResult);
                case ControllerName.DynamicTable:
                    var dynamicTableChangeResult = _dynamicTableService.Value.IncreaseOrDecreasePriority(model);
                    return Ok(dynamicTableChangeResult);
                case ControllerName.MappingRule:
                    var mappingChangeResult = _mappingService.Value.IncreaseOrDecreasePriority(model);
                    return Ok(mappingChangeResult);
                case ControllerName.ReportTemplate:
                    var reportChangeResult = _tableTemplateService.Value.IncreaseOrDecreasePriority(model);
                    return Ok(reportChangeResult);
                case ControllerName.Connection:
                    var connetcionChangeResult = _connectionService.Value.IncreaseOrDecreasePriority(model);
                    return Ok(connetcionChangeResult);
                // Any other controller name, for example Tree, gets an empty CommonResponse with
                // no errors, and no priority is changed.
                default:
                    return Ok(new CommonResponse());
            }
        }



        /// <summary>
        /// Changes the lock on a table template for the caller. Only ReportTemplate and
        /// TableTemplateBuilder are handled. Every other ControllerName gets back the empty
        /// ReturnModel created below, whose Model is left unset.
        /// </summary>
        [HttpPost]
        [Route("api/common/posteditable")]
        public IHttpActionResult PutLock([FromBody]LockCheckModel<int> model)
        {
            var currentData = GetUserData();
            var checkLockResult = new ReturnModel<LockStateModel>();
            switch (model.ControllerName)
            {
                case ControllerName.ReportTemplate:
                case ControllerName.TableTemplateBuilder:

                    // Period and user are taken from the caller's data and set before
                    // ChangeTableTemplateLock runs. The Lock flag itself is used as the client
                    // sent it.
                    model.PeriodId = currentData.Period.Id;
                    model.UserId = currentData.User.UserId;
                    checkLockResult = _tableTemplateService.Value.ChangeTableTemplateLock(model);
                    // FillUserLockBy takes a list, so the single returned lock state is wrapped in
                    // a one-element list. A null Model skips this call and is returned as it is.
                    if (checkLockResult.Model != null)
                    {
                        _userService.Value.FillUserLockBy(new List<LockStateModel> { checkLockResult.Model });
                    }
                    break;
            }
            return Ok(checkLockResult);
        }

        /// <summary>
        /// Forces Lock to false whatever the client sent, then calls ChangeTableTemplateLock with
        /// true as its second argument, which PutLock never passes. Unlike PutLock, the model's
        /// period and user are not filled from the caller's data here.
        /// </summary>
        [HttpPost]
        [PermissionRequired]
        [Route("api/common/postadminunlock")]
        public IHttpActionResult AdminUnlock([FromBody]LockCheckModel<int> model) //Lock = false
        {
            // This empty response is replaced at once by the service result two lines below.
            var response = new CommonResponse();
            model.Lock = false;
            response = _tableTemplateService.Value.ChangeTableTemplateLock(model, true);
            return Ok(response);
        }

        /// <summary>
        /// Changes the state type of a list of entities of the kind named by ControllerName. Each
        /// branch converts the request into a typed input model, fills NameList with the affected
        /// entities' names, and, except DynamicTable, stores that typed model back into
        /// model.InputData. The AdjustmentItem branch returns its own AdjustmentItemResponseModel.
        /// The other branches fall through to return response.
        /// </summary>
        [HttpPost]
        [PermissionRequired]
        [CheckPeriod(ControllerName.Adjustment, ControllerName.AdjustmentItem)]
        [CheckConsolidationProcess(ControllerName.Adjustment, ControllerName.AdjustmentItem)]
        [Route("api/common/putstatetype")]
        public async Task<IHttpActionResult> PutStateType([FromBody]ChangeStateTypeModel model)
        {
            var currentData = GetUserData();
            model.PeriodId = currentData.Period.Id;
            model.ReferencePeriodId = currentData.Period.ReferencePeriod;
            model.UserId = currentData.User.UserId;
            model.CompanyId = currentData.Company.Id;
            model.CompanyType = currentData.Company.CompanyType;
            var response = new CommonResponse();
            switch (model.ControllerName)
            {
                case ControllerName.Adjustment:

                    // The adjustments are loaded once and reused both for NameList and for the
                    // possibility check. NameList receives their titles in the order
                    // GetAdjustments returns them.
                    var inputData = model.GetAdjustmentChangeStateTypeModel();
                    var adjustments = _adjustmentService.Value.GetAdjustments(inputData.IdList);
                    inputData.NameList = adjustments.Select(a => a.Title).ToList();
                    // The possibility check is given every requested adjustment, including ones
                    // already at the target state type. A non-null error skips recalculation and
                    // the update entirely.
                    var adjustmentError = _adjustmentService.Value.IsChangeAdjustmentStateTypePossible(adjustments, inputData.StateType);
                    if (adjustmentError != null)
                    {
                        response.Errors.Add(adjustmentError);
                    }
                    else
                    {
                        // Only adjustments whose state type really changes and that are not
                        // Ineffective are updated. Example: ids 1, 2 and 3, where 2 is already at
                        // the target and 3 is Ineffective, leave only adjustment 1 as effected.
                        var effectedAdjustments = adjustments.Where(a => a.StateType != inputData.StateType && !a.Ineffective).ToList();
                        var effectedItemIds = effectedAdjustments.Select(a => a.Id).ToList();
                        // effectedItemIds holds adjustment ids, and GetAdjustmentsItems is called
                        // with them to load those adjustments' items. Ineffective items are then
                        // dropped.
                        var effectedItems = _adjustmentItemService.Value.GetAdjustmentsItems(effectedItemIds).Where(a => !a.Ineffective).ToList();

                        // The recalculation model gets all requested adjustments but only the
                        // effected items. Its last argument is true exactly when the target state
                        // type is Initial.
                        var recalculationModel = await _nodeService.Value.GetRecalculationModelAsync(adjustments, effectedItems, currentData.Company.CompanyType, currentData.User.UserId, currentData.Period.ReferencePeriod, inputData.StateType == StateType.Initial);
                        // Variance calculation is switched on for this recalculation before the
                        // workflow preparation sees the model.
                        recalculationModel.ShouldCalculateVariance = true;
                        // Preparation runs before any state type is written. If it returns any
                        // errors they are passed back, and neither ChangeAdjustmentsStateType nor
                        // completion runs.
                        var preparationErrors = await _workflowService.Value.PreparationBeforeOperation(recalculationModel);
                        if (preparationErrors.Any())
                        {
                            response.Errors.AddRange(preparationErrors);
                        }
                        else
                        {
                            // The state types are written first, and completion then runs on the
                            // same recalculation model that preparation already processed.
                            _adjustmentService.Value.ChangeAdjustmentsStateType(effectedAdjustments, inputData.StateType);
                            await _workflowService.Value.CompletionAfterOperation(recalculationModel);
                        }
                    }
                    // InputData is replaced with the typed model on both the error path and the
                    // success path.
                    model.InputData = inputData;
                    break;

                case ControllerName.AdjustmentItem:
                    
                    // GetAdjustmentItems is called with true as its second argument. The distinct
                    // parent adjustment ids of the returned items drive two further loads: the
                    // parent adjustments and all sibling items under them.
                    var fiscalYearInputData = model.GetChangeStateTypeFiscalModel();
                    var adjustmentItemResponse = new AdjustmentItemResponseModel();
                    var updatedAdjustmentItems = new List<int>();
                    var itemsToChange = _adjustmentItemService.Value.GetAdjustmentItems(fiscalYearInputData.IdList, true);
                    var ids = itemsToChange.Select(a => a.AdjustmentId).Distinct().ToList();
                    var adjustmentsOfChangingItems = _adjustmentService.Value.GetAdjustments(ids);
                    var itemSiblings = _adjustmentItemService.Value.GetAdjustmentsItems(ids);

                    // The flag counts adjustments that were found, not the requested item ids.
                    // Items that all belong to adjustment 7 give a count of 1, so the response is
                    // filled for adjustment 7 at the end.
                    var isSingleAdjustment = adjustmentsOfChangingItems.Count == 1;
                    // NameList gets one entry per item, the title of its parent adjustment. Three
                    // items under one adjustment add that title three times. An item whose parent
                    // was not loaded adds null.
                    foreach (var group in itemsToChange.GroupBy(a => a.AdjustmentId).ToList())
                    {
                        var adjustment = adjustmentsOfChangingItems.FirstOrDefault(a => a.Id == group.Key)?.Title;
                        fiscalYearInputData.NameList.AddRange(group.Select(a => adjustment).ToList());
                    }

                    // The check receives the items, their parent adjustments, the target state
                    // type, the current period and the company type. A non-null error stops both
                    // recalculation and the state type change.
                    var changeItemStateTypeError = _adjustmentItemService.Value.IsChangeAdjustmentItemStateTypePossible(itemsToChange, adjustmentsOfChangingItems, fiscalYearInputData.StateType, currentData.Period.Id, currentData.Company.CompanyType);
                    if (changeItemStateTypeError != null)
                    {
                        adjustmentItemResponse.Errors.Add(changeItemStateTypeError);
                    }
                    else
                    {
                        // Same filter as the Adjustment branch: items already at the target or
                        // Ineffective are left out of the recalculation.
                        // ChangeAdjustmentItemsStateType below still receives every requested
                        // item.
                        var effectedItems = itemsToChange.Where(a => a.StateType != fiscalYearInputData.StateType && !a.Ineffective).ToList();
                        // toDeleteFormula is true only for a target of Initial, and the same value
                        // goes to both recalculation builders.
                        var toDeleteFormula = fiscalYearInputData.StateType == StateType.Initial;

                        var recalculationModel = await _nodeService.Value.GetRecalculationModelAsync(adjustmentsOfChangingItems, effectedItems, currentData.Company.CompanyType, currentData.User.UserId, currentData.Period.ReferencePeriod, toDeleteFormula);
                        recalculationModel.ShouldCalculateVariance = true;
                        // Unlike the Adjustment branch, the recalculation model is extended from
                        // the parent adjustments, all sibling items and the effected items before
                        // preparation runs.
                        await _nodeService.Value.CompleteRecalculationModelByVarianceItem(recalculationModel, adjustmentsOfChangingItems, itemSiblings, effectedItems, toDeleteFormula);
                        var preparationErrors = await _workflowService.Value.PreparationBeforeOperation(recalculationModel);
                        if (preparationErrors.Any())
                        {
                            adjustmentItemResponse.Errors.AddRange(preparationErrors);
                        }
                        else
                        {
                            // Ids returned by the state change are collected first and
                            // recalculation results are appended after them, without removing
                            // duplicates.
                            updatedAdjustmentItems.AddRange(_adjustmentItemService.Value.ChangeAdjustmentItemsStateType(itemsToChange, fiscalYearInputData.StateType));
                            var recalculationResult = await _workflowService.Value.CompletionAfterOperation(recalculationModel);
                            updatedAdjustmentItems.AddRange(recalculationResult.UpdatedAdjustmentItems);
                        }
                    }

                    // The response is filled only when exactly one parent adjustment is involved.
                    // This also happens when errors were added, and updatedAdjustmentItems is then
                    // empty.
                    if (isSingleAdjustment)
                    {
                        // Count is 1 here, so FirstOrDefault yields that single adjustment and its
                        // Id is used.
                        var singleAdjustmentId = adjustmentsOfChangingItems.FirstOrDefault()?.Id ?? 0;
                        _adjustmentItemService.Value.FillResponseModel(adjustmentItemResponse, updatedAdjustmentItems, singleAdjustmentId, currentData.Company.CompanyType, currentData.Period.Id, fiscalYearInputData.AmountType, currentData.Period.ReferencePeriod);
                    }

                    // InputData is set before the early return, matching the other branches even
                    // though this branch returns its own response object.
                    model.InputData = fiscalYearInputData;
                    return Ok(adjustmentItemResponse);
                case ControllerName.Company:
                    // The company input's period is replaced by the caller's reference period.
                    // Validation and the update both also receive the caller's own company id.
                    var companyInputData = model.GetChangeStateTypeInPeriodModelWithIntId();
                    companyInputData.PeriodId = currentData.Period.ReferencePeriod;
                    // Only the first id is looked up, with 0 when IdList is empty, and its Name is
                    // read directly from the returned company.
                    companyInputData.NameList.Add(
                        _companyService.Value.Get(
                                companyInputData.IdList.FirstOrDefault(),
                                currentData.Period.ReferencePeriod
                            )
                        .Name);
                    // The update runs only when validation returns no error. Either way, InputData
                    // is set to the typed model afterwards.
                    var error = _companyService.Value.ValidateBeforeUpdateStateType(companyInputData, currentData.Company.Id);
                    if (error != null)
                    {
                        response.Errors.Add(error);
                    }
                    else
                    {
                        _companyService.Value.UpdateStateType(companyInputData, currentData.Company.Id);
                    }
                    model.InputData = companyInputData;
                    break;

                case ControllerName.DynamicDocument:
                    // This branch has no validation step. Titles for NameList are loaded, then the
                    // update is applied directly. Both calls are scoped by the period and
                    // reference period copied onto model at the top of the action.
                    var dynamicDocumentInputData = model.GetChangeStateTypeInPeriodModelWithStringId();
                    var dynamicDocuments = _dynamicDocumentService.Value.GetByIdList(dynamicDocumentInputData.IdList, model.PeriodId, model.ReferencePeriodId);
                    dynamicDocumentInputData.NameList = dynamicDocuments.Select(a => a.Title).ToList();
                    _dynamicDocumentService.Value.UpdateDocumentStateType(dynamicDocumentInputData, model.PeriodId, model.ReferencePeriodId);
                    model.InputData = dynamicDocumentInputData;
                    break;

                case ControllerName.DynamicTable:
                case ControllerName.DynamicTableCompanyValue:
                    // DynamicTableCompanyValue is rewritten to DynamicTable before
                    // GetDynamicTableChangeStateModel is called. The service's response replaces
                    // the default one, and model.InputData is not set in this branch.
                    model.ControllerName = ControllerName.DynamicTable;
                    var dynamicTableInputData = model.GetDynamicTableChangeStateModel();
                    response = _dynamicTableService.Value.ChangeDataStateType(dynamicTableInputData);
                    break;
                case ControllerName.Period:
                    // Only the first id is used, both for the name lookup and for the refresh
                    // logic below. The response comes from ChangePeriodState whatever state type
                    // was requested.
                    var inputPeriod = model.GetBaseChangeStateTypeModelWithIntId();
                    var periodId = inputPeriod.IdList.FirstOrDefault();
                    inputPeriod.NameList.Add(_commonService.Value.GetEntityName(periodId , ControllerName.Period));
                    response = _periodService.Value.ChangePeriodState(inputPeriod);
                    model.InputData = inputPeriod;
                    // When the target is Initial, a refresh signal is set for that period. If that
                    // period is also the caller's current one, a refreshed token is attached to
                    // the response as well.
                    if (inputPeriod.StateType == StateType.Initial)
                    {
                        _userService.Value.SetRefreshSignalByPeriodChange(periodId, model.CompanyId, model.UserId);
                        // model.PeriodId holds the caller's current period here, copied from
                        // GetUserData at the start of the action.
                        if (model.PeriodId == periodId)
                        {
                            response.Token = GetRefreshedToken();
                        }
                    }
                    break;

                case ControllerName.User:
                    // The name comes from the FullName of the first id's user. ChangeUserState
                    // also receives the caller's user id alongside the request.
                    var inputUser = model.GetBaseChangeStateTypeModelWithStringId();
                    inputUser.NameList.Add(_userService.Value.FindUserById<UserViewModel>(inputUser.IdList.FirstOrDefault()).FullName);
                    response = _userService.Value.ChangeUserState(inputUser, currentData.User.UserId);
                    model.InputData = inputUser;
                    break;
            }
            return Ok(response);
        }



        /// <summary>
        /// Imports an uploaded file into the entity kind named by ControllerName. Each branch
        /// checks the file against a size limit from SystemConfigs before writing anything, and a
        /// failed check returns at once with that single error. Unlisted names return an empty
        /// response.
        /// </summary>
        [HttpPost]
        [PermissionRequired(ControllerName.Tree, ControllerName.DynamicTable, ControllerName.ReportTemplate)]
        [CheckPeriod(ControllerName.Tree, ControllerName.NodeCompanyValue, ControllerName.ReportTemplate)]
        [CheckConsolidationProcess(ControllerName.Tree)]
        [Route("api/common/postimportfile")]
        public async Task<IHttpActionResult> ImportFile([FromBody]ImportFileModel model)
        {
            var currentData = GetUserData();
            var response = new CommonResponse();
            model.PeriodId = currentData.Period.Id;
            model.ReferencePeriodId = currentData.Period.ReferencePeriod;
            model.CompanyId = currentData.Company.Id;
            model.CompanyType = currentData.Company.CompanyType;
            switch (model.ControllerName)
            {
                case ControllerName.DynamicTable:
                    // An empty Id means a new table. The file is checked against the general size
                    // limit and a scheme is created from it. A non-empty Id fills data into an
                    // existing scheme and is checked against the dynamic data size limit instead.
                    var inputData = model.GetDynamicTableAddModel();
                    model.InputData = inputData;
                    if (string.IsNullOrEmpty(inputData.Id))
                    {
                        var error = inputData.ValidateExcelFile(SystemConfigs.ValidGeneralFileSize);
                        if (error != null)
                        {
                            response.Errors.Add(error);
                            return Ok(response);
                        }

                        var tableInformation = _dynamicTableService.Value.AddDynamicScheme(inputData);
                        // The returned table information carries the last priority for the current
                        // period and reference period, read after the scheme has been added.
                        tableInformation.LastPriority = _dynamicTableService.Value.GetLastPriority(model.PeriodId, model.ReferencePeriodId);
                        // The name is taken from the first created model, or null when the result
                        // has none.
                        inputData.Name = tableInformation.Models.FirstOrDefault()?.Name;
                        return Ok(tableInformation);
                    }

                    var dynamicTableError = inputData.ValidateExcelFile(SystemConfigs.ValidDynamicDataFileSize);
                    if (dynamicTableError != null)
                    {
                        response.Errors.Add(dynamicTableError);
                        return Ok(response);
                    }

                    // FindScheme's Name is read directly, so the Id is expected to match an
                    // existing scheme in the given period and reference period.
                    inputData.Name = _dynamicTableService.Value.FindScheme(inputData.Id, inputData.PeriodId, inputData.ReferencePeriodId).Name;
                    response = _dynamicTableService.Value.FillDynamicData(inputData);
                    break;
                case ControllerName.ReportTemplate:
                    // The backup file is checked against the backup size limit and decoded by the
                    // backup service. The templates are then imported, their content is imported,
                    // and template info and last priority are filled for the response.
                    var inputReportData = model.ConvertInputData<ImportReportTemplateModel>();
                    var validationError = inputReportData.ValidateFile(SystemConfigs.ValidBackupFileSize);
                    if (validationError != null)
                    {
                        response.Errors.Add(validationError);
                        return Ok(response);
                    }
                    var file = _backupService.Value.Import<ExportedReportTemplate>(inputReportData);
                    var titles = _tableTemplateService.Value.ImportReportTemplates(file.Data, currentData.Period.Id, currentData.Company.Id, currentData.User.UserId);
                    inputReportData.NameList = titles.Select(a => a.Title).ToList();
                    model.InputData = inputReportData;
                    var titleModel = new ResponseWithPriorityModel<TableTemplateViewModel>()
                    {
                        Models = titles
                    };
                    // Content import takes the titles returned by ImportReportTemplates, so it has
                    // to follow that call.
                    _reportGeneratorService.Value.ImportReportTemplateContent(file.Data, titles, currentData.Period.Id, currentData.Company.Id, currentData.Company.CompanyType);
                    _tableTemplateService.Value.FillTemplatesInfo(titleModel.Models, currentData.User.UserId);
                    titleModel.LastPriority = _tableTemplateService.Value.GetLastPriority(currentData.Period.Id);
                    return Ok(titleModel);
                case ControllerName.Tree:
                    // The tree service completes the import model before the file size is checked.
                    // After that, validation, preparation and the write each stop the branch at
                    // their first error.
                    var inputTreeData = model.GetTreeExcelImportModel();
                    _treeService.Value.CompeleteImportNodeValueModel(inputTreeData);
                    model.InputData = inputTreeData;
                    var importError = inputTreeData.ValidateExcelFile(SystemConfigs.ValidGeneralFileSize);
                    if (importError != null)
                    {
                        response.Errors.Add(importError);
                        return Ok(response);
                    }
                    var validataionError = _treeService.Value.ValidationBeforeImportNodeValues(inputTreeData);
                    if (validataionError != null)
                    {
                        response.Errors.Add(validataionError);
                    }
                    else
                    {
                        var readyToImportModel = _treeService.Value.MakeNodeValuesReadyToImport(inputTreeData);
                        // The tuple's Item1 holds the prepared nodes and Item2 an error. A
                        // non-null Item2 blocks the import.
                        if (readyToImportModel.Item2 != null)
                        {
                            response.Errors.Add(readyToImportModel.Item2);
                        }
                        else
                        {
                            // The values are written first. A recalculation model covering only
                            // the imported node ids is then built, with formula keys from
                            // BuildFormulaKeys for those ids. Unlike the state type changes, no
                            // preparation step runs before completion here.
                            _treeService.Value.ImportNodeValues(inputTreeData, readyToImportModel.Item1);
                            var nodeIdList = readyToImportModel.Item1.Select(a => a.Id).ToList();
                            var recalculationModel = new RecalculationModel
                            {
                                PeriodId = inputTreeData.PeriodId,
                                ReferencePeriod = currentData.Period.ReferencePeriod,
                                CompanyId = inputTreeData.CompanyId,
                                CompanyType = inputTreeData.CompanyType,
                                FinalModifiedKeys = await _nodeService.Value.BuildFormulaKeys(inputTreeData.PeriodId,
                                    inputTreeData.CompanyId, inputTreeData.CompanyType, nodeIdList)
                            };
                            // One TreeRecalculationModel names the imported tree, its type and the
                            // modified node ids.
                            recalculationModel.TreeRecalculationModels.Add(new TreeRecalculationModel { TreeId = inputTreeData.TreeId, TreeType = inputTreeData.TreeType, ModifiedNodes = nodeIdList});
                            await _workflowService.Value.CompletionAfterOperation(recalculationModel);
                        }
                    }
                    break;
                case ControllerName.Form:
                    // The form title is loaded and set as the name before the file is checked, so
                    // GetForm runs even for a file that fails validation.
                    var inputFormFileData = model.GetFileGroupImportModel();
                    inputFormFileData.Name = _formService.Value.GetForm(inputFormFileData.FormId).Title;
                    model.InputData = inputFormFileData;
                    var errrr = inputFormFileData.ValidateFile(SystemConfigs.ValidBackupFileSize);
                    if (errrr != null)
                    {
                        response.Errors.Add(errrr);
                        return Ok(response);
                    }

                    _formService.Value.SetFormValue(inputFormFileData);
                    break;
            }

            return Ok(response);
        }



        /// <summary>
        /// Only Form is handled: the caller's company id is set on the delete model before the
        /// stored file is removed. Other names return an empty response.
        /// </summary>
        [HttpPost]
        [Route("api/common/deletefile")]
        public IHttpActionResult DeleteFile([FromBody]ObjectReceiver model)
        {
            var tokenData = GetUserData();
            var response = new CommonResponse();
            switch (model.ControllerName)
            {
                case ControllerName.Form:
                    var inputFormFileDeleteData = model.ConvertInputData<FormFileDeleteModel>();
                    inputFormFileDeleteData.CompanyId = tokenData.Company.Id;
                    inputFormFileDeleteData.Name = _formService.Value.GetForm(inputFormFileDeleteData.FormId).Title;
                    model.InputData = inputFormFileDeleteData;
                    _formService.Value.DeleteStoredFile(inputFormFileDeleteData);
                    break;
            }

            return Ok(response);
        }



        /// <summary>
        /// Checks an uploaded image against the logo size limit, then saves it under a new Guid
        /// name. FinancialStatement uploads go to the Logo location and every other name to the
        /// Domino location.
        /// </summary>
        [HttpPost]
        [Route("api/common/postimage")]
        public IHttpActionResult AddImage(UploadFileModel model)
        {
            var location = UplaodLocation.Domino;
            var response = new ReturnModel<string>
            {
                Model = ""
            };
            // The check runs before the location is chosen. A failure returns Model as an empty
            // string together with the error.
            var error = model.ValidateImageFile(SystemConfigs.ValidLogoFileSize);
            if (error != null)
            {
                response.Errors.Add(error);
                return Ok(response);
            }

            switch (model.ControllerName)
            {
                case ControllerName.FinancialStatement:
                    location = UplaodLocation.Logo;
                    break;
            }

            // TryExecute receives the save delegate and a second delegate that yields an empty
            // string as the fallback value for Model.
            response.Model = ExecuteHandler.TryExecute(
                () =>
                {
                    var path = FindPath.FindImageUploadPath(location);
                    // The file name is a fresh Guid string with no extension. UploadImage receives
                    // the raw bytes, the resolved folder and this name, and its return value
                    // becomes Model.
                    var fileName = $"{Guid.NewGuid()}";
                    return FileUtility.UploadImage(model.FileBytes, path,fileName);
                },
                () =>
                {
                    return "";
                });
            return Ok(response);
        }



        /// <summary>
        /// Passes the url from the query straight to FileUtility.Delete and returns whatever it
        /// reports.
        /// </summary>
        [HttpPost]
        [Route("api/common/deleteimage")]
        public IHttpActionResult DeleteImage(string url)
        {
            var response = FileUtility.Delete(url);
            return Ok(response);
        }

        #endregion

        #region get


        /// <summary>
        /// Returns folders and tags for one entity kind. Company id and type are always set from
        /// the caller. The period is set only for the five names listed, and for any other name it
        /// keeps the value bound from the query.
        /// </summary>
        [HttpGet]
        [PermissionRequired]
        [Route("api/common/gettableinfo")]
        public IHttpActionResult GetTableInfo([FromUri] TableInfoFilterModel model)
        {
            var specification = new TableSpecifications();
            var token = GetUserData();
            model.CompanyId = token.Company.Id;
            model.CompanyType = token.Company.CompanyType;
            switch (model.ControllerName)
            {
                case ControllerName.Adjustment:
                case ControllerName.FinancialStatement:
                case ControllerName.DynamicDocument:
                case ControllerName.DynamicTable:
                case ControllerName.ReportTemplate:
                    model.PeriodId = token.Period.Id;
                    break;
            }
            specification.Folders = _folderService.Value.GetSelectList(model);
            specification.Tags = _folderService.Value.GetTags(model);
            return Ok(specification);
        }



        /// <summary>
        /// Saves a group of folders for one entity kind. DynamicTable and DynamicDocument also get
        /// the caller's reference period, which RefreshEntityFolders receives later. For the other
        /// names ReferencePeriodId stays as the client bound it.
        /// </summary>
        [HttpPost]
        [CreatedByInfo]
        [Route("api/common/putfolders")]
        public IHttpActionResult PutFolders([FromBody]FoldersGroupModel model)
        {
            var currentData = GetUserData();
            var response = new CommonResponse();
            switch (model.ControllerName)
            {
                case ControllerName.FinancialStatement:
                case ControllerName.Adjustment:
                case ControllerName.ReportTemplate:
                    model.PeriodId = currentData.Period.Id;
                    break;
                case ControllerName.DynamicTable:
                case ControllerName.DynamicDocument:
                    model.PeriodId = currentData.Period.Id;
                    model.ReferencePeriodId = currentData.Period.ReferencePeriod;
                    break;
            }
            //Validation
            var validationError = _folderService.Value.AreTitlesUnique(model.Folders);
            // Title uniqueness is checked on the submitted folders before anything is saved. A
            // failure stops the whole update.
            if (validationError != null)
            {
                response.Errors.Add(validationError);
                return Ok(response);
            }
            //Update folders
            var updatedFolders = _folderService.Value.UpdateFolders(model);
            // A null or empty result means no folder was updated, so entity folders are not
            // refreshed.
            if (updatedFolders == null || !updatedFolders.Any())
            {
                return Ok(response);
            }

            _folderService.Value.RefreshEntityFolders(updatedFolders, model.ControllerName, model.ReferencePeriodId);
            return Ok(response);
        }


        /// <summary>
        /// Deletes a tag unless it is a default tag or, for adjustments, still attached to one. A
        /// tag that cannot be found returns success with no errors.
        /// </summary>
        [HttpPost]
        [Route("api/common/deletetags")]
        public IHttpActionResult DeleteTags([FromBody]TagDeleteModel model)
        {
            var tokenData = GetUserData();
            var response = new CommonResponse();
            var tag = _folderService.Value.GetTag(model.Id, model.ControllerName, tokenData.Company.Id, tokenData.Company.CompanyType);
            if (tag == null) return Ok(response);
            // A non-null DefaultForCompanyType marks a default tag, and deleting it is refused
            // with CantDeleteDefaultTags.
            if (tag.DefaultForCompanyType != null)
            {
                response.Errors.Add(new ErrorMessage {Code = ErrorCodes.CantDeleteDefaultTags});
                return Ok(response);
            }

            // The attachment check applies only to adjustment tags. Tags of other kinds skip
            // straight to deletion.
            if (model.ControllerName == ControllerName.Adjustment)
            {
                var isTagAttachedErrrorMessage = _adjustmentService.Value.IsTagAttachedToAnyAdjustment(tag.Id, tokenData.Company.Id);
                if (isTagAttachedErrrorMessage != null)
                    response.Errors.Add(isTagAttachedErrrorMessage);
            }

            if (!response.Errors.Any())
            {
                _folderService.Value.DeleteTag(tag);
            }
            return Ok(response);
        }



        /// <summary>
        /// Company, user and period come from the caller. The caller's permissions are loaded by
        /// user name through the token service and attached before the settings are saved.
        /// </summary>
        [HttpPost]
        [Route("api/common/postsetting")]
        public IHttpActionResult SetUserSetting([FromBody] SettingSetModel model)
        {
            var token = GetUserData();
            model.CompanyId = token.Company.Id;
            model.UserId = token.User.UserId;
            model.PeriodId = token.Period.Id;
            model.Permissions = _tokenHandler.Value.GetPermissionsByUser(token.User.UserName);
            var response = _settingService.Value.SetSettings(model);
            return Ok(response);
        }

        /// <summary>
        /// Deletes only the caller's own settings for the listed keys and returns an empty Ok.
        /// </summary>
        [HttpPost]
        [Route("api/common/deletesetting")]
        public IHttpActionResult DeleteSetting([FromBody] CollectionContainerModel<string> model)
        {
            var token = GetUserData();
            _settingService.Value.DeleteUserSettings(token.User.UserId, model.List);
            return Ok();
        }

        /// <summary>
        /// The key decides the scope: a period setting is read for the caller's current period, and
        /// any other key is read for the caller's company.
        /// </summary>
        [HttpGet]
        [Route("api/common/getsetting")]
        public IHttpActionResult GetSetting(string key)
        {
            var token = GetUserData();
            var response = _settingService.Value.IsPeriodSetting(key)
                ? _settingService.Value.GetPeriodSetting(token.Period.Id, key)
                : _settingService.Value.GetCompanySetting(token.Company.Id, key);
            return Ok(response);
        }


        /// <summary>
        /// Only BlockedIpList is filled on the returned configuration model.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.RootAdmin)]
        [Route("api/common/getconfigs")]
        public IHttpActionResult GetSystemSettings()
        {
            var response = new SystemConfigsModel();
            response.BlockedIpList = _commonService.Value.GetBlockedIpList();
            return Ok(response);
        }

        /// <summary>
        /// Only BlockedIpList from the submitted model is saved. The service's response replaces
        /// the empty one.
        /// </summary>
        [HttpPost]
        [PermissionRequired(PermissionType.RootAdmin)]
        [Route("api/common/postconfigs")]
        public IHttpActionResult SetSystemSettings([FromBody] SystemConfigsModel model)
        {
            var response = new CommonResponse();

            response = _commonService.Value.SetBlockedIpList(model.BlockedIpList);
            return Ok(response);
        }

        #endregion


        /// <summary>
        /// ResembleFiltersToSave is applied to the profile before it is saved. When a saved profile
        /// comes back, FillProfile enriches it before it is returned.
        /// </summary>
        [HttpPost]
        [Route("api/common/postsearchprofile")]
        public IHttpActionResult SetSearchProfile(SearchProfile model)
        {
            var token = GetUserData();
            model.ResembleFiltersToSave();
            var response = _settingService.Value.SetSearchProfile(model, token.Company.Id, token.User.UserId);
            if (response.Model != null)
            {
                FillProfile(response.Model);
            }
            return Ok(response);
        }

        /// <summary>
        /// The delete is scoped by the caller's company id as well as the profile id.
        /// </summary>
        [HttpPost]
        [Route("api/common/deletesearchprofile")]
        public IHttpActionResult DeleteSearchProfile([FromBody] IdHolderModel<int> model)
        {
            var tokenData = GetUserData();
            var response = _settingService.Value.DeleteSearchProfile(model.Id, tokenData.Company.Id);
            return Ok(response);
        }

        /// <summary>
        /// Switches the caller's active company and period. The requested period is resolved
        /// against the user's active periods, and the company must be active in that period. The
        /// active period is then stored, and a refreshed token with freshly loaded settings is
        /// returned.
        /// </summary>
        [HttpPost]
        [Route("api/common/postcurrentdata")]
        public IHttpActionResult PostCurrentData([FromBody] ActivePeriod model)
        {
            var token = GetUserData();
            var response = new CommonResponse();
            var userActivePeriods = _userService.Value.GetActivePeriods(token.User.UserId);
            // The resolved id replaces the client's PeriodId before the active-company check, so
            // that check and SetActivePeriod both use the resolved period.
            var periodId = _commonService.Value.GetCurrentPeriodIdForUser(model.CompanyId, model.PeriodId, userActivePeriods);
            model.PeriodId = periodId;

            if (!_companyService.Value.IsCompanyActive(model.CompanyId, model.PeriodId))
            {
                response.Errors.Add(new ErrorMessage() { Code = ErrorCodes.FailToLoginToDisabledCompany });
                return Ok(response);
            }

            // The active period is stored before the token is refreshed. Settings are loaded for
            // the refreshed token's user, company and period, with 0 used when company or period
            // is null.
            _commonService.Value.SetActivePeriod(token.User.UserId, model);
            var refreshToekn = GetRefreshedToken();
            refreshToekn.Settings = _settingService.Value.LoadSettings(refreshToekn.UserData.User.UserId, refreshToekn.UserData.Company?.Id ?? 0, refreshToekn.UserData.Period?.Id ?? 0);
            response.Token = refreshToekn;
            return Ok(response);
        }

        /// <summary>
        /// With DefaultList, options cover every company the user can access, filled with the
        /// user's active periods. Otherwise one company is used, defaulting to the caller's current
        /// company when ActiveCompanyId is 0.
        /// </summary>
        [HttpGet]
        [Route("api/common/getcurrentoptions")]
        public IHttpActionResult GetCurrentOptions([FromUri] PeriodListFilterModel model)
        {
            var token = GetUserData();
            var options = new List<CompanyPeriodOption>();

            if (model.DefaultList)
            {
                var accessibleCompanyIds = _userService.Value.GetAccessibleCompaniesForUser(token.User.UserId);
                var companies = _companyService.Value.GetByIdList<CompanyPeriodOption>(accessibleCompanyIds);
                var userActivePeriods = _userService.Value.GetActivePeriods(token.User.UserId);
                options = _periodService.Value.FillPeriodInfoForCompanyOptions(companies, userActivePeriods);
            }
            else
            {
                if (model.ActiveCompanyId == 0)
                    model.ActiveCompanyId = token.Company.Id;
                // A company outside the user's accessible list yields an empty list, so no period
                // info is filled for it.
                var company =
                    _userService.Value.GetAccessibleCompaniesForUser(token.User.UserId).Contains(model.ActiveCompanyId)
                        ? _companyService.Value.GetByIdList<CompanyPeriodOption>(new List<int> {model.ActiveCompanyId})
                        : new List<CompanyPeriodOption>();
                options = _periodService.Value.FillPeriodInfoForCompanyOptions(company, model);
            }

            return Ok(options);
        }

        /// <summary>
        /// Only AdjustmentItem profiles are changed. Their filters are mapped to
        /// AdjustmentItemSearchProfile, AdjustmentId is cleared, and node entries are added for any
        /// node ids, looked up in the caller's period.
        /// </summary>
        private void FillProfile(SearchProfile profile)
        {
            var token = GetUserData();
            switch (profile.ControllerName)
            {
                case ControllerName.AdjustmentItem:
                    var inputData = _mapper.Map<AdjustmentItemSearchProfile>((AdjustmentItemFilters)profile.Filters);
                    inputData.AdjustmentId = null;
                    // Filters is replaced only when node ids are present. Otherwise the profile
                    // keeps its original filters.
                    if (inputData.NodeIdList != null && inputData.NodeIdList.Any())
                    {
                        // Each entry's Text is the display name followed by the display code in
                        // parentheses. For example, name Cash and code 101 give "Cash (101)".
                        inputData.Nodes = _treeService.Value.GetNodesByIdList(inputData.NodeIdList, token.Period.Id)
                            .Select(a => new NodeTinyModel
                            {
                                Value = a.Id,
                                Code = a.DisplayCode,
                                Text = $"{a.DisplayName} ({a.DisplayCode})"
                            })
                            .ToList();
                        profile.Filters = inputData;
                    }

                    break;
            }
        }



        /// <summary>
        /// Connections are checked first and looked up by company and controller name. Otherwise
        /// the switch picks the service, and any unlisted name returns 0.
        /// </summary>
        [HttpGet]
        [Route("api/common/getlastpriority")]
        public IHttpActionResult GetLastPriority([FromUri]GetLastPriorityModel model)
        {
            var tokenData = GetUserData();
            var response = 0;

            if (model.IsConnection)
            {
                response = _connectionService.Value.GetLastPriority(tokenData.Company.Id, model.ControllerName);
                return Ok(response);
            }

            switch (model.ControllerName)
            {
                case ControllerName.Adjustment:

                    response = _adjustmentService.Value.GetLastPriority(tokenData.Period.Id);
                    break;
                case ControllerName.AdjustmentItem:
                    response = _adjustmentItemService.Value.GetLastPriority(tokenData.Period.Id, model.Id);
                    break;
                case ControllerName.DynamicTable:
                    response = _dynamicTableService.Value.GetLastPriority(tokenData.Period.Id, tokenData.Period.ReferencePeriod);
                    break;
                case ControllerName.DynamicDocument:
                    response = _dynamicDocumentService.Value.GetLastPriority(tokenData.Period.Id, tokenData.Period.ReferencePeriod);
                    break;
                case ControllerName.MappingRule:
                    response = _mappingRuleService.Value.GetLastPriority(model.Id, tokenData.Period.Id);
                    break;
                case ControllerName.ReportTemplate:
                    response = _tableTemplateService.Value.GetLastPriority(tokenData.Period.Id);
                    break;
                // Company and Form both read the form service's last priority, which takes no
                // scope arguments.
                case ControllerName.Company:
                case ControllerName.Form:
                    response = _formService.Value.GetLastPriority();
                    break;
            }

            return Ok(response);
        }



        /// <summary>
        /// Returns an InsufficientInformation response message when the caller has no company or
        /// period, and an empty list for Id 0. Otherwise it forces the search flags to a fixed
        /// shape before loading master branches: no path, no root in the path, no children,
        /// ancestors and descendents included, branches selectable, for display.
        /// </summary>
        [HttpGet]
        [Route("api/common/getnodeselection")]
        public IHttpActionResult NodeSelection([FromUri]SearchTreeViewModel model)
        {
            var tokenData = GetUserData();
            if (tokenData.Company == null || tokenData.Period == null)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }
            var response = new List<TreeBranchModel>();
            if (model.Id == 0)
                return Ok(response);

            model.GeneratePath = false;
            model.PathIncludeRoot = false;
            model.FillChildren = false;
            model.WithAncestors = true;
            model.WithDescendents = true;
            model.CompanyId = tokenData.Company.Id;
            model.CompanyType = tokenData.Company.CompanyType;
            model.BranchSelectable = true;
            model.ToDisplay = true;

            switch (model.ControllerName)
            {
                case ControllerName.DynamicDocument:
                    model.PeriodId = tokenData.Period.Id;
                    break;
                case ControllerName.TableTemplateBuilder:
                    // For TableTemplateBuilder, Period 0 means the current period. Any other value
                    // is resolved to a comparative period of the current one.
                    model.PeriodId = model.Period == 0 ? tokenData.Period.Id : _periodService.Value.GetPeriodComparative(tokenData.Period.Id, model.Period);
                    break;
                default:
                    model.PeriodId = tokenData.Period.Id;
                    break;
            }

            // A resolved period of 0 skips the lookup and returns the empty list.
            if (model.PeriodId != 0)
            {
                response = _treeService.Value.GetMasterBranches<TreeBranchModel>(model);
            }

            return Ok(response);
        }

        /// <summary>
        /// Each branch sets model.PeriodId and loads the consolidated branch for model.Id. Mapping
        /// and TableTemplateBuilder choose the period in their own ways, and every branch returns
        /// directly.
        /// </summary>
        [HttpGet]
        [Route("api/common/getconsolidationbranch")]
        public IHttpActionResult ConsolidationBranch([FromUri]SearchTreeViewModel model)
        {
            var tokenData = GetUserData();
            switch (model.ControllerName)
            {
                case ControllerName.NodeCompanyValue:
                    model.PeriodId = tokenData.Period.Id;
                    var companyBranch = _treeService.Value.GetConsolidateBranch<NodeShowModel>(model.Id, tokenData.Period.Id);
                    return Ok(companyBranch);

                case ControllerName.Mapping:
                    model.PeriodId = tokenData.Period.Id;
                    var mappingBranch = new List<MappingTreeViewModel>();
                    // Destination and NotSpecified read the caller's period. Source reads the
                    // group period of the caller's period, falling back to 0 when the period or
                    // its group period is null. Any other side leaves the branch empty before
                    // decoration.
                    switch (model.MappingSide)
                    {
                        case MappingSide.Destination:
                        case MappingSide.NotSpecified:
                            // Both mapping lookups pass false, true, false as extra arguments,
                            // which the other branches do not pass.
                            mappingBranch = _treeService.Value.GetConsolidateBranch<MappingTreeViewModel>(model.Id, tokenData.Period.Id, false, true, false);
                            break;
                        case MappingSide.Source:
                            var groupPeriod = _periodService.Value.GetPeriod(tokenData.Period.Id)?.GroupPeriod;
                            var groupPeriodId = groupPeriod ?? 0;
                            mappingBranch = _treeService.Value.GetConsolidateBranch<MappingTreeViewModel>(model.Id, groupPeriodId, false, true, false);
                            break;
                    }
                    // The mapping service decorates the loaded nodes using the request model, and
                    // its result replaces the list.
                    mappingBranch = _mappingService.Value.DecorateConsolidationNodes(mappingBranch, model);
                    return Ok(mappingBranch);

                case ControllerName.TableTemplateBuilder:
                    // Period selection here matches NodeSelection: 0 means current, and any other
                    // value is a comparative of the current period.
                    model.PeriodId = model.Period == 0
                        ? tokenData.Period.Id
                        : _periodService.Value.GetPeriodComparative(tokenData.Period.Id, model.Period);
                    var docIcons = _treeService.Value.GetConsolidateBranch<TreeBranchModel>(model.Id, model.PeriodId);
                    return Ok(docIcons);

                default:
                    model.PeriodId = tokenData.Period.Id;
                    var response = _treeService.Value.GetConsolidateBranch<TreeBranchModel>(model.Id, tokenData.Period.Id);
                    return Ok(response);
            }
        }



        /// <summary>
        /// Ownerships for the given company id are read within the caller's period, company and
        /// reference period.
        /// </summary>
        [HttpGet]
        [Route("api/common/getcompanyownership")]
        public IHttpActionResult GetCompanyOwnership(int id)
        {
            var tokenData = GetUserData();
            var response = _ownershipService.Value.GetCompanyOwnerships(tokenData.Period.Id, tokenData.Company.Id, id, tokenData.Period.ReferencePeriod);
            return Ok(response);
        }



        /// <summary>
        /// The formula description is built with the caller's company type, current period and
        /// reference period.
        /// </summary>
        [HttpGet]
        [Route("api/common/getformulatooltip")]
        public IHttpActionResult GetFormulaTooltip([FromUri]FormulaViewModel model)
        {
            var token = GetUserData();
            var response = _treeService.Value.GetNodeFormulaDescription(model.Formula, token.Company.CompanyType, token.Period.Id, token.Period.ReferencePeriod);
            return Ok(response);
        }



        /// <summary>
        /// controllerName arrives as an int and is cast to ControllerName. ReportTemplate and
        /// TableTemplateBuilder get TableSelectList, and every other value, including ints that
        /// match no defined name, gets GetTablesSelectList.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.Consolidate)]
        [Route("api/common/gettablelist")]
        public IHttpActionResult DynamicTable(int controllerName)
        {
            var tokenData = GetUserData();
            var val_controllerName = (ControllerName) controllerName;
            if (val_controllerName == ControllerName.ReportTemplate || val_controllerName == ControllerName.TableTemplateBuilder)
            {
                var res = _dynamicTableService.Value.TableSelectList(tokenData.Period.Id, tokenData.Period.ReferencePeriod);
                return Ok(res);
            }

            var response = _dynamicTableService.Value.GetTablesSelectList(tokenData.Period.Id, tokenData.Period.ReferencePeriod);
            return Ok(response);
        }


        /// <summary>
        /// Company searches are scoped by the reference period and node searches by the current
        /// period. Unsupported names return an empty Ok.
        /// </summary>
        [HttpPost]
        [Route("api/common/postautocomplete")]
        public IHttpActionResult AutoComplete([FromBody]ObjectReceiver model)
        {
            var tokenData = GetUserData();
            switch (model.ControllerName)
            {
                case ControllerName.Company:
                    var companyInputData = model.ConvertInputData<CompanyAutoCompleteModel>();
                    companyInputData.ReferencePeriod = tokenData.Period.ReferencePeriod;
                    var companies = _companyService.Value.GetCompaniesWithSimilarName(companyInputData);
                    return Ok(companies);

                case ControllerName.NodeCompanyValue:
                    var nodeInputData = model.ConvertInputData<NodeAutoCompleteModel>();
                    nodeInputData.PeriodId = tokenData.Period.Id;
                    var nodes = _treeService.Value.GetNodesWithSimilarName(nodeInputData);
                    return Ok(nodes);
            }

            return Ok();
        }


        /// <summary>
        /// A root company filters concepts by its own period id, and any other company by its
        /// reference period.
        /// </summary>
        [HttpGet]
        [Route("api/common/getxbrlconcepts")]
        public IHttpActionResult GetXbrlConcepts([FromUri] SearchingModel model)
        {
            var token = GetUserData();
            var refId = token.Company.IsRoot ? token.Period.Id : token.Period.ReferencePeriod;
            var response = _xbrlService.Value.FilterBy(model, refId);
            return Ok(response);
        }



        /// <summary>
        /// Only TableTemplateBuilder and ReportTemplate get comparative periods of the current
        /// period, with true as the second argument. Other names get an empty list.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.SetCompanyPriod)]
        [Route("api/common/getselectableperiods")]
        public IHttpActionResult GetSelectablePeriods([FromUri]ObjectReceiver model)
        {
            var response = new List<SelectItem>();
            var tokenData = GetUserData();
            switch (model.ControllerName)
            {
                case ControllerName.TableTemplateBuilder:
                case ControllerName.ReportTemplate:
                    var comparativePeriods =
                        _periodService.Value.GetComparativesSelectList(tokenData.Period.Id, true);
                    return Ok(comparativePeriods);
            }
            return Ok(response);
        }


        /// <summary>
        /// Company lists companies for the reference period and caller's company with true as the
        /// first argument. RelationsMap and ConsolidationMap list the caller's group children. Any
        /// other name lists the caller's company first, named with a fixed label appended, followed
        /// by the companies consolidated in the current period.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.ViewUsers)]
        [Route("api/common/getcompanylist")]
        public IHttpActionResult GetCompanyList([FromUri]ControlNameHolder model)
        {
            var tokenData = GetUserData();
            var response = new List<SelectItem>();
            switch (model.ControllerName)
            {

                case ControllerName.Company:
                    response = _companyService.Value.GetSelectList(true, tokenData.Period.ReferencePeriod, tokenData.Company.Id);
                    break;

                case ControllerName.RelationsMap:
                case ControllerName.ConsolidationMap:
                    response = _companyService.Value.GetGroupChildren<SelectItem>(tokenData.Company.Id, tokenData.Period.ReferencePeriod);
                    break;
                default:
                    response = new List<SelectItem>()
                    {
                        new SelectItem
                        {
                            Text = $"{tokenData.Company.Name} (گروه جاری)",
                            Value = tokenData.Company.Id
                        }
                    };
                    response.AddRange(_periodService.Value.GetConsolidatedCompanies(tokenData.Period.Id));
                    break;
            }
            return Ok(response);
        }


        /// <summary>
        /// User lists all users. Company lists users authorized for model.CompanyId as the client
        /// sent it. AlertTemplate lists users authorized for the caller's company. Any other name
        /// returns an empty list.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.ViewCompanies)]
        [Route("api/common/getuserslist")]
        public IHttpActionResult GetUsersList([FromUri]GetUserListInput model)
        {
            var tokenData = GetUserData();
            switch (model.ControllerName)
            {
                case ControllerName.User:
                    var users = _userService.Value.GetUsers<UserWithCompanyIdSelectItem>();
                    return Ok(users);
                case ControllerName.Company:
                    var companyUsers = _userService.Value.GetAuthorizedUsersList<UserViewModel>(model.CompanyId);
                    return Ok(companyUsers);
                case ControllerName.AlertTemplate:
                    var docmentUsers = _userService.Value.GetAuthorizedUsersList<CommonSelectItem<string>>(tokenData.Company.Id);
                    return Ok(docmentUsers);
                default:
                    return Ok(new List<SelectItem>());
            }
        }


        /// <summary>
        /// Only Mapping returns balance sheets of the current period. Other names get an empty
        /// list.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.ViewConsolidationTrees)]
        [Route("api/common/getbalancesheetlist")]
        public IHttpActionResult GetBalanceSheetList([FromUri]ControlNameHolder model)
        {
            var tokenData = GetUserData();
            switch (model.ControllerName)
            {
                //For Consolidation Maps
                case ControllerName.Mapping:
                    var balanceSheetList = _balanceSheetService.Value.GetSelectList(tokenData.Period.Id);
                    return Ok(balanceSheetList);

                default:
                    return Ok(new List<SelectItem>());
            }
        }




        /// <summary>
        /// Period lists periods of the caller's company. DynamicDocument lists
        /// PeriodsForAggregationDocument for the caller's company. Other names get an empty list.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.SetCompanyPriod)]
        [Route("api/common/getperiodlist")]
        public IHttpActionResult GetPeriodList([FromUri]ControlNameHolder model)
        {
            var tokenData = GetUserData();
            switch (model.ControllerName)
            {
                case ControllerName.Period:
                    var periodList = _periodService.Value.GetSelectList(tokenData.Company.Id);
                    return Ok(periodList);
                case ControllerName.DynamicDocument:
                    var periods = _dynamicDocumentService.Value.PeriodsForAggregationDocument(GetUserData().Company.Id);
                    return Ok(periods);
                default:
                    return Ok(new List<SelectItem>());
            }
        }


        /// <summary>
        /// Every branch filters by the caller's company and period and differs only in the tree
        /// types and filters it sets, and in the select item type it asks for.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.ViewMappings)]
        [Route("api/common/getmappingtreelist")]
        public IHttpActionResult MappingTreeList([FromUri]GetMappingTreeListModel model)
        {
            var tokenData = GetUserData();
            var treeRootFilterModel = new TreeRootFilterModel
            {
                CompanyId = tokenData.Company.Id,
                PeriodId = tokenData.Period.Id
            };
            switch (model.ControllerName)
            {
                //For Balance Sheet List
                case ControllerName.BalanceSheet:
                    treeRootFilterModel.TreeTypes = new List<TreeType> { TreeType.Reporting };
                    var response = _treeService.Value.AvailableTreeRoots<FiscalSelectItem>(treeRootFilterModel);
                    return Ok(response);

                //For Consolidation Maps
                case ControllerName.Mapping:
                    // Cumulative mappings list Reporting roots only. Any other mapping type lists
                    // inherited Reporting, Fundamental and Ownership roots, ordered by TreeType.
                    if (model.MappingType == MappingType.Cumulative)
                    {
                        treeRootFilterModel.TreeTypes = new List<TreeType> { TreeType.Reporting };
                        var cumulativeResponse = _treeService.Value.AvailableTreeRoots<FiscalSelectItem>(treeRootFilterModel);
                        return Ok(cumulativeResponse);
                    }
                    treeRootFilterModel.JustInherited = true;
                    treeRootFilterModel.TreeTypes = new List<TreeType> { TreeType.Reporting, TreeType.Fundamental, TreeType.Ownership };
                    var mixedMapping = _treeService.Value.AvailableTreeRoots<GeneralTreeSelectList>(treeRootFilterModel);
                    var mixedResponse = mixedMapping.OrderBy(a => a.TreeType).ToList();
                    return Ok(mixedResponse);

                case ControllerName.ReportTemplate:
                case ControllerName.FinancialStatement:
                    treeRootFilterModel.TreeTypes = new List<TreeType> { TreeType.Reporting };
                    var reportTemplateResponse = _treeService.Value.AvailableTreeRoots<SelectItem>(treeRootFilterModel);
                    return Ok(reportTemplateResponse);
                case ControllerName.DynamicDocument:
                    // DynamicDocument sets no tree types. It filters by column and row output
                    // assignment types and by status and change amount value types instead.
                    treeRootFilterModel.AssignmentTypes = new List<AssignmentType>() { AssignmentType.ColumnOutput, AssignmentType.RowOutput };
                    treeRootFilterModel.ValueTypes = new List<Domino.CommonResource.Enums.ValueType>()
                    {
                        Domino.CommonResource.Enums.ValueType.StatuesAmount,
                        Domino.CommonResource.Enums.ValueType.ChangeAmount,
                    };
                    var docMapping = _treeService.Value.AvailableTreeRoots<AdjustmentTreeModel>(treeRootFilterModel);
                    return Ok(docMapping);
                default:
                    return Ok(new List<SelectItem>());
            }
        }

        /// <summary>
        /// Starts from seven tree types with no period set. Tree, AdjustmentItem and
        /// DynamicDocument add Reporting and the current period. TableTemplateBuilder adds Generic
        /// and Reporting with a period chosen as in NodeSelection. Other names query without a
        /// period.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.ViewMappings)]
        [Route("api/common/getgeneraltreelist")]
        public IHttpActionResult GeneralTreeList([FromUri]GeneralTreeListFilter model)
        {
            var tokenData = GetUserData();
            var response = new List<GeneralTreeSelectList>();
            var treeRootFilterModel = new TreeRootFilterModel
            {
                CompanyId = tokenData.Company.Id,
                TreeTypes = new List<TreeType> { TreeType.Financial, TreeType.Bipoints, TreeType.Concatenated, TreeType.Fundamental, TreeType.Statistical, TreeType.Ownership, TreeType.Custom }
            };
            switch (model.ControllerName)
            {
                case ControllerName.Tree:
                case ControllerName.AdjustmentItem:
                case ControllerName.DynamicDocument:
                    treeRootFilterModel.TreeTypes.Add(TreeType.Reporting);
                    treeRootFilterModel.PeriodId = tokenData.Period.Id;
                    break;
                case ControllerName.TableTemplateBuilder:
                    treeRootFilterModel.TreeTypes.Add(TreeType.Generic);
                    treeRootFilterModel.TreeTypes.Add(TreeType.Reporting);
                    treeRootFilterModel.PeriodId = model.Period == 0 ? tokenData.Period.Id : _periodService.Value.GetPeriodComparative(tokenData.Period.Id, model.Period);
                    break;
            }
            response.AddRange(_treeService.Value.AvailableTreeRoots<GeneralTreeSelectList>(treeRootFilterModel));
            return Ok(response);
        }



        /// <summary>
        /// Checks name, code or title uniqueness for the entity kind named by ControllerName.
        /// Unlisted names return false.
        /// </summary>
        [HttpPost]
        [Route("api/common/postisunique")]
        public IHttpActionResult IsUnique([FromBody]UniquenessCheckModel model)
        {
            var tokenData = GetUserData();
            model.CompanyId = tokenData.Company.Id;
            // Period and reference period fall back to 0 when the caller has no current period, so
            // kinds that are not scoped by period still work.
            model.PeriodId = tokenData.Period?.Id ?? 0;
            model.ReferencePeriodId = tokenData.Period?.ReferencePeriod ?? 0;
            var isUnique = false;
            switch (model.ControllerName)
            {
                case ControllerName.Access:
                    var accessInputData = model.GetPropertyUniquenessCheckModel();
                    // Access, Company, Period and User checks ignore the caller's period. The
                    // other kinds pass model.PeriodId, and DynamicDocument and DynamicTable also
                    // pass the reference period.
                    isUnique = _accessService.Value.IsAccessNameUnique(accessInputData.GetIntId(),
                        accessInputData.GetStringValue());
                    break;

                case ControllerName.Adjustment:
                    var adjustmentInputData = model.GetPropertyUniquenessCheckModel();
                    isUnique = _adjustmentService.Value.CheckAdjustmentUniqueness(adjustmentInputData, model.PeriodId);
                    break;
                case ControllerName.AdjustmentItem:
                    var adjustmentItemInputData = model.GetAdjustmentItemUniquenessCheckModel();
                    isUnique = _adjustmentItemService.Value.IsAdjustmentItemCodeUnique(model.PeriodId, adjustmentItemInputData.GetIntId(), adjustmentItemInputData.AdjustmentId, adjustmentItemInputData.GetIntValue());
                    break;
                case ControllerName.BalanceSheet:
                    var balSheetInputData = model.GetPropertyUniquenessCheckModel();
                    isUnique = _balanceSheetService.Value.IsBalanceSheetNameUnique(model.PeriodId, balSheetInputData.GetIntId(), balSheetInputData.GetStringValue());
                    break;
                case ControllerName.Company:
                    var companyInputData = model.GetPropertyUniquenessCheckModel();
                    isUnique = _companyService.Value.CheckCompanyUniqueness(companyInputData);
                    break;

                case ControllerName.DynamicDocument:
                    var docInputData = model.GetPropertyUniquenessCheckModel();
                    isUnique = _dynamicDocumentService.Value.CheckDynamicDocumentUniqueness(docInputData, model.PeriodId, model.ReferencePeriodId);
                    break;

                case ControllerName.DynamicTable:
                    var tableConditionInputData = model.GetPropertyUniquenessCheckModel();
                    isUnique = _dynamicTableService.Value.IsTableNameUnique(model.PeriodId, model.ReferencePeriodId, tableConditionInputData.GetStringId(), tableConditionInputData.GetStringValue());
                    break;
                case ControllerName.FinancialStatement:
                    var fiscalInputData = model.GetPropertyUniquenessCheckModel();
                    isUnique = _financialStatementService.Value.IsFinancialStatementTitleUnique(model.PeriodId, fiscalInputData.GetIntId(), fiscalInputData.GetStringValue());
                    break;

                case ControllerName.NodeCompanyValue:
                    var nodeInputData = model.GetPropertyUniquenessCheckModel();
                    isUnique = _treeService.Value.IsNodeCodeUnique(model.PeriodId, nodeInputData.GetIntId(), nodeInputData.GetStringValue());
                    break;

                case ControllerName.Period:
                    var periodInputData = model.GetPeriodUniquenessCheckModel();
                    isUnique = _periodService.Value.IsPeriodUnique(periodInputData);
                    break;
                case ControllerName.ReportTemplate:
                    var repportTemplateInputData = model.GetPropertyUniquenessCheckModel();
                    isUnique = _tableTemplateService.Value.IsTableTemplateTitleUnique(model.PeriodId, repportTemplateInputData.GetIntId(), repportTemplateInputData.GetStringValue());
                    break;

                case ControllerName.Tree:
                    var treeInputData = model.GetPropertyUniquenessCheckModel();
                    isUnique = _treeService.Value.IsTreeNameUnique(model.PeriodId, treeInputData.GetIntId(), treeInputData.GetStringValue());
                    break;

                case ControllerName.User:
                    var userInputData = model.GetPropertyUniquenessCheckModel();
                    isUnique = _userService.Value.IsUserNameUnique(userInputData.GetStringId(), userInputData.GetStringValue());
                    break;
            }
            return Ok(isUnique);
        }

        /// <summary>
        /// DynamicDocument is validated only when IsCondition is true and otherwise stays false.
        /// MappingRule uses the rule translator, and any other name returns false.
        /// </summary>
        [HttpPost]
        [Route("api/common/postisvalidexpression")]
        public IHttpActionResult IsValidExpression(ExpressionValidatingModel model)
        {
            var isValid = false;
            switch (model.ControllerName)
            {
                case ControllerName.DynamicDocument:
                    if (model.IsCondition)
                    {
                        isValid = _conditionTranslator.Value.IsValidAggregation(model.Data);
                    }
                    break;
                case ControllerName.MappingRule:
                    isValid = _ruleTranslator.Value.IsValidAggregation(model.Data);
                    break;
            }
            return Ok(isValid);
        }



        /// <summary>
        /// For AdjustmentItem, Tree and NodeCompanyValue, the second argument of IsValidFormula is
        /// true only when the caller's company type is Real. DynamicDocument uses the dynamic items
        /// check, and other names return false.
        /// </summary>
        [HttpPost]
        [Route("api/common/postisValidFormula")]
        public IHttpActionResult IsValidFormula(FormulaViewModel model)
        {
            var isValid = false;
            switch (model.ControllerName)
            {
                case ControllerName.AdjustmentItem:
                case ControllerName.Tree:
                case ControllerName.NodeCompanyValue:
                    isValid = FormulaValidator.IsValidFormula(model.Formula, GetUserData().Company.CompanyType == CompanyType.Real);
                    break;
                case ControllerName.DynamicDocument:
                    isValid = FormulaValidator.IsValidFormulaForDynamicItems(model.Formula);
                    break;
            }

            return Ok(isValid);
        }


        /// <summary>
        /// Only reads data despite the POST verb. Locked table templates are returned for the
        /// caller's period and user, and other names get an empty list.
        /// </summary>
        [HttpPost]
        [Route("api/common/getlockedlist")]
        public IHttpActionResult LockedList([FromBody]LockCheckModel<int> model)
        {
            var tokenData = GetUserData();
            var response = new List<LockStateModel>();
            switch (model.ControllerName)
            {
                case ControllerName.ReportTemplate:
                case ControllerName.TableTemplateBuilder:
                    response = _tableTemplateService.Value.GetLockedTableTemplates(tokenData.Period.Id, tokenData.User.UserId);
                    break;
            }
            return Ok(response);
        }
    }
}
