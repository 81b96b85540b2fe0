/*
 * Serves the adjustment document endpoints: filtering, create, update, delete, copy, confirmation
 * changes, and the option and select lists the editor needs. Each action reads the session's user
 * data (period, company, user) and writes it onto the incoming model, so the client cannot choose
 * these values, before handing the work to the adjustment services. Create and update rearrange
 * priorities around the change. Delete, copy and confirmation changes build a recalculation model
 * through the node service and finish it through the workflow service. Create, update, delete and
 * copy all end with FillResponseModel, on their error paths as well.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Security.Filters;
using Domino.ServiceLayer;
using Domino.ServiceLayer.Process;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// These class-level filters apply to every action below, in addition to each action's own
    /// attributes.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class AdjustmentDocumentController : ApiControllerBase
    {
        /// <summary>
        /// Each service is wrapped in Lazy, so it is only resolved on its first .Value access; an
        /// action that never touches a service never constructs it.
        /// </summary>
        private readonly Lazy<IMappingService> _mappingService;
        private readonly Lazy<IPeriodService> _periodService;
        private readonly Lazy<ITreeService> _treeService;
        private readonly Lazy<IAdjustmentService> _adjustmentService;
        private readonly Lazy<IAdjustmentItemService> _adjustmentItemService;
        private readonly Lazy<IBalanceSheetService> _balanceSheetService;
        private readonly Lazy<IUserService> _userService;
        private readonly Lazy<ISettingService> _settingService;
        private readonly Lazy<INodeService> _nodeService;
        private readonly Lazy<IWorkflowService> _workflowService;

        /// <summary>
        /// The token handler and mapper go to the base controller; the remaining services are only
        /// stored here.
        /// </summary>
        public AdjustmentDocumentController(Lazy<IMappingService> mappingService,
            Lazy<IPeriodService> periodService,
            Lazy<ITreeService> treeService,
            Lazy<IAdjustmentService> adjustmentService,
            Lazy<IBalanceSheetService> balanceSheetService,
            Lazy<IUserService> userService,
            Lazy<ISettingService> settingService,
            Lazy<INodeService> nodeService,
            Lazy<IWorkflowService> workflowService,
            Lazy<Security.Handler.ITokenService> tokenHandler,
            Lazy<IAdjustmentItemService> adjustmentItemService, IMapper mapper) : base(tokenHandler, mapper)
        {
            _mappingService = mappingService;
            _periodService = periodService;
            _treeService = treeService;
            _adjustmentService = adjustmentService;
            _balanceSheetService = balanceSheetService;
            _userService = userService;
            _settingService = settingService;
            _nodeService = nodeService;
            _workflowService = workflowService;
            _adjustmentItemService = adjustmentItemService;
        }

        /// <summary>
        /// Returns a filtered page of adjustments for the session's period and company, with
        /// optional search profiles and a warning while consolidation runs.
        /// </summary>
        [HttpGet]
        [PermissionRequired]
        [Route("api/adjustmentdocument/filterby")]
        public IHttpActionResult FilterBy([FromUri] AdjustmentFilterModel model)
        {
            var userData = GetUserData();

            // A null model also ends here, because model?.SortProperty yields null and
            // IsNullOrEmpty(null) is true; a missing session period gives the same
            // insufficient-information response.
            if (string.IsNullOrEmpty(model?.SortProperty) || GetUserData().Period == null)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            // Whatever the client sent for period, company type and company id is replaced with
            // the session values before filtering.
            model.PeriodId = userData.Period.Id;
            model.CompanyType = userData.Company.CompanyType;
            model.CurrentCompanyId = userData.Company.Id;

            // new int() is 0, so this applies only to a positive TreeId; when that tree's currency
            // type is Negligible, the filter is forced to the Main amount type regardless of the
            // requested one.
            if (model.TreeId != null && model.TreeId > new int() &&
                _treeService.Value.GetTree<TreeViewModel>(model.TreeId.Value, model.PeriodId).CurrencyType ==
                CurrencyType.Negligible)
            {
                model.AmountType = AmountType.Main;
            }

            var result = _adjustmentService.Value.FilterBy(model);

            // Search profiles cost an extra lookup and are loaded only when the client asks for
            // them.
            if (model.ProfileIncluded)
            {
                result.SearchProfiles =
                    _settingService.Value.GetSearchProfiles(ControllerName.AdjustmentDocument, userData.Company.Id);
            }

            // A running consolidation does not block the read; the result is still returned, with
            // a ConsolidationIsInProgress warning appended.
            if (ProcessInfoProvider.HaveConsolidationProcess(userData.Period.Id))
            {
                result.Warnings.Add(new ErrorMessage() { Code = ErrorCodes.ConsolidationIsInProgress });
            }

            return Ok(result);
        }

        /// <summary>
        /// Creates an adjustment. The session period's dates and reference period are copied onto
        /// the model so validation and creation see the active period.
        /// </summary>
        [HttpPost]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [PermissionRequired]
        [CreatedByInfo]
        [Route("api/adjustmentdocument/post")]
        public IHttpActionResult Post([FromBody] AdjustmentAddModel model)
        {
            var userData = GetUserData();
            var response = new ResponseWithPriorityModel<AdjustmentViewModel>();
            model.PeriodId = userData.Period.Id;
            model.ReferencePeriod = userData.Period.ReferencePeriod;
            model.CompanyType = userData.Company.CompanyType;
            // The tree type is looked up from the tree id within the session period rather than
            // taken from the client.
            model.TreeType = _treeService.Value.GetTreeType(model.TreeId, model.PeriodId);

            var period = _periodService.Value.GetPeriod(model.PeriodId);
            model.PeriodEndDate = period.TimeEnd;
            model.PeriodStartDate = period.StartDate;

            var errors = _adjustmentService.Value.ValidateModelBeforeCreate(model);

            // On validation errors nothing is created, but the response is still filled and
            // returned with status 200, so the client must inspect Errors rather than the HTTP
            // status.
            if (errors.Any())
            {
                response.Errors.AddRange(errors);

                _adjustmentService.Value.FillResponseModel(response, userData.Company.CompanyType, userData.Period.Id,
                    model.ReferencePeriod);

                return Ok(response);
            }

            // Priorities are rearranged before Create runs. The created adjustment is placed first
            // in Models, followed by whatever models the rearrangement returned, so the client
            // receives every record whose data changed.
            var prioritiesModel = _adjustmentService.Value.RearrangePrioritiesBeforeCreate(model.PeriodId, model.Priority);

            response.Models.Add(_adjustmentService.Value.Create(model));
            response.Models.AddRange(prioritiesModel);

            _adjustmentService.Value.FillResponseModel(response, userData.Company.CompanyType, userData.Period.Id,
                model.ReferencePeriod);

            return Ok(response);
        }



        /// <summary>
        /// Updates an adjustment. Period, company type, reference period, user and tree type are
        /// overwritten from the session, and the period dates are copied as in Post.
        /// </summary>
        [HttpPost]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [PermissionRequired]
        [LastEditInfo]
        [Route("api/adjustmentdocument/put")]
        public IHttpActionResult Put([FromBody] AdjustmentViewModel model)
        {
            var userData = GetUserData();
            var response = new ResponseWithPriorityModel<AdjustmentViewModel>();
            model.CompanyType = userData.Company.CompanyType;
            model.PeriodId = userData.Period.Id;
            model.ReferencePeriod = userData.Period.ReferencePeriod;
            model.CreatedByUserId = userData.User.UserId;
            model.TreeType = _treeService.Value.GetTreeType(model.TreeId, model.PeriodId);

            var period = _periodService.Value.GetPeriod(model.PeriodId);
            model.PeriodEndDate = period.TimeEnd;
            model.PeriodStartDate = period.StartDate;

            // The stored adjustment is loaded once and used both for validation and as the source
            // of the old priority.
            var adjustment = _adjustmentService.Value.GetAdjustment(model.Id);

            var error = _adjustmentService.Value.ValidateBeforeUpdate(model, adjustment);

            if (error != null)
            {
                response.Errors.Add(error);
                _adjustmentService.Value.FillResponseModel(response, model.CompanyType, model.PeriodId, model.ReferencePeriod);
                return Ok(response);
            }

            // Priorities are shifted from the stored priority to the requested one. Here the
            // rearranged models come before the updated adjustment in Models, the reverse of the
            // order Post uses.
            var prioritiesModel = _adjustmentService.Value.RearrangePrioritiesBeforeUpdate(model.PeriodId, adjustment.Priority, model.Priority);

            response.Models.AddRange(prioritiesModel);
            response.Models.Add(_adjustmentService.Value.Update(model, adjustment));

            _adjustmentService.Value.FillResponseModel(response, model.CompanyType, model.PeriodId, model.ReferencePeriod);

            return Ok(response);
        }

        /// <summary>
        /// Deletes one adjustment and, when it still affects balances, wraps the delete in the
        /// workflow's preparation and completion steps.
        /// </summary>
        [HttpPost]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [PermissionRequired]
        [Route("api/adjustmentdocument/delete")]
        public async Task<IHttpActionResult> Delete([FromBody] IdNameHolderModel<int> model)
        {
            var currentData = GetUserData();
            var response = new ResponseWithPriorityModel<AdjustmentViewModel>();
            var adjustment = _adjustmentService.Value.GetAdjustment(model.Id);
            // The title is copied into model.Name only after the adjustment has been loaded.
            model.Name = adjustment.Title;
            var error = _adjustmentService.Value.ValidateBeforeDelete(adjustment);

            if (error != null)
            {
                response.Errors.Add(error);
            }
            else
            {
                var adjustmentItems = _adjustmentItemService.Value.GetAdjustmentItems(model.Id);
                // Only items that are effective and active count toward recalculation.
                var effectedAdjustmentItems = adjustmentItems.Where(a => !a.Ineffective && a.StateType == StateType.Active).ToList();

                // Recalculation is needed only when the adjustment itself is effective and active
                // and it has at least one such item. For example, an active adjustment whose items
                // are all Ineffective is deleted directly with no workflow calls.
                var needRecalculation = !adjustment.Ineffective && adjustment.StateType == StateType.Active && effectedAdjustmentItems.Any();
                var adjustmentPriority = adjustment.Priority;
                // The old priority and whether lower priorities exist are captured before
                // deletion. On the direct-delete branch this flag is never used, so no priorities
                // are rearranged there.
                var shouldRefreshPriorities = _adjustmentService.Value.IsLowerPriorityExist(currentData.Period.Id, adjustmentPriority);
                if (needRecalculation == false)
                {
                    _adjustmentService.Value.Delete(adjustment, adjustmentItems);
                }
                else
                {
                    var recalculationModel = await _nodeService.Value.GetRecalculationModelAsync(new List<Adjustment> { adjustment }, effectedAdjustmentItems,
                        currentData.Company.CompanyType,
                        currentData.User.UserId, currentData.Period.ReferencePeriod, true);
                    // If preparation reports errors, the adjustment is not deleted and completion
                    // is skipped.
                    var errors = await _workflowService.Value.PreparationBeforeOperation(recalculationModel);
                    if (errors.Any())
                    {
                        response.Errors.AddRange(errors);
                    }
                    else
                    {
                        // The delete happens between preparation and completion, so the
                        // recalculation built above sees the state before removal and completes
                        // after it.
                        _adjustmentService.Value.Delete(adjustment, adjustmentItems);
                        await _workflowService.Value.CompletionAfterOperation(recalculationModel);

                    }

                    // Priorities below the deleted one are refreshed only after a successful
                    // workflow delete, and only when such priorities exist.
                    if (shouldRefreshPriorities && !errors.Any())
                    {
                        response.Models.AddRange(await _adjustmentService.Value.RearrangePrioritiesAfterDeleteAsync(currentData.Period.Id, adjustmentPriority));
                    }
                }
            }

            // The response is filled on every path, including validation and preparation errors.
            _adjustmentService.Value.FillResponseModel(response, currentData.Company.CompanyType, currentData.Period.Id, currentData.Period.ReferencePeriod);

            return Ok(response);
        }

        /// <summary>
        /// Copies the selected adjustments and their items into the session period, then runs
        /// recalculation for the copies.
        /// </summary>
        [HttpPost]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [PermissionRequired]
        [Route("api/adjustmentdocument/postcopy")]
        public async Task<IHttpActionResult> Copy([FromBody] IdNameCollectionContainerModel<int> model)
        {
            var response = new ResponseWithPriorityModel<AdjustmentViewModel>();
            var currentData = GetUserData();
            var adjustments = _adjustmentService.Value.GetAdjustments(model.IdList);
            var adjustmentItems = _adjustmentItemService.Value.GetAdjustmentsItems(model.IdList);
            // NameList is filled from the source adjustments' titles before copying.
            model.NameList = adjustments.Select(a => a.Title)
                .ToList();
            response.Models = _adjustmentService.Value.CopyAdjustmentsInPeriod(adjustments, adjustmentItems, currentData.Period.Id);
            var copyiedItemIds = response.Models.Select(a => a.Id).ToList();
            // The copies are reloaded by their new ids, so recalculation works on the persisted
            // copies and their items, not on the originals. Unlike Delete, no preparation step
            // runs before completion.
            adjustments = _adjustmentService.Value.GetAdjustments(copyiedItemIds);
            adjustmentItems = _adjustmentItemService.Value.GetAdjustmentsItems(copyiedItemIds);
            var recalculationModel =
                await _nodeService.Value.GetRecalculationModelAsync(adjustments, adjustmentItems,
                    currentData.Company.CompanyType,
                    currentData.User.UserId, currentData.Period.ReferencePeriod);

            await _workflowService.Value.CompletionAfterOperation(recalculationModel);

            _adjustmentService.Value.FillResponseModel(response, currentData.Company.CompanyType, currentData.Period.Id, currentData.Period.ReferencePeriod);
            return Ok(response);
        }

        /// <summary>
        /// Switches the selected adjustments between Temporary and Confirmed and then completes a
        /// recalculation for those that actually changed.
        /// </summary>
        [HttpPost]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [PermissionRequired]
        [Route("api/adjustmentdocument/putconfirmationtype")]
        public async Task<IHttpActionResult> PutConfirmationType(AdjustmentChangeStateTypeModel model)
        {

            var response = new AdjustmentConfirmationResult();
            var currentData = GetUserData();

            // An empty id list gets an insufficient-information response before any lookup is
            // made.
            if (model.IdList?.Count == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            model.UserId = currentData.User.UserId;
            model.CompanyType = currentData.Company.CompanyType;
            model.PeriodId = currentData.Period.Id;
            model.ConsiderConfirmation = false;

            // Adjustments are fetched by id within the session period.
            var adjustments = _adjustmentService.Value.GetAdjustments(model.IdList, model.PeriodId);
            model.NameList = adjustments.Select(a => a.Title)
                .ToList();

            // The whole batch is checked first; a single error rejects the request and nothing is
            // changed.
            var error = _adjustmentService.Value.IsChangeAdjustmentConfirmationPossible(adjustments,
                model.ConfirmationState.Value);
            if (error != null)
            {
                response.Errors.Add(error);
            }
            else
            {
                // Only active, effective adjustments whose state differs from the target are
                // touched. For example, if three are selected, the target is Confirmed and one is
                // already Confirmed, only the other two change.
                var effectedAdjustments = adjustments.Where(a => a.StateType == StateType.Active && !a.Ineffective && a.ConfirmationState != model.ConfirmationState).ToList();
                var ids = effectedAdjustments.Select(a => a.Id).ToList();
                var adjustmentItems = _adjustmentItemService.Value.GetAdjustmentsItems(ids);
                // Modification items are excluded from the recalculation set, but the unfiltered
                // adjustmentItems list is still passed to ChangeAdjustmentConfirmationToConfirmed
                // below.
                var effectedAdjustmentItems = adjustmentItems.Where(a =>
                    a.StateType == StateType.Active && !a.Ineffective && a.AdjustmentItemType != AdjustmentItemType.Modification).ToList();
                var recalculationModel = await _nodeService.Value.GetRecalculationModelAsync(effectedAdjustments,
                    effectedAdjustmentItems, currentData.Company.CompanyType, currentData.User.UserId,
                    currentData.Period.ReferencePeriod, false);
                // The graph update and the loop check are switched off on this recalculation model
                // before completion runs.
                recalculationModel.ShouldUpdateGraph = false;
                recalculationModel.ShouldCheckForLoop = false;
                // The Temporary branch appends results to the existing response, while the
                // Confirmed branch replaces the whole response with the service's result.
                if (model.ConfirmationState == ConfirmationState.Temporary)
                {
                    response.Successful.AddRange(_adjustmentService.Value.ChangeAdjustmentConfirmationToTemporary(effectedAdjustments));
                }
                else
                {
                    response = _adjustmentService.Value.ChangeAdjustmentConfirmationToConfirmed(effectedAdjustments,
                        adjustmentItems, currentData.User.UserId);
                }

                // Completion runs after either branch; this action has no preparation step.
                await _workflowService.Value.CompletionAfterOperation(recalculationModel);

            }

            return Ok(response);
        }

        /// <summary>
        /// Returns the option lists for the adjustment editor, which requires extra permissions
        /// beyond AdjustmentOptions.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.AdjustmentOptions)]
        [Route("api/adjustmentdocument/getadjustmentoptions")]
        public IHttpActionResult GetAdjustmentOptions()
        {
            var currentData = GetUserData();
            // The third permission depends on company type: subsidiaries need the balance sheet
            // option, and every other company type needs the consolidated company option.
            var permissions = new List<PermissionType>()
            {
                PermissionType.ViewTreeToolBox,
                PermissionType.ViewChartOption,
                currentData.Company.CompanyType==CompanyType.Subsidiary ? PermissionType.ViewBalanceSheetOption : PermissionType.ViewConsolidatedCompanyOption
            };
            if (!this.UserHasPermissions(permissions))
            {
                return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());
            }

            // Company options must be filled first, because FillGeneralTreeOptions reads
            // options.BalanceSheets or options.Companies to build each tree's items.
            var result = FillCompanySpecificOptions();
            FillGeneralTreeOptions(result);
            result.Users.AddRange(_userService.Value.GetAuthorizedUsersList<CommonSelectItem<string>>(currentData.Company.Id));
            return Ok(result);
        }

        /// <summary>
        /// Returns the session period's active adjustments as a select list.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.AdjustmentOptions)]
        [Route("api/adjustmentdocument/getadjustmentselectlist")]
        public IHttpActionResult GetAdjustmentSelectList()
        {
            var currentData = GetUserData();
            var result = _adjustmentService.Value.GetActiveAdjustments(currentData.Period.Id);
            return Ok(result);
        }


        /// <summary>
        /// Builds the company-type-specific lists: balance sheets for a Main company, and company
        /// lists for every other company type. The list the branch does not fill is left as the new
        /// AdjustmentOptionLists created it.
        /// </summary>
        private AdjustmentOptionLists FillCompanySpecificOptions()
        {
            var userData = GetUserData();
            var result = new AdjustmentOptionLists();
            if (userData.Company.CompanyType == CompanyType.Main)
            {

                result.BalanceSheets = _balanceSheetService.Value
                    .GetSelectList(userData.Period.Id);
                // The general balance sheet entry is added alongside the period's balance sheets,
                // and the combined list is sorted by Value, which fixes the general entry's
                // position.
                result.BalanceSheets.Add(new FiscalSelectItem() { Text = Titles.GeneralBalanceSheet, Value = Titles.GeneralBalanceSheetId });
                result.BalanceSheets = result.BalanceSheets.OrderBy(a => a.Value).ToList();
            }
            else
            {
                var companies = _periodService.Value.GetConsolidatedCompanies(userData.Period.Id);
                // The current company comes first, with a suffix added to its name, followed by
                // the period's consolidated companies.
                result.Companies.Add(new SelectItem() { Text = $"{userData.Company.Name} (گروه جاری)", Value = userData.Company.Id });
                result.Companies.AddRange(companies);
                // ConsolidatedCompanies starts with an entry whose value is -1, followed by the
                // same consolidated companies.
                result.ConsolidatedCompanies.Add(new SelectItem() { Text = "همه شرکت های مشمول تلفیق", Value = -1 });
                result.ConsolidatedCompanies.AddRange(companies);
            }
            return result;
        }

        /// <summary>
        /// Loads the inbound and outbound tree roots for the session company and period, and
        /// attaches select items to the inbound trees using the lists FillCompanySpecificOptions
        /// produced.
        /// </summary>
        private void FillGeneralTreeOptions(AdjustmentOptionLists options)
        {
            var currentData = GetUserData();
            var trees = new List<TreeWithDependentsSelectItem>();
            var request = new TreeRootFilterModel()
            {
                CompanyId = currentData.Company.Id,
                PeriodId = currentData.Period.Id,
                TreeTypes = new List<TreeType>() { TreeType.InboundTree, TreeType.OutboundTree }
            };

            trees.AddRange(_treeService.Value.AvailableTreeRoots<TreeWithDependentsSelectItem>(request));
            var adjustableTrees = trees.Where(a => a.TreeType == TreeType.InboundTree).ToList();
            if (currentData.Company.CompanyType == CompanyType.Main)
            {
                _mappingService.Value.FillMappedFilesForTrees(currentData.Period.Id, adjustableTrees);
                // For a Main company, inbound trees with no mapped files are dropped from both
                // lists; outbound trees are not filtered.
                var unmappedTrees = adjustableTrees.Where(a => !a.Files.Any()).Select(a => a.Value).ToList();
                adjustableTrees.RemoveAll(a => unmappedTrees.Contains(a.Value));
                trees.RemoveAll(a => unmappedTrees.Contains(a.Value));
                foreach (var tree in adjustableTrees)
                {
                    // Each remaining inbound tree gets the balance sheets whose Value appears in
                    // its Files, plus the general balance sheet. For example, a tree with files
                    // [3] gets sheet 3 and the general entry, while a tree with no files has
                    // already been removed.
                    options.BalanceSheets.Where(a => tree.Files.Contains(a.Value) || a.Value == Titles.GeneralBalanceSheetId).ToList().ForEach(sheet =>
                    {
                        tree.Items.Add(new SelectItem()
                        {
                            Text = sheet.Text,
                            Value = sheet.Value
                        });
                    });
                }
            }
            else
            {
                // For other company types, every tree that is not outbound gets the full Companies
                // list, with the current company first. Outbound trees get no items in either
                // branch.
                foreach (var tree in trees)
                {
                    if (tree.TreeType != TreeType.OutboundTree)
                    {
                        options.Companies.ForEach(company =>
                        {
                            tree.Items.Add(new SelectItem() { Text = company.Text, Value = company.Value });
                        });
                    }
                }
            }
            // The list is stored after the removals above, so any inbound tree dropped for having
            // no mapped files is absent from the result.
            options.Trees = trees;

        }
    }
}
