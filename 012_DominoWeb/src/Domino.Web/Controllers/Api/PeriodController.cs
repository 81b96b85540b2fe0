/*
 * Serves the HTTP API for accounting periods: listing and summarising them, creating, copying and
 * editing them, changing their submit, close and archive states, and deleting them. Most actions
 * first read the caller's session data through GetUserData and write its company, user and period
 * values onto the incoming model, so client-supplied values for those fields are replaced. The
 * real work is done by lazily resolved services. Results go back in a response model whose Errors,
 * Warnings and Models lists carry the outcome, so a failed validation still returns 200 OK with
 * its errors filled in. When the changed period is the caller's current period, a refreshed token
 * is attached. Several actions also call SetRefreshSignalByPeriodChange, and some write history
 * rows before committing the unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Domino.Security.Filters;
using Domino.Utility.Helper;
using Domino.CommonResource.Constants;
using Domino.ViewModels;
using Domino.Web.Filters;
using Domino.Web.Controllers.ControllersBase;
using Domino.DataLayer.Contracts;
using Domino.ServiceLayer;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Security.Handler;
using System.Threading.Tasks;
using AutoMapper;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// These class-level attributes apply to every action below, in addition to each action's own
    /// PermissionRequired attribute. GetCopyDependencies and GetSavedMagazines have no
    /// PermissionRequired attribute of their own.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class PeriodController : ApiControllerBase
    {
        /// <summary>
        /// Commit is called explicitly only in Post, PutSubmit and PutClosed; the other actions do
        /// not call it here.
        /// </summary>
        private readonly IUnitOfWork _uow;

        /// <summary>
        /// Each service is wrapped in Lazy, so it is resolved only when an action first reads
        /// Value, and a request builds only the services it touches.
        /// </summary>
        private readonly Lazy<ITreeService> _treeService;
        private readonly Lazy<IUserService> _userService;
        private readonly Lazy<IPeriodService> _periodService;
        private readonly Lazy<IHistoryService> _historyService;
        private readonly Lazy<IMappingService> _mappingService;
        private readonly Lazy<IAdjustmentService> _adjustmentService;
        private readonly Lazy<IDynamicDocumentService> _dynamicDocumentService;
        private readonly Lazy<IFinancialStatementService> _financialStatementService;
        private readonly Lazy<IDynamicTableService> _dynamicTableService;
        private readonly Lazy<INodeService> _nodeService;
        private readonly Lazy<IWorkflowService> _workflowService;
        private readonly Lazy<ISettingService> _settingService;
        private readonly Lazy<ICompanyService> _companyService;
        private readonly Lazy<IReportGeneratorService> _reportGeneratorService;

        /// <summary>
        /// commonService, tokenHandler and mapper go to the base class and are not stored in this
        /// class.
        /// </summary>
        public PeriodController(IUnitOfWork uow, Lazy<IUserService> userService, Lazy<IPeriodService> periodService, Lazy<IHistoryService> historyService, Lazy<ITreeService> treeService, Lazy<IMappingService> mappingService, Lazy<IAdjustmentService> adjustmentService, Lazy<IDynamicDocumentService> dynamicDocumentService, Lazy<IFinancialStatementService> financialStatementService, Lazy<IDynamicTableService> dynamicTableService, Lazy<ICommonService> commonService, Lazy<INodeService> nodeService, Lazy<IWorkflowService> workflowService, Lazy<ISettingService> settingService, Lazy<ICompanyService> companyService, Lazy<ITokenService> tokenHandler, Lazy<IReportGeneratorService> reportGeneratorService, IMapper mapper)
            : base(commonService, tokenHandler, mapper)
        {
            _uow = uow;
            _treeService = treeService;
            _userService = userService;
            _periodService = periodService;
            _historyService = historyService;
            _mappingService = mappingService;
            _adjustmentService = adjustmentService;
            _dynamicDocumentService = dynamicDocumentService;
            _financialStatementService = financialStatementService;
            _dynamicTableService = dynamicTableService;
            _nodeService = nodeService;
            _workflowService = workflowService;
            _settingService = settingService;
            _companyService = companyService;
            _reportGeneratorService = reportGeneratorService;
        }

        #region HttpGet
        /// <summary>
        /// Returns a filtered period listing for the session company.
        /// </summary>
        [HttpGet, PermissionRequired(PermissionType.ViewPeriodSummary), Route("api/period/filterby")]
        public IHttpActionResult FilterBy([FromUri] PeriodFilterModel model)
        {
            var currentData = GetUserData();

            // A model that binds to null and a missing SortProperty both fail here, before any
            // service call; the null-conditional operator keeps the null case from throwing.
            if (string.IsNullOrEmpty(model?.SortProperty))
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            // Any CompanyId sent by the client is overwritten, so the filter always runs against
            // the session company.
            model.CompanyId = currentData.Company.Id;
            var result = _periodService.Value.FilterBy(model);

            // The RAFT request header is echoed back in result.Aft; when the header repeats, only
            // its first value is used.
            if (Request.Headers.Contains("RAFT"))
            {
                result.Aft = Request.Headers.GetValues("RAFT").FirstOrDefault();
            }
            return Ok(result);
        }

        /// <summary>
        /// Fills the model with the session's company and period context and returns the selectable
        /// parent periods.
        /// </summary>
        [HttpGet, PermissionRequired(PermissionType.CopyPeriod), Route("api/period/getparentperiodlist")]
        public IHttpActionResult GetParentPeriodList([FromUri] GetParentPeriodsModel model)
        {
            var currentData = GetUserData();

            model.CompanyId = currentData.Company.Id;
            model.IsRoot = currentData.Company.IsRoot;
            // A company with no RootId is sent as 0.
            model.RootId = currentData.Company.RootId ?? 0;
            // With no current period in the session, ReferencePeriod is left null instead of
            // throwing.
            model.ReferencePeriod = currentData.Period?.ReferencePeriod;

            List<PeriodSelectItem> periods = _periodService.Value.GetParentPeriodSelectList(model);

            return Ok(periods);
        }

        [HttpGet, PermissionRequired(PermissionType.SetComparatives), Route("api/period/getforcomparatives")]
        public IHttpActionResult GetForComparatives(int id)
        {
            // An id of 0 is treated as missing and is rejected before any user data or service
            // call.
            if (id == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            var currentData = GetUserData();

            var model = _periodService.Value.GetPeriodToSetComparatives(id, currentData.Company.Id);
            return Ok(model);
        }

        /// <summary>
        /// Builds the dependency summary of a period. The period service supplies the base items
        /// for the company type, three document and table counts are appended to them, and
        /// PeriodSummery.GetDependencies turns the combined list into PeriodDependency entries.
        /// </summary>
        [HttpGet, PermissionRequired(PermissionType.ViewPeriodSummary), Route("api/period/getperiodsummary")]
        public IHttpActionResult PeriodSummary(int id)
        {
            var currentData = GetUserData();

            if (id == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            var companyType = currentData.Company.CompanyType;

            List<SelectItem> items = _periodService.Value.GetPeriodSummary(id, currentData.Company.CompanyType);

            // The reference period id is looked up once and passed to all three counters below.
            var referencePeriodId = _periodService.Value.GetReferencePeriodId(id);

            items.Add(_dynamicDocumentService.Value.NumberOfDocumentsInPeriod(id, referencePeriodId));
            items.Add(_dynamicTableService.Value.NumberOfTablesInPeriod(id, referencePeriodId));
            items.Add(_dynamicTableService.Value.NumberOfTablesWithDataInPeriod(id, referencePeriodId));

            List<PeriodDependency> dependencies = PeriodSummery.GetDependencies(items, companyType);

            return Ok(dependencies);
        }

        [HttpGet, Route("api/period/getcopydependancies")]
        public IHttpActionResult GetCopyDependencies(int id)
        {
            var currentData = GetUserData();

            // Combines the dependency options for the company type and root flag with the periods
            // this period can be copied into.
            var viewModel = new CopyPeriodRequirements
            {
                Dependancies = PeriodCopy.GetPeriodCopyDependency(currentData.Company.CompanyType, currentData.Company.IsRoot),
                DestinationPeriods = _periodService.Value.DestinationPeriodsForCopy(id, currentData.Company.Id)
            };

            // For an operating company with mapping turned off, RemoveAll edits the dependency
            // list that was just built, so those ids are never offered to the client.
            if (currentData.Company.CompanyType == CompanyType.OperatingCompany && !currentData.Company.MappingEnabled)
            {
                List<int> mappingRelatedItems = new List<int> { 1, 2, 4, 8 };   //SourceChartOfAccountsSheet, SourceChartOfAccountsMap, TreesWithMapping, TreesWithoutMapping
                viewModel.Dependancies.RemoveAll(a => mappingRelatedItems.Contains(a.Id));
            }

            return Ok(viewModel);
        }

        [HttpGet, Route("api/period/getsavedmagazines")]
        public IHttpActionResult GetSavedMagazines(int id)
        {
            // Rejects an id of 0; otherwise the id goes to the statement service unchanged,
            // without reading session data.
            if (id == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            var result = _financialStatementService.Value.GetStatementSavedVersionSelectList(id);
            return Ok(result);
        }

        [HttpGet, PermissionRequired(PermissionType.ViewPeriodHistory), Route("api/period/gethistory")]
        public IHttpActionResult GetHistory(int id)
        {
            // The id is passed through with no zero check, unlike most other actions.
            return Ok(_historyService.Value.GetPeriodHistory(id));
        }

        #endregion

        #region HttpPost
        /// <summary>
        /// Creates a period in this order: validate, create, write the initial history rows, copy
        /// root or reference data, set a refresh signal when this is the first period, then commit.
        /// </summary>
        [HttpPost, CreatedByInfo, PermissionRequired(PermissionType.CreateSubPeriod, PermissionType.CreateRootPeriod), Route("api/period/post")]
        public IHttpActionResult Post([FromBody] PeriodAddModel model)
        {
            var currentData = GetUserData();

            model.CompanyId = currentData.Company.Id;
            model.UserId = currentData.User.UserId;
            model.IsRootCompany = currentData.Company.IsRoot;

            ResponseModel<PeriodViewModel> response = new ResponseModel<PeriodViewModel>();

            var errors = _periodService.Value.ValidateBeforeCreate(model);

            // Both a null result and an empty error list count as valid; any errors stop the
            // action before anything is created.
            if (errors != null && errors.Any())
            {
                response.Errors.AddRange(errors);
                return Ok(response);
            }

            response.Models.Add(_periodService.Value.Create(model));
            // item is the period just created; its Id, Title and ReferencePeriod drive the steps
            // that follow.
            var item = response.Models.FirstOrDefault();
            model.Title = item.Title;

            // A new period is recorded as open (closed = false) and NotSubmitted in its history.
            AddClosedStateHistory(item.Id, false);
            AddSubmitStateHistory(item.Id, SubmitState.NotSubmitted);

            // A root company copies root-company data into the new period. A non-root company
            // instead copies reference trees after InitializeTreeSetting, so only one of the two
            // copy paths runs.
            if (model.IsRootCompany)
            {
                _companyService.Value.CopyRootCompany(model.CompanyId, item.Id);
            }

            _treeService.Value.InitializeTreeSetting(item.Id, model.IsRootCompany, item.ReferencePeriod);

            if (!model.IsRootCompany)
            {
                _treeService.Value.CopyPeriodReferenceTrees(item.Id, model.CompanyId, model.UserId);
            }

            // A count of exactly 1 after creation means this is the only period for
            // CreatedByCategoryId. Only then are a fresh token and a refresh signal (with true)
            // issued.
            int periodCount = _periodService.Value.PeriodCount(model.CreatedByCategoryId);

            if (periodCount == 1)
            {
                response.Token = GetRefreshedToken();

                _userService.Value.SetRefreshSignalByPeriodChange(item.Id, model.CreatedByCategoryId, currentData.User.UserId, true);
            }

            // Commit runs only after every earlier step has returned, so an exception above skips
            // it.
            _uow.Commit();

            return Ok(response);
        }

        /// <summary>
        /// Copies a period through the workflow service, then looks up the titles of the source and
        /// destination periods.
        /// </summary>
        [HttpPost, PermissionRequired(PermissionType.CopyPeriod), Route("api/period/postcopy")]
        [CreatedByInfo]
        public async Task<IHttpActionResult> Copy([FromBody] PeriodCopyModel model)
        {
            var currentData = GetUserData();

            model.CompanyId = currentData.Company.Id;
            model.CompanyType = currentData.Company.CompanyType;
            model.UserId = currentData.User.UserId;
            model.IsRootCompany = currentData.Company.IsRoot;

            ResponseModel<PeriodViewModel> response = await _workflowService.Value.CopyPeriodAsync(model);

            // A null DestinationPeriodId becomes 0 for the lookup list. In the name match below,
            // comparing an int Id with a null int? is false, so DestinationPeriodName ends up
            // null.
            List<int> periodList = new List<int> { model.BasePeriodId, (model.DestinationPeriodId ?? 0) };
            List<Period> basePeriods = await _periodService.Value.GetPeriodListAsync(periodList);

            model.SourcePeriodName = basePeriods.FirstOrDefault(a => a.Id == model.BasePeriodId)?.Title;
            model.DestinationPeriodName = basePeriods.FirstOrDefault(a => a.Id == model.DestinationPeriodId)?.Title;

            // A token is refreshed only for an explicit copy whose destination is the caller's
            // current period.
            if (model.PeriodCopyType == PeriodCopyType.Explicit && model.DestinationPeriodId == currentData.Period.Id)
            {
                response.Token = GetRefreshedToken();
            }

            return Ok(response);
        }

        [HttpPost, PermissionRequired(PermissionType.UpdatePeriodSetting), Route("api/period/put")]
        public IHttpActionResult Put([FromBody] PeriodViewModel model)
        {
            ResponseModel<PeriodViewModel> response = new ResponseModel<PeriodViewModel>();
            var currentData = GetUserData();

            // ValidateBeforeUpdate returns one error or null; any non-null result is returned
            // without updating.
            var serviceResult = _periodService.Value.ValidateBeforeUpdate(model);

            if (serviceResult != null)
            {
                response.Errors.Add(serviceResult);
                return Ok(response);
            }

            response.Models.Add(_periodService.Value.Update(model));
            // A token is refreshed only when the edited period is the caller's current one, but
            // the refresh signal is sent for every successful update.
            if ((model.Id == currentData.Period.Id))
            {
                response.Token = GetRefreshedToken();
            }

            _userService.Value.SetRefreshSignalByPeriodChange(model.Id, model.CreatedByCategoryId, currentData.User.UserId);

            return Ok(response);
        }

        /// <summary>
        /// Updates a period's comparative periods. When codes 1 or 2 are among the changes, it
        /// recalculates the cash-flow nodes, first for the caller's current period and then for
        /// each other period whose node values were refreshed. Any change also deletes custom
        /// report info.
        /// </summary>
        [HttpPost, PermissionRequired(PermissionType.UpdatePeriodDangerZone), Route("api/period/putcomparatives")]
        public async Task<IHttpActionResult> PutComparatives([FromBody] ComparativePeriodsViewModel model)
        {
            var currentData = GetUserData();

            ResponseModel<PeriodViewModel> response = new ResponseModel<PeriodViewModel>();

            // An id of 0 is rejected before any lookup.
            if (model.Id == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            // The stored period is loaded before UpdateComparatives runs, so its
            // ComparativePeriods still hold the old values that FindChangedComparativePeriods
            // compares against the request.
            var currentPeriod = _periodService.Value.GetPeriod(model.Id);
            model.Title = currentPeriod.Title;

            var validationResult = _periodService.Value.ValidateBeforeUpdateComparatives(model.ComparativePeriods, currentPeriod);

            if (validationResult != null)
            {
                response.Errors.Add(validationResult);

                return Ok(response);
            }

            List<int> changedComparatives = _periodService.Value.FindChangedComparativePeriods(currentPeriod.ComparativePeriods, model.ComparativePeriods);

            response.Models.Add(_periodService.Value.UpdateComparatives(model));

            // Only codes 1 and 2 in the changed list start cash-flow recalculation; other codes
            // lead only to the report cleanup further down.
            bool referencedIsChanged = changedComparatives.Any(a => a == 1);
            bool currentIsChanged = changedComparatives.Any(a => a == 2);

            if (referencedIsChanged || currentIsChanged)
            {
                // Each returned pair holds a node in FirstItem and its tree id in SecondItem, as
                // the grouping and ModifiedNodes assignments below show.
                var updatedCashFlowNodes = _treeService.Value.RecalculateAllCashFlowNodes(model.Id);

                if (updatedCashFlowNodes.Any())
                {
                    var firstItems = updatedCashFlowNodes.Select(a => a.FirstItem).ToList();

                    // This first recalculation targets the caller's current period and company,
                    // and formula keys are built from every updated node.
                    RecalculationModel recalculationModel = new RecalculationModel
                    {
                        PeriodId = currentData.Period.Id,
                        ReferencePeriod = currentData.Period.ReferencePeriod,
                        CompanyId = currentData.Company.Id,
                        CompanyType = currentData.Company.CompanyType,
                        FinalModifiedKeys = await _nodeService.Value.BuildFormulaKeys(currentData.Period.Id, currentData.Company.Id, currentData.Company.CompanyType, firstItems)
                    };

                    // Nodes are grouped by tree. For example, pairs (5, tree 10), (6, tree 10) and
                    // (7, tree 11) give tree 10 with nodes [5, 6] and tree 11 with node [7], each
                    // as a CashFlow TreeRecalculationModel.
                    var nodeGroups = updatedCashFlowNodes.GroupBy(a => a.SecondItem).ToList();
                    foreach (var nodeGroup in nodeGroups)
                    {
                        recalculationModel.TreeRecalculationModels.Add(new TreeRecalculationModel
                        {
                            TreeId = nodeGroup.Key,
                            TreeType = TreeType.CashFlow,
                            ModifiedNodes = nodeGroup.Select(a => a.FirstItem).ToList()
                        });
                    }

                    // The first pass runs once for all trees before the per-period refresh loop
                    // reuses the same model.
                    await _workflowService.Value.CompletionAfterOperation(recalculationModel);

                    foreach (var nodeGroup in nodeGroups)
                    {
                        var nodes = nodeGroup.Select(a => a.FirstItem).ToList();

                        // The result maps a period id (Key) to the node ids refreshed in that
                        // period (Value).
                        var refreshedItems = _treeService.Value.RefreshCashFlowNodeValueInOtherPeriods(nodes, nodeGroup.Key, currentData.Period.Id, currentData.Company.Id, currentData.Company.CompanyType);

                        foreach (var nodesInPeriod in refreshedItems)
                        {
                            // The model is cleared and reused for each period. PeriodId and
                            // ReferencePeriod are reassigned, and that period's keys and nodes are
                            // appended before running the completion.
                            recalculationModel.ClearObject();

                            recalculationModel.PeriodId = nodesInPeriod.Key;
                            recalculationModel.ReferencePeriod = _periodService.Value.GetReferencePeriodId(nodesInPeriod.Key);

                            recalculationModel.FinalModifiedKeys.AddRange(await _nodeService.Value.BuildFormulaKeys(nodesInPeriod.Key, currentData.Company.Id, currentData.Company.CompanyType, nodesInPeriod.Value));

                            // Nodes are appended only when a tree entry with this tree id is
                            // present in the model.
                            var treeItem = recalculationModel.TreeRecalculationModels.FirstOrDefault(a => a.TreeId == nodeGroup.Key);
                            if (treeItem != null)
                            {
                                treeItem.ModifiedNodes.AddRange(nodesInPeriod.Value);
                            }

                            await _workflowService.Value.CompletionAfterOperation(recalculationModel);
                        }
                    }
                }
            }

            // Any changed code, not only 1 or 2, deletes custom report info for the caller's
            // current period.
            if (changedComparatives.Any())
            {
                _reportGeneratorService.Value.DeleteCustomReportInfoForPeriods(currentData.Period.Id, changedComparatives);
            }

            return Ok(response);
        }

        /// <summary>
        /// Changes a period's submit state. For an operating company that submits, it repairs
        /// incomplete mappings first, then validates, records history and commits before refreshing
        /// tokens and signals.
        /// </summary>
        [HttpPost, CreatedByInfo, PermissionRequired(PermissionType.ConsolidatedPeriod, PermissionType.GroupPeriod, PermissionType.OperatingPeriod), Route("api/period/putsubmit")]
        public IHttpActionResult PutSubmit([FromBody] PeriodSubmitModel model)
        {
            ResponseModel<PeriodViewModel> response = new ResponseModel<PeriodViewModel>();
            var currentData = GetUserData();

            // PeriodId is copied from Id, and everything below uses PeriodId.
            model.PeriodId = model.Id;

            if (model.PeriodId == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            model.Name = _periodService.Value.GetPeriod(model.PeriodId).Title;

            // Incomplete branch mappings are fixed before CheckPeriodToChangeSubmitState runs. The
            // tree names are kept in UnmappedTrees, and each tree's Value is passed as its
            // identifier.
            if (model.SubmitState == SubmitState.Submitted && currentData.Company.CompanyType == CompanyType.OperatingCompany)
            {
                List<SelectItem> unmappedTrees = _treeService.Value.GetTreesWithIncompleteMapping(model.PeriodId);

                model.UnmappedTrees = unmappedTrees.Select(a => a.Text).ToList();

                if (unmappedTrees.Any())
                {
                    foreach (var item in unmappedTrees)
                    {
                        _mappingService.Value.FixIncompleteBranchMappings(model.PeriodId, item.Value);
                    }
                }
            }

            // A null result means the state change is allowed; a non-null error returns before
            // anything is saved.
            var result = _periodService.Value.CheckPeriodToChangeSubmitState(model);
            if (result != null)
            {
                response.Errors.Add(result);

                return Ok(response);
            }

            // Trees without a mapping result produce a warning only and do not block the submit.
            if (model.SubmitState == SubmitState.Submitted && currentData.Company.CompanyType == CompanyType.OperatingCompany)
            {
                var result2 = _mappingService.Value.FindTreesWithoutMappingResult(model.PeriodId, currentData.Company.Id);

                if (result2 != null)
                {
                    response.Warnings.Add(result2);
                }
            }

            response.Models.Add(_periodService.Value.ChangeSelfPeriodSubmit(model));

            AddSubmitStateHistory(model.PeriodId, model.SubmitState);

            // The history row is added before Commit, so it is saved together with the state
            // change.
            _uow.Commit();

            // The token refresh and the signal run after Commit.
            if (model.PeriodId == currentData.Period.Id)
            {
                response.Token = GetRefreshedToken();
            }

            _userService.Value.SetRefreshSignalByPeriodChange(model.PeriodId, model.CreatedByCategoryId, currentData.User.UserId);

            return Ok(response);
        }

        /// <summary>
        /// Opens or closes a period: it gathers adjustments with variance when closing, validates,
        /// saves the new state with a history row and commits.
        /// </summary>
        [HttpPost, PermissionRequired(PermissionType.PeriodClosingMode), Route("api/period/putclosed")]
        public IHttpActionResult PutClosed([FromBody] PeriodClosingModel model)
        {
            ResponseModel<PeriodViewModel> response = new ResponseModel<PeriodViewModel>();
            var currentData = GetUserData();

            if ((model.Id == 0))
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            model.Name = _periodService.Value.GetPeriod(model.Id).Title;
            model.CompanyType = currentData.Company.CompanyType;
            model.CompanyId = currentData.Company.Id;

            // The variance lookup runs only when closing; reopening leaves AdjustmentsWithVariance
            // unset for the check.
            if (model.Closed == true)
            {
                model.AdjustmentsWithVariance = _adjustmentService.Value.FindAdjustmentsWithVariance(model.Id);
            }

            var result = _periodService.Value.CheckPeriodToChangeCloseState(model);
            if (result != null)
            {
                response.Errors.Add(result);

                return Ok(response);
            }

            response.Models.Add(_periodService.Value.ChangePeriodClosingState(model));
            // The history row records the requested Closed value and is saved by the Commit that
            // follows.
            AddClosedStateHistory(model.Id, model.Closed);

            _uow.Commit();

            if (model.Id == currentData.Period.Id)
            {
                response.Token = GetRefreshedToken();
            }

            _userService.Value.SetRefreshSignalByPeriodChange(model.Id, model.CompanyId, currentData.User.UserId);

            return Ok(response);
        }

        /// <summary>
        /// Archives a period after CheckPeriodToChangeArchiveState allows it.
        /// </summary>
        [HttpPost, PermissionRequired(PermissionType.ArchivePeriod), Route("api/period/putarchiveperiod")]
        public IHttpActionResult Archive([FromBody] IdNameHolderModel<int> model)
        {
            ResponseModel<PeriodViewModel> response = new ResponseModel<PeriodViewModel>();
            var currentData = GetUserData();

            // A null body and an id of 0 are both rejected before the title lookup.
            if (model == null || model.Id == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            model.Name = _periodService.Value.GetPeriod(model.Id).Title;

            var result = _periodService.Value.CheckPeriodToChangeArchiveState(model.Id);
            if (result != null)
            {
                response.Errors.Add(result);

                return Ok(response);
            }

            response.Models.Add(_periodService.Value.ArchivePeriod(model.Id));
            if (model.Id == currentData.Period.Id)
            {
                response.Token = GetRefreshedToken();
            }

            _userService.Value.SetRefreshSignalByPeriodChange(model.Id, currentData.Company.Id, currentData.User.UserId);

            return Ok(response);
        }

        /// <summary>
        /// Deletes a period either completely or only for the dependency items selected in
        /// model.Items. Cleanup of dynamic tables, documents and comparatives follows the main
        /// delete.
        /// </summary>
        [HttpPost, PermissionRequired(PermissionType.DeletePeriod), Route("api/period/delete")]
        public IHttpActionResult Delete([FromBody] PeriodDeleteModel model)
        {
            PeriodResponseModel response = new PeriodResponseModel();
            var currentData = GetUserData();

            // Negative ids are rejected along with 0.
            if (model.Id <= 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            model.CompanyType = currentData.Company.CompanyType;
            model.CompanyId = currentData.Company.Id;
            model.UserId = currentData.User.UserId;
            // CompleteDelete is derived from the selected items and the company type, and it
            // forces every cleanup step below to run.
            model.CompleteDelete = PeriodSummery.IsCompleteDelete(model.Items, model.CompanyType);

            // The period is read before deletion so its Title and ReferencePeriod stay available
            // to the cleanup calls that run after DeletePeriod.
            Period period = _periodService.Value.GetPeriod(model.Id);
            model.Name = period.Title;
            model.ReferencePeriod = period.ReferencePeriod;

            // A non-null result from CheckPeriodToDelete blocks the delete and comes back in
            // Errors.
            var result = _periodService.Value.CheckPeriodToDelete(model, period);

            if (result != null)
            {
                response.Errors.Add(result);

                return Ok(response);
            }

            // Only a group company's partial delete takes the custom path; complete deletes, and
            // every delete for other company types, call DeletePeriod directly.
            if (model.CompanyType == CompanyType.GroupCompany)
            {
                if (model.CompleteDelete)
                {
                    _periodService.Value.DeletePeriod(model);
                }
                else
                {
                    CustomDeleteGroupPeriod(model);
                }
            }
            else
            {
                _periodService.Value.DeletePeriod(model);
            }

            if (model.CompleteDelete || model.Items.Contains(20) /*Dynamic Tables + Data*/)
            {
                _dynamicTableService.Value.DeletePeriodDataFromTables(model.Id, model.ReferencePeriod);
            }

            if (model.CompleteDelete || model.Items.Contains(21)/*Dynamic Documents*/)
            {
                _dynamicDocumentService.Value.DeleteDocumentsInPeriod(model.Id, model.ReferencePeriod);
            }

            if (model.CompleteDelete || model.Items.Contains(22)/*Dynamic Tables*/)
            {
                _dynamicTableService.Value.DeletePeriodTableSchemes(model.Id, model.ReferencePeriod);
            }

            if (model.CompleteDelete || model.Items.Contains(3)/*Compare FS*/)
            {
                // A non-null result carries a warning in Item1 and affected models in Item2, of
                // which at most the first 23 are returned.
                var refresh = _periodService.Value.DeletePeriodFromComparatives(model.Id, model.CompanyId);

                if (refresh != null)
                {
                    response.Warnings.Add(refresh.Item1);
                    response.Models.AddRange(refresh.Item2.Take(23));
                }
            }

            // The refresh signal is sent, with false, only after a complete delete.
            if (model.CompleteDelete)
            {
                _userService.Value.SetRefreshSignalByPeriodChange(model.Id, model.CompanyId, currentData.User.UserId, false);
            }

            if (currentData.Period.Id == model.Id)
            {
                response.Token = GetRefreshedToken();
            }

            // CompleteDelete is echoed back so the client knows which kind of delete took place.
            response.CompleteDelete = model.CompleteDelete;

            return Ok(response);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes a PeriodClose history row for the session company and user. Post and PutClosed
        /// call it before their Commit.
        /// </summary>
        private void AddClosedStateHistory(int periodId, bool closed)
        {
            var currentData = GetUserData();

            HistoryAddModel historyAdd = new HistoryAddModel(periodId, TableName.Period, currentData.Company.Id, currentData.User.UserId)
            {
                OperationType = OperationType.PeriodClose,
                Closed = closed
            };

            _historyService.Value.Create(historyAdd);
        }

        /// <summary>
        /// Writes a PeriodSubmit history row recording the given submit state. Post and PutSubmit
        /// call it before their Commit.
        /// </summary>
        private void AddSubmitStateHistory(int periodId, SubmitState submitState)
        {
            var currentData = GetUserData();

            HistoryAddModel historyAdd = new HistoryAddModel(periodId, TableName.Period, currentData.Company.Id, currentData.User.UserId)
            {
                OperationType = OperationType.PeriodSubmit,
                SubmitState = submitState
            };

            _historyService.Value.Create(historyAdd);
        }

        /// <summary>
        /// Partially deletes a group-company period and refreshes the data that depends on it. The
        /// two flags below exclude each other: for example, selecting consolidated periods without
        /// adjustments sets only consolidatedPeriodRefresh, while selecting both, or neither, sets
        /// no flag, so only DeletePeriod runs.
        /// </summary>
        private void CustomDeleteGroupPeriod(PeriodDeleteModel model)
        {
            List<PeriodDependency> existanceList = PeriodSummery.GetDependencies(model.Items, model.CompanyType);

            bool consolidatedPeriodRefresh = existanceList.Any(a => a.Code == PeriodSummaryFields.ConsolidatedPeriods) && existanceList.All(a => a.Code != PeriodSummaryFields.Adjustment);

            bool workSheetRefresh = existanceList.All(a => a.Code != PeriodSummaryFields.ConsolidatedPeriods) && existanceList.Any(a => a.Code == PeriodSummaryFields.Adjustment);

            // These empty defaults are what the later calls receive when no consolidated periods
            // are found.
            EffectedItemsContainer effectedItemsContainer = new EffectedItemsContainer();
            List<WorksheetUpdateModel> workSheetsEffectedItems = new List<WorksheetUpdateModel>();
            AdjustmentChangeEffect changeModel = new AdjustmentChangeEffect();

            if (consolidatedPeriodRefresh)
            {
                // Consolidated periods supply the company ids whose affected items are collected
                // with Effective = false.
                List<ConsolidatedPeriod> consolidatedPeriods =
                _periodService.Value.GetConsolidatedPeriods(model.Id);

                if (consolidatedPeriods.Any())
                {
                    List<int> companyIds = consolidatedPeriods.Select(x => x.CompanyId).ToList();

                    changeModel = new AdjustmentChangeEffect
                    {
                        CompanyIdList = companyIds,
                        CompanyType = CompanyType.GroupCompany,
                        PeriodId = model.Id,
                        ReferencePeriod = model.ReferencePeriod,
                        Effective = false
                    };

                    effectedItemsContainer =
                        _adjustmentService.Value.GetGroupEffectedItems(changeModel);
                }
            }

            if (workSheetRefresh)
            {
                if (existanceList.Any(a => a.Code == PeriodSummaryFields.Adjustment))
                {
                    // Worksheet items are gathered before the delete and refreshed after it.
                    workSheetsEffectedItems = _adjustmentService.Value.GetDeleteCalculationInfoForGroup(model.Id, model.CompanyId);
                }
            }

            // Affected items from both branches are collected before DeletePeriod and applied
            // after it.
            _periodService.Value.DeletePeriod(model);

            if (workSheetRefresh)
            {
                workSheetsEffectedItems.ForEach(a =>
                {
                    _treeService.Value.RefreshMappingNodeFlows(a);
                });
            }

            if (consolidatedPeriodRefresh)
            {
                // Effectiveness is changed and worksheet flows are refreshed from the collected
                // container. When no consolidated periods were found, that container is still the
                // empty default.
                _adjustmentService.Value.ChangeEffctiveness(effectedItemsContainer, changeModel);
                _treeService.Value.RefreshWorksheetFlow(effectedItemsContainer.ChangeModels, model.CompanyId, model.Id, model.UserId, model.CompanyType);

                // Auto-adjustment formulas are recalculated with ConsiderConfirmation set, only
                // when no adjustment dependency was selected.
                if (existanceList.All(a => a.Code != PeriodSummaryFields.Adjustment))
                {
                    AdjustmentChangeStateTypeModel changeState = new AdjustmentChangeStateTypeModel
                    {
                        CompanyId = model.CompanyId,
                        CompanyType = CompanyType.GroupCompany,
                        PeriodId = model.Id,
                        ConsiderConfirmation = true
                    };

                    _adjustmentService.Value.RecalculateAutoAdjustmentFormulas(changeState);
                }
            }
        }
        #endregion
    }
}
