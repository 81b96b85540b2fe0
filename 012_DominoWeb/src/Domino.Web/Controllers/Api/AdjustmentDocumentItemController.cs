/*
 * Exposes HTTP endpoints to list, create, edit and delete the items of an adjustment document,
 * plus lookups for a node amount and for one item's info. Each action first copies company, period
 * and reference period from the session's user data onto the incoming model, replacing whatever
 * the client sent. The three write actions share one pipeline: validate, prepare the model, build
 * a recalculation model through the node service, add the document's variance item for
 * balance-sheet items, run the workflow's pre-operation check, write, then run the workflow's
 * completion step. The ids of all touched items are collected and passed to FillResponseModel,
 * which builds the reply even when errors were recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Security.Filters;
using Domino.ServiceLayer;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Filters;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// These class-level filters apply to every action, on top of each action's own filters.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class AdjustmentDocumentItemController : ControllersBase.ApiControllerBase
    {
        #region Ctor

        /// <summary>
        /// Each service is wrapped in Lazy, so it is only built on its first .Value access; an
        /// action builds only the services it actually touches.
        /// </summary>
        private readonly Lazy<IAdjustmentService> _adjustmentService;
        private readonly Lazy<IAdjustmentItemService> _adjustmentItemService;
        private readonly Lazy<ITreeService> _treeService;
        private readonly Lazy<ISettingService> _settingService;
        private readonly Lazy<IWorkflowService> _workflowService;
        private readonly Lazy<INodeService> _nodeService;

        /// <summary>
        /// commonService, tokenHandler and mapper go to the base class; the _commonService and
        /// _mapper members used below come from there.
        /// </summary>
        public AdjustmentDocumentItemController(Lazy<IAdjustmentService> adjustmentService,
            Lazy<ITreeService> treeService, Lazy<ISettingService> settingService, Lazy<IWorkflowService> workflowService,
            Lazy<INodeService> nodeService, IMapper mapper, Lazy<ICommonService> commonService,
            Lazy<Security.Handler.ITokenService> tokenHandler, Lazy<IAdjustmentItemService> adjustmentItemService) : base(commonService, tokenHandler, mapper)
        {
            _adjustmentService = adjustmentService;
            _treeService = treeService;
            _settingService = settingService;
            _adjustmentItemService = adjustmentItemService;
            _nodeService = nodeService;
            _workflowService = workflowService;
        }

        #endregion
        #region Get

        [HttpGet]
        [PermissionRequired]
        [Route("api/adjustmentdocumentitem/filterby")]
        public IHttpActionResult FilterBy([FromUri] AdjustmentItemFilterModel model)
        {
            // A null model or an empty SortProperty is rejected first; the null-conditional keeps
            // a request with no query values from throwing here.
            if (string.IsNullOrEmpty(model?.SortProperty))
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            // Company, company type and period always come from the user data, never from the
            // query string.
            var miniToken = GetUserData();
            model.CurrentCompanyId = miniToken.Company.Id;
            model.CompanyType = miniToken.Company.CompanyType;
            model.PeriodId = miniToken.Period.Id;

            // An AdjustmentId of 0 means no single document is selected; otherwise that document's
            // name is loaded into model.Name.
            if (model.AdjustmentId != 0)
            {
                model.Name = _commonService.Value.GetEntityName(model.AdjustmentId, ControllerName.AdjustmentDocument);
            }

            // TreeId is nullable and only positive ids are looked up. If that tree's currency type
            // is ReportingCurrency, AmountType is forced to Real whatever the client asked for.
            if (model.TreeId != null && model.TreeId > 0)
            {
                var treeRealCurrencyType = _treeService.Value.GetTree<TreeViewModel>((int)model.TreeId, model.PeriodId).CurrencyType;
                if (treeRealCurrencyType == CurrencyType.ReportingCurrency)
                {
                    model.AmountType = AmountType.Real;
                }
            }

            var result = _adjustmentItemService.Value.FilterBy(model);

            // Saved search profiles are attached only on request; FillProfiles rewrites each
            // profile's filters in place before the list is assigned.
            if (model.ProfileIncluded)
            {
                var profiles = _settingService.Value.GetSearchProfiles(ControllerName.AdjustmentItem, miniToken.Company.Id);
                FillProfiles(profiles);
                result.SearchProfiles = profiles;
            }

            return Ok(result);
        }
        #endregion

        #region Post

        [HttpPost]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [PermissionRequired]
        [CreatedByInfo]
        [Route("api/adjustmentdocumentitem/post")]
        public async Task<IHttpActionResult> Post([FromBody] AdjustmentItemAddModel model)
        {
            var currentData = GetUserData();
            model.CompanyType = currentData.Company.CompanyType;
            model.PeriodId = currentData.Period.Id;
            model.ReferencePeriod = currentData.Period.ReferencePeriod;
            model.CheckCondition();
            // All is turned into Real, so every later step works with a single amount type.
            model.AmountType = model.AmountType == AmountType.All ? AmountType.Real : model.AmountType;
            // GroupId is the current company's id only for group companies; for any other company
            // type it is 0.
            model.GroupId = model.CompanyType == CompanyType.Group ? currentData.Company.Id : 0;

            // Stays 0 unless CreateItemAsync returns an id; it is used at the end to flag the new
            // row in the response.
            var createdItemId = 0;

            var updatedAdjustmentItems = new List<int>();

            var response = new AdjustmentItemResponseModel();

            var adjustment = _adjustmentService.Value.GetAdjustment(model.AdjustmentId);

            // The document's tree, read for the current period, decides whether amounts must be
            // Real; a reporting-currency tree overrides the choice made above.
            var treeRealCurrencyType = _treeService.Value.GetTree<TreeViewModel>(adjustment.TreeId, model.PeriodId).CurrencyType;
            if (treeRealCurrencyType == CurrencyType.ReportingCurrency)
            {
                model.AmountType = AmountType.Real;
            }

            // The item name is built from the document title and the requested priority, so it is
            // set before validation and creation read the model.
            model.Name = $"سند {adjustment.Title} - بند {model.Priority}";

            var validationResults = _adjustmentItemService.Value.ValidateModelBeforeCreate(model, adjustment);

            // Validation errors skip every write, but the response is still filled at the end with
            // an empty list of updated ids.
            if (validationResults.Any())
            {
                response.Errors.AddRange(validationResults);
            }
            else
            {
                _adjustmentItemService.Value.PrepareModelBeforeCreateItem(model, adjustment);
                // The recalculation model is built before the item exists, so formulas it adds for
                // the new item carry ItemId 0 until they are patched below.
                var recalculationModel = await _nodeService.Value.GetRecalculationModelAsync(model, adjustment);

                // Only balance-sheet item types bring in the document's variance item. The other
                // items of the document, without the variance item, and the new item mapped to a
                // view model are passed on; the last argument is false here and true in Delete.
                if (model.AdjustmentItemType == AdjustmentItemType.BalanceSheetItem || model.AdjustmentItemType == AdjustmentItemType.OtherBalanceSheetItem)
                {
                    var varianceItem = _adjustmentItemService.Value.GetVarianceAdjustmentItem(model.AdjustmentId, model.PeriodId);
                    if (varianceItem != null)
                    {
                        var otherItems = _adjustmentItemService.Value.GetAdjustmentItems(model.AdjustmentId)
                            .Where(a => a.Id != varianceItem.Id)
                            .ToList();
                        var viewModelItems = new List<AdjustmentItemViewModel> { _mapper.Map<AdjustmentItemViewModel>(model) };
                        await _nodeService.Value.CompleteRecalculationModelByVarianceItem(recalculationModel, varianceItem, otherItems, viewModelItems, false);
                    }
                }

                // The workflow's pre-operation check runs before any write; any error it returns
                // aborts the create.
                var preparationResult = await _workflowService.Value.PreparationBeforeOperation(recalculationModel);

                if (preparationResult.Any())
                {
                    response.Errors.AddRange(preparationResult);
                }
                else
                {
                    // Existing items are re-prioritised around model.Priority before the insert,
                    // and the ids it returns are added so the client gets those rows back
                    // refreshed.
                    updatedAdjustmentItems.AddRange(_adjustmentItemService.Value.RearrangePrioritiesBeforeCreate(model.PeriodId, model.AdjustmentId, model.Priority));
                    createdItemId = await _adjustmentItemService.Value.CreateItemAsync(model);

                    // A returned id of 0 is treated as no item created: formulas are not patched
                    // and the completion step is skipped, although the priority rearrangement
                    // above has already run.
                    if (createdItemId != 0)
                    {
                        // Formulas built for the not-yet-created item carry ItemId 0; they receive
                        // the new id before the completion step uses the recalculation model.
                        recalculationModel.FormulasToAdd.Where(a => a.ItemId == 0).ToList().ForEach(a => a.ItemId = createdItemId);
                        updatedAdjustmentItems.Add(createdItemId);
                        var completionResult = await _workflowService.Value.CompletionAfterOperation(recalculationModel);
                        updatedAdjustmentItems.AddRange(completionResult.UpdatedAdjustmentItems);
                    }
                }
            }

            // Runs on every path, including validation or preparation errors, so the client always
            // gets the current rows for the collected ids together with any errors.
            _adjustmentItemService.Value.FillResponseModel(response, updatedAdjustmentItems, model.AdjustmentId,
                                                           currentData.Company.CompanyType, currentData.Period.Id, model.AmountType,
                                                           model.ReferencePeriod);
            // Marks the newly created row so the client can tell it apart from rows that were only
            // re-prioritised or recalculated.
            var createdItem = response.Models.FirstOrDefault(a => a.Id == createdItemId);
            if (createdItem != null)
            {
                createdItem.Added = true;
            }
            return Ok(response);
        }

        #endregion

        #region Put

        [HttpPost]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [PermissionRequired]
        [CreatedByInfo]
        [LastEditInfo]
        [Route("api/adjustmentdocumentitem/put")]
        public async Task<IHttpActionResult> Put([FromBody] AdjustmentItemViewModel model)
        {

            // Edits an existing item with the same validate, prepare, recalculate, write and
            // complete pipeline as Post, but based on the stored version of the item.
            var currentData = GetUserData();
            model.CompanyType = currentData.Company.CompanyType;
            model.PeriodId = currentData.Period.Id;
            model.ReferencePeriod = currentData.Period.ReferencePeriod;
            model.AmountType = model.AmountType == AmountType.All ? AmountType.Real : model.AmountType;
            model.CheckCondition();
            model.GroupId = model.CompanyType == CompanyType.Group ? currentData.Company.Id : 0;
            
            // The stored item is read before any change; its AdjustmentId and Priority are the old
            // values used for the priority move below.
            var originalItem = _adjustmentItemService.Value.GetAdjustmentItem(model.Id);
            var adjustment = _adjustmentService.Value.GetAdjustment(model.AdjustmentId);
            var treeRealCurrencyType = _treeService.Value.GetTree<TreeViewModel>(adjustment.TreeId, model.PeriodId).CurrencyType;
            if (treeRealCurrencyType == CurrencyType.ReportingCurrency)
            {
                model.AmountType = AmountType.Real;
            }

            // Unlike Post, the name is read from the stored item rather than rebuilt; the balance
            // sheet comes from the document and the currency type from the model's tree.
            model.Name = _adjustmentItemService.Value.GetEntityName(model.Id);
            model.BalanceSheetId = adjustment.BalanceSheetId;
            model.CurrencyType = _treeService.Value.GetTreeCurrencyType(model.TreeId, model.PeriodId);

            var response = new AdjustmentItemResponseModel();
            var updatedAdjustmentItems = new List<int>();

            // The result carries errors and warnings; only errors block the update.
            var validationResults = _adjustmentItemService.Value.ValidateModelBeforeUpdate(model, adjustment, originalItem);
            if (validationResults.Errors.Any())
            {
                response.Errors.AddRange(validationResults.Errors);
            }
            else
            {
                _adjustmentItemService.Value.PrepareModelBeforeUpdate(model, originalItem, adjustment);

                // This overload receives the original item as well, so the recalculation can
                // account for both the old and the new values.
                var recalculationModel = await _nodeService.Value.GetRecalculationModelAsync(model, originalItem, adjustment);

                if (model.AdjustmentItemType == AdjustmentItemType.BalanceSheetItem || model.AdjustmentItemType == AdjustmentItemType.OtherBalanceSheetItem)
                {
                    var varianceItem = _adjustmentItemService.Value.GetVarianceAdjustmentItem(model.AdjustmentId, model.PeriodId);
                    if (varianceItem != null)
                    {
                        var otherItems = _adjustmentItemService.Value.GetAdjustmentItems(model.AdjustmentId)
                            .Where(a => a.Id != varianceItem.Id)
                            .ToList();
                        // The edited model itself is passed, without mapping, and the last
                        // argument is left at its default.
                        var viewModelItems = new List<AdjustmentItemViewModel> { model };
                        await _nodeService.Value.CompleteRecalculationModelByVarianceItem(recalculationModel, varianceItem, otherItems, viewModelItems);
                    }
                }

                var preparationResult = await _workflowService.Value.PreparationBeforeOperation(recalculationModel);

                if (preparationResult.Any())
                {
                    response.Errors.AddRange(preparationResult);
                }
                else
                {
                    // Moves the item's priority from originalItem.Priority to model.Priority
                    // inside the original document; the ids of the shifted items are reported
                    // back.
                    updatedAdjustmentItems.AddRange(await _adjustmentItemService.Value.RearrangePrioritiesBeforeUpdateAsync(model.PeriodId, originalItem.AdjustmentId, originalItem.Priority, model.Priority));
                    // Warnings reach the client only when the update actually goes ahead.
                    if (validationResults.Warnings.Any())
                    {
                        response.Warnings.AddRange(validationResults.Warnings);
                    }
                    _adjustmentItemService.Value.UpdateItem(model, originalItem);
                    updatedAdjustmentItems.Add(model.Id);
                    // If any priority is still repeated in the document after the update,
                    // ResetPrioritiesAsync runs and the ids it returns are added.
                    if (_adjustmentItemService.Value.IsRepeatedPriorityExist(model.PeriodId, model.AdjustmentId))
                    {
                        updatedAdjustmentItems.AddRange(await _adjustmentItemService.Value.ResetPrioritiesAsync(model.PeriodId, model.AdjustmentId));
                    }
                    // The completion step runs after the data is written and reports further items
                    // it updated.
                    var completionResult = await _workflowService.Value.CompletionAfterOperation(recalculationModel);
                    updatedAdjustmentItems.AddRange(completionResult.UpdatedAdjustmentItems);
                }
            }

            _adjustmentItemService.Value.FillResponseModel(response, updatedAdjustmentItems, model.AdjustmentId,
                                                           currentData.Company.CompanyType, currentData.Period.Id, model.AmountType,
                                                           model.ReferencePeriod);

            return Ok(response);
        }

        #endregion

        #region Delete

        [HttpPost]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [PermissionRequired]
        [Route("api/adjustmentdocumentitem/delete")]
        public async Task<IHttpActionResult> Delete([FromBody] AdjustmentItemDeleteModel model)
        {
            var currentData = GetUserData();
            // AmountType only affects how the response is filled; All is turned into Real as in
            // the other write actions.
            model.AmountType = model.AmountType == AmountType.All ? AmountType.Real : model.AmountType;
            var response = new AdjustmentItemResponseModel();
            var updatedAdjustmentItems = new List<int>();

            var adjustmentItem = _adjustmentItemService.Value.GetAdjustmentItem(model.Id);
            // The document is found through the stored item's AdjustmentId, not from the request.
            var adjustment = _adjustmentService.Value.GetAdjustment(adjustmentItem.AdjustmentId);
            model.Name = _adjustmentItemService.Value.GetEntityName(model.Id);
            model.NodeId = adjustmentItem.NodeId;

            // True only when both the document and the item are Posted and neither is Ineffective;
            // for example, a posted item in an ineffective document takes the plain delete path
            // with no recalculation.
            var isPosted = adjustment.StateType == StateType.Posted && !adjustment.Ineffective &&
                               adjustmentItem.StateType == StateType.Posted && !adjustmentItem.Ineffective;

            // A non-null result is an error that blocks the delete; null means the document
            // accepts item deletions.
            var lockResult = _adjustmentItemService.Value.IsAdjustmentOpenToDeleteItems(adjustment);
            if (lockResult != null)
            {
                response.Errors.Add(lockResult);
            }
            else
            {
                var itemPriority = adjustmentItem.Priority;
                // Checked while the item still exists, using its priority captured just above.
                var shouldRefreshPriorities = _adjustmentItemService.Value.IsLowerPriorityExist(adjustmentItem.PeriodId, adjustmentItem.AdjustmentId,
                                                                                                itemPriority);
                // An unposted item is deleted directly: no recalculation, no workflow steps and no
                // priority rearrangement, so the list of updated ids stays empty.
                if (!isPosted)
                {
                    _adjustmentItemService.Value.DeleteItem(model.Id);
                }
                else
                {
                    // The recalculation model for a delete is built from the stored item and needs
                    // the user id as well; its ReferencePeriod is then set from the user data.
                    var recalculationModel = await _nodeService.Value.GetRecalculationModelAsync(adjustmentItem, adjustment,
                                                                                           currentData.Period.ReferencePeriod, currentData.Company.CompanyType, currentData.User.UserId);
                    recalculationModel.ReferencePeriod = currentData.Period.ReferencePeriod;

                    if (adjustmentItem.AdjustmentItemType == AdjustmentItemType.BalanceSheetItem || adjustmentItem.AdjustmentItemType == AdjustmentItemType.OtherBalanceSheetItem)
                    {
                        var varianceItem = _adjustmentItemService.Value.GetVarianceAdjustmentItem(adjustmentItem.AdjustmentId, currentData.Period.Id);
                        if (varianceItem != null)
                        {
                            var otherItems = _adjustmentItemService.Value.GetAdjustmentItems(adjustmentItem.AdjustmentId)
                                .Where(a => a.Id != varianceItem.Id)
                                .ToList();
                            var viewModelItems = new List<AdjustmentItemViewModel> { _mapper.Map<AdjustmentItemViewModel>(adjustmentItem) };
                            // The variance completion runs with the deleted item as a view model
                            // and the last argument true, in contrast to false in Post.
                            await _nodeService.Value.CompleteRecalculationModelByVarianceItem(recalculationModel, varianceItem, otherItems, viewModelItems, true);
                        }
                    }

                    var preparationResult = await _workflowService.Value.PreparationBeforeOperation(recalculationModel);

                    if (preparationResult.Any())
                    {
                        response.Errors.AddRange(preparationResult);
                    }
                    else
                    {
                        // The item is deleted only after the pre-operation check passes; the
                        // completion step then reports the items it updated.
                        _adjustmentItemService.Value.DeleteItem(model.Id);
                        var completionResult = await _workflowService.Value.CompletionAfterOperation(recalculationModel);
                        updatedAdjustmentItems.AddRange(completionResult.UpdatedAdjustmentItems);
                    }

                    // Uses the priority and the check captured before the delete to shift the
                    // items below the deleted one.
                    if (shouldRefreshPriorities)
                    {
                        updatedAdjustmentItems.AddRange(await _adjustmentItemService.Value.RearrangePrioritiesAfterDeleteAsync(currentData.Period.Id, adjustmentItem.AdjustmentId, itemPriority));
                    }

                    // As in Put, any remaining repeated priority in the document triggers a reset
                    // whose returned ids are reported.
                    if (_adjustmentItemService.Value.IsRepeatedPriorityExist(currentData.Period.Id, adjustmentItem.AdjustmentId))
                    {
                        updatedAdjustmentItems.AddRange(await _adjustmentItemService.Value.ResetPrioritiesAsync(currentData.Period.Id, adjustmentItem.AdjustmentId));
                    }
                }
            }

            // The document id comes from the loaded item, and the reference period from the user
            // data rather than the model.
            _adjustmentItemService.Value.FillResponseModel(response, updatedAdjustmentItems, adjustmentItem.AdjustmentId,
                                                           currentData.Company.CompanyType, currentData.Period.Id, model.AmountType, currentData.Period.ReferencePeriod);

            return Ok(response);
        }

        #endregion

        #region Other

        [HttpGet]
        [Route("api/adjustmentdocumentitem/getnodeamount")]
        public IHttpActionResult GetNodeAmount([FromUri] LeafMappingFilterModel model)
        {
            // Both TreeId and NodeId are required; a 0 in either is rejected before any service
            // call.
            if (model.TreeId == 0 || model.NodeId == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            var currentData = GetUserData();

            // The tree type is looked up from model.AdjustmentId through the adjustment service.
            var treeType = _adjustmentService.Value.GetAdjustmentType(0, model.AdjustmentId);
            model.CompanyType = currentData.Company.CompanyType;
            // Unlike the write actions, GroupId here is the current company's id whatever the
            // company type.
            model.GroupId = currentData.Company.Id;
            model.PeriodId = currentData.Period.Id;
            model.TreeType = treeType;

            var result = _adjustmentItemService.Value.GetNodeAmountForAdjustmentItem(model);
            return Ok(result);
        }

        /// <summary>
        /// Guarded by its own permission instead of the default PermissionRequired check.
        /// </summary>
        [HttpGet]
        [PermissionRequired(PermissionType.ShowAdjustmentInfoOfCurrentPeriod)]
        [Route("api/adjustmentdocumentitem/getItemInfo")]
        public IHttpActionResult GetAdjustmentItemInfo([FromUri] AdjustmentItemGetInfoModel model)
        {
            var currentData = GetUserData();
            // A null model, or one with both AdjustmentId and PeriodId at 0, gets an empty
            // AdjustmentItemModel without a service call; otherwise the client's PeriodId is
            // replaced by the current period.
            if (model == null || (model.AdjustmentId == 0 && model.PeriodId == 0))
            {
                return Ok(new AdjustmentItemModel());
            }
            model.PeriodId = currentData.Period.Id;
            model.CompanyType = currentData.Company.CompanyType;
            var response = _adjustmentItemService.Value.GetAdjustmentItem(model);
            return Ok(response);
        }

        #endregion

        #region Helper

        /// <summary>
        /// Works in two passes: the first gathers node ids from every profile so all nodes are
        /// fetched in one call, and the second attaches the matching nodes to each profile's
        /// filters.
        /// </summary>
        private void FillProfiles(List<SearchProfile> profiles)
        {
            // An empty list returns before the user data is read or the tree service is used.
            if (!profiles.Any())
            {
                return;
            }

            var currentData = GetUserData();

            var idList = new List<int>();
            foreach (var profile in profiles)
            {
                // Called before Filters is cast and mapped; the cast throws InvalidCastException
                // if Filters is not an AdjustmentItemFilters.
                profile.ResembleFiltersToSave();
                var filters = _mapper.Map<AdjustmentItemSearchProfile>((Domino.ViewModels.ViewModels.AdjustmentItemFilters)profile.Filters);
                // Ids from every profile go into one list; repeated ids are harmless because it is
                // only used for the lookup.
                idList.AddRange(filters.NodeIdList);
            }

            // Each node becomes a tiny model whose Text joins name and code, for example
            // DisplayName "Cash" and DisplayCode "101" give "Cash (101)".
            var nodes = _treeService.Value.GetNodesByIdList(idList, currentData.Period.Id).Select(a=> new NodeTinyModel
                                                                                                                   {
                                                                                                                       Value = a.Id,
                                                                                                                       Code = a.DisplayCode,
                                                                                                                       Text = $"{a.DisplayName} ({a.DisplayCode})"
                                                                                                                   }).ToList();
            foreach (var profile in profiles)
            {
                // Filters are mapped again from the profile, AdjustmentId is cleared, and only the
                // nodes whose Value appears in that profile's NodeIdList are attached before the
                // mapped object replaces profile.Filters.
                var filters = _mapper.Map<AdjustmentItemSearchProfile>((Domino.ViewModels.ViewModels.AdjustmentItemFilters)profile.Filters);
                filters.AdjustmentId = null;
                filters.Nodes = nodes.Where(a => filters.NodeIdList.Contains(a.Value)).ToList();
                profile.Filters = filters;
            }
        }

        #endregion
    }
}
