/*
 * Web API endpoints for building and querying mappings between balance sheets and trees, and
 * between nodes of two trees, plus the substitute-node rules used during mapping. Each action
 * reads the session user with GetUserData and writes the period, and sometimes company, user and
 * company type, onto the incoming model, so client values for those fields are replaced. Each
 * action then hands off to the lazily resolved mapping, tree or workflow service. Balance-sheet
 * writes are committed through the unit of work's BulkCommit inside the action. Validation
 * failures come back as 200 OK with the messages in the response body's Errors list, not as an
 * HTTP error status.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.ServiceLayer;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Domino.Security.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Domino.DomainClasses;
using Domino.Security.Handler;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// These two filters apply to every action below, in addition to each action's own attributes.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class MappingController : ApiControllerBase
    {
        /// <summary>
        /// Used only by the balance-sheet branches of PostMapping and DeleteMapping to call
        /// BulkCommit.
        /// </summary>
        private readonly IUnitOfWork _uow;
        /// <summary>
        /// Lazy wrappers mean a service is resolved only when an action first reads its Value, so
        /// endpoints that never touch a service don't build it.
        /// </summary>
        private readonly Lazy<IMappingService> _mappingService;
        private readonly Lazy<ITreeService> _treeService;
        private readonly Lazy<IWorkflowService> _workflowService;

        /// <summary>
        /// commonService, tokenHandler and mapper go to the base class; the _commonService used by
        /// the actions is inherited from there rather than declared here.
        /// </summary>
        public MappingController(IUnitOfWork uow,
                                 Lazy<IMappingService> mappingService,
                                 Lazy<ITreeService> treeService,
                                 Lazy<IWorkflowService> workflowService,
                                 Lazy<ICommonService> commonService,
                                 Lazy<ITokenService> tokenHandler,
                                 IMapper mapper)
            : base(commonService, tokenHandler, mapper)
        {
            _uow = uow;
            _mappingService = mappingService;
            _treeService = treeService;
            _workflowService = workflowService;
        }

        [HttpGet]
        [PermissionRequired(PermissionType.GetTrees)]
        [Route("api/mapping/gettreelistwithfiles")]
        public IHttpActionResult TreeListWithFiles()
        {
            var user = GetUserData();
            // Mapping must be enabled for the user's company in the current period; otherwise the
            // action returns the InsufficientInformation response and loads no trees.
            if (!_treeService.Value.IsMappingEnabled(user.Company.Id,
                                                     user.Period.Id))
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }


            var model = _mappingService.Value.GetTreesWithFiles(user.Period.Id, user.Company.Id);
            return Ok(model);
        }

        [HttpGet]
        [Route("api/mapping/filterby")]
        public IHttpActionResult FilterBy([FromUri] MappingTreeFilterModel model)
        {
            // Period, company, user and company type come from the session, so these filter fields
            // can't be chosen by the caller.
            var user = GetUserData();
            model.PeriodId = user.Period.Id;
            model.CompanyId = user.Company.Id;
            model.UserId = user.User.UserId;
            model.CompanyType = user.Company.CompanyType;
            var result = new MappingTreeRootModel();

            // A MappingType that matches neither case falls through and returns the empty
            // MappingTreeRootModel created above.
            switch (model.MappingType)
            {
                case MappingType.BalanceSheet:
                    // The action carries no PermissionRequired attribute, so each mapping kind
                    // checks its own permission here before any data is read.
                    if (!UserHasPermission(PermissionType.GetMappingData))
                    {
                        return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());
                    }
                    // NameList is filled in a fixed order: balance sheet name first, then tree
                    // name; the Tree case below adds only the tree name.
                    model.NameList.Add(_commonService.Value.GetEntityName(model.SheetId, ControllerName.BalanceSheet));
                    model.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name);
                    result = _mappingService.Value.PrepareTreeForBalanceSheetMapping(model);
                    break;
                case MappingType.Tree:
                    if (!UserHasPermission(PermissionType.GetTreeMappingData))
                    {
                        return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());
                    }
                    model.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name);
                    // Only MappingSide.Destination selects the destination preparation; every
                    // other value, including an unset one, prepares the source tree.
                    result = model.MappingSide == MappingSide.Destination ? _mappingService.Value.PrepareDestinationTreeForTreeMapping(model) : _mappingService.Value.PrepareSourceTreeForTreeMapping(model);
                    break;
            }

            return Ok(result);
        }

        [HttpGet]
        [PermissionRequired(PermissionType.GetMappingData)]
        [Route("api/mappingdata/filterby")]
        public IHttpActionResult MapDataFilterBy([FromUri] MappingDataFilterModel model)
        {
            var user = GetUserData();
            // Unlike TreeListWithFiles, this check reads the MappingEnabled flag stored on the
            // session's company instead of asking the tree service.
            if (!user.Company.MappingEnabled)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            // Only the period is taken from the session; any other scoping values stay as the
            // client sent them.
            model.PeriodId = user.Period.Id;
            var data = _mappingService.Value.MapDataFilterBy(model);

            return Ok(data);
        }

        [HttpGet]
        [PermissionRequired(PermissionType.GetMappingData)]
        [Route("api/mappingdata/getdatacollection")]
        public IHttpActionResult GetDataCollection([FromUri] MappingDataCollectionModel model)
        {
            var user = GetUserData();
            // The period is forced from the session before the service builds the collection.
            model.PeriodId = user.Period.Id;
            var data = _mappingService.Value.MapCollectionData(model);

            return Ok(data);
        }

        [HttpPost]
        [CreatedByInfo]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [Route("api/mapping/post")]
        public IHttpActionResult PostMapping([FromBody] MappingDataAddModel model)
        {
            var result = new MappingResponseModel();
            var user = GetUserData();
            model.PeriodId = user.Period.Id;
            // A MappingType that matches neither case skips all writes and returns the empty
            // MappingResponseModel.
            switch (model.MappingType)
            {
                case MappingType.BalanceSheet:
                    if (!UserHasPermission(PermissionType.GetMappingData))
                    {
                        return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());
                    }
                    model.NameList.Add(_commonService.Value.GetEntityName(model.BalanceSheetId, ControllerName.BalanceSheet));
                    model.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name);
                    // Validation runs before anything is written, so a non-null error returns
                    // early with no changes to commit.
                    var validationError = _mappingService.Value.CheckToPostBalanceSheetMapping(model);
                    if (validationError != null)
                    {
                        result.Errors.Add(validationError);
                        return Ok(result);
                    }
                    // The service result replaces the local response; if it carries errors the
                    // action returns before the template is saved or anything is committed.
                    result = _mappingService.Value.SetBalanceSheetMapping(model);
                    if (result.Errors.Any())
                    {
                        return Ok(result);
                    }
                    // The template is saved together with the mapping in one BulkCommit.
                    _mappingService.Value.SetMappingTemplate(model);
                    _uow.BulkCommit();
                    // A second BulkCommit runs only when AutoCompleteBalanceSheetMappings returns
                    // true, after the first commit has already been made.
                    if (_mappingService.Value.AutoCompleteBalanceSheetMappings(model))
                    {
                        _uow.BulkCommit();
                    }
                    break;
                case MappingType.Tree:
                    if (!UserHasPermission(PermissionType.GetTreeMappingData))
                    {
                        return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());
                    }
                    // The Tree branch puts only the tree name in NameList and makes no BulkCommit
                    // call in this action.
                    model.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name);

                    var error = _mappingService.Value.CheckToPostTreeMapping(model);
                    if (error != null)
                    {
                        result.Errors.Add(error);
                        return Ok(result);
                    }

                    _mappingService.Value.SetTreeMapping(model);
                    // The response carries the refreshed mappings of the destination NodeId and
                    // the source nodes from IdList still left to display, built after
                    // SetTreeMapping so they include the new mapping.
                    result.DestNodes = _mappingService.Value.GetNodeMappingsToDisplay(model.PeriodId, model.TreeId, model.NodeId);
                    result.SourceNodes = _mappingService.Value.GetRemainedSourceNodesToDisplay(model.PeriodId, model.TreeId, model.IdList, model.ShowMapped, true);

                    // History is built from the same model after the mapping is set and is stored
                    // in its own call.
                    var histories = _mappingService.Value.BuildNodeMappingHistory(model);
                    _mappingService.Value.SetNodeMappingHistories(histories);
                    break;
            }

            return Ok(result);
        }

        [HttpPost]
        [CreatedByInfo]
        [CheckConsolidationProcess]
        [PermissionRequired(PermissionType.GetTreeMappingData)]
        [CheckPeriod]
        [Route("api/mapping/autopost")]
        public IHttpActionResult AutoPostMapping([FromBody] MappingDataAddModel model)
        {
            // This endpoint handles only tree mapping, so the permission is enforced by the
            // attribute instead of a MappingType switch.
            var result = new CommonResponse();
            var user = GetUserData();
            model.PeriodId = user.Period.Id;
            // Company type is forced here as well; PostMapping does not set it.
            model.CompanyType = user.Company.CompanyType;

            model.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name);
            var validationError = _mappingService.Value.CheckToPostTreeMapping(model);
            if (validationError != null)
            {
                result.Errors.Add(validationError);
                return Ok(result);
            }

            // With no candidate source nodes the action returns an empty success response and
            // writes no history.
            var sourceNodes = _mappingService.Value.GetNodeMappingSourceNodes(model);
            if (!sourceNodes.Any())
            {
                return Ok(result);
            }

            // Destination candidates are derived from the source nodes just found, so this call
            // must follow GetNodeMappingSourceNodes.
            var destNodes = _mappingService.Value.GetNodeMappingDestinationNodes(model, sourceNodes);
            var warning = _mappingService.Value.SetAutoNodeMapping(sourceNodes, destNodes, model);

            // A warning from automatic mapping doesn't stop the action; history is still built and
            // saved below.
            if (warning != null)
            {
                result.Warnings.Add(warning);
            }

            var histories = _mappingService.Value.BuildNodeMappingHistory(model);
            _mappingService.Value.SetNodeMappingHistories(histories);

            return Ok(result);
        }

        [HttpPost]
        [CreatedByInfo]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [Route("api/mapping/delete")]
        public IHttpActionResult DeleteMapping([FromBody] MappingDataDeleteModel model)
        {
            var result = new MappingResponseModel();
            var user = GetUserData();
            model.PeriodId = user.Period.Id;
            switch (model.MappingType)
            {
                case MappingType.BalanceSheet:
                    if (!UserHasPermission(PermissionType.GetMappingData))
                    {
                        return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());
                    }
                    model.NameList.Add(_commonService.Value.GetEntityName(model.BalanceSheetId, ControllerName.BalanceSheet));
                    model.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name);
                    // Codes is replaced by the service's list of mapped data to cancel before
                    // validation, so IsCancellationAllowed checks that list and ignores any codes
                    // the client sent.
                    model.Codes = _mappingService.Value.GetMappedDataToCancel(model);
                    var validationError = _mappingService.Value.IsCancellationAllowed(model);
                    if (validationError != null)
                    {
                        result.Errors.Add(validationError);
                        return Ok(result);
                    }

                    // Stays false unless DeleteApplyMappingRulesHistory runs and sets it through
                    // its out parameter.
                    var isServerNodeDeleted = false;
                    // Starts with the node being unmapped; parents of any group nodes removed
                    // below are added so every affected branch is refreshed.
                    var ancestors = new List<int> { model.NodeId };
                    var mapped = _mappingService.Value.CancelBalanceSheetMapping(model);
                    result.BalanceDataList = _mappingService.Value.GetCanceledBalanceDataList(model.BalanceSheetId, model.Codes);
                    // Item1 holds rule-mapped entries whose rule history is deleted; Item2 holds
                    // the codes to leave out of template removal.
                    var ruleFinalTuple = _mappingService.Value.FindMappedCodesByRule(model);
                    if (ruleFinalTuple.Item1.Any())
                    {
                        _mappingService.Value.DeleteApplyMappingRulesHistory(model, ruleFinalTuple.Item1, out isServerNodeDeleted);
                    }

                    // For example, Codes {A, B, C} with Item2 {B} becomes {A, C}; if every code
                    // was rule-mapped the list is empty and no template is removed.
                    model.Codes = model.Codes.Except(ruleFinalTuple.Item2).ToList();

                    if (model.Codes.Any())
                    {
                        _mappingService.Value.RemoveMappingTemplate(model);
                    }
                    // The cancellation, rule-history deletion and template removal are committed
                    // together before the systematic-node check runs.
                    _uow.BulkCommit();
                    // Systematic-node cleanup runs only when rule history deletion reported a
                    // deleted server node and CancelBalanceSheetMapping returned true.
                    if (isServerNodeDeleted && mapped)
                    {
                        // JustFirstError is set on the request; any warning returned comes back as
                        // Item2 and is added to the response without stopping the delete.
                        var systematicNodes = _treeService.Value.CheckSystematicNodesToRemove(new NodeDeleteModel
                        {
                            IdList = new List<int> { model.NodeId },
                            PeriodId = model.PeriodId,
                            CompanyId = user.Company.Id,
                            CompanyType = user.Company.CompanyType,
                            TreeId = model.TreeId,
                            JustFirstError = true
                        });

                        if (systematicNodes.Item2 != null)
                        {
                            result.Warnings.Add(systematicNodes.Item2);
                        }

                        if (systematicNodes.Item1.Any())
                        {
                            var nodes = _treeService.Value.GetNodesByIdList(systematicNodes.Item1, model.PeriodId);
                            // Each removed node's ParentId is read with .Value and duplicates are
                            // dropped; removing nodes 7 and 8 under parent 3 adds 3 once, giving
                            // ancestors {NodeId, 3}.
                            ancestors.AddRange(nodes.Select(a => a.ParentId.Value).Distinct());
                            _treeService.Value.RemoveGroupNodes(systematicNodes.Item1, model.PeriodId);
                        }
                    }

                    // The refreshed nodes are built from the ancestor list, so branches whose
                    // group nodes were removed are reloaded as well.
                    result.Model = _mappingService.Value.GetRefreshedMappingNodes(ancestors, model.PeriodId, model.TreeId, model.BalanceSheetId);
                    break;
                case MappingType.Tree:
                    if (!UserHasPermission(PermissionType.GetTreeMappingData))
                    {
                        return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());
                    }
                    model.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name);
                    // IdList is replaced by the source nodes the service finds for cancellation;
                    // the cancel, the remaining-source display and the history deletion below all
                    // use that list.
                    model.IdList = _mappingService.Value.GetSourceNodesToCancelMapping(model);
                    _mappingService.Value.CancelTreeMapping(model);
                    result.DestNodes = _mappingService.Value.GetNodeMappingsToDisplay(model.PeriodId, model.TreeId, model.NodeId);
                    // Unlike PostMapping, the trailing flag isn't passed here, so the service's
                    // default applies.
                    result.SourceNodes = _mappingService.Value.GetRemainedSourceNodesToDisplay(model.PeriodId, model.TreeId, model.IdList, model.ShowMapped);
                    // Node mapping histories are deleted after the cancellation and after the
                    // display lists are built.
                    _mappingService.Value.DeleteNodeMappingHistories(model);
                    break;
            }

            return Ok(result);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/mapping/postchangemappingresult")]
        public async Task<IHttpActionResult> ChangeMappingResult([FromBody] MappingResultProcessModel model)
        {
            var user = GetUserData();
            model.PeriodId = user.Period.Id;
            model.CompanyId = user.Company.Id;
            model.UserId = user.User.UserId;
            model.CompanyType = user.Company.CompanyType;
            // The workflow service call is awaited, and its result becomes the Models of the
            // response wrapper.
            var result = new ResponseModel<MappingResultMessage> { Models = await _workflowService.Value.MappingResultChangeAsync(model) };
            return Ok(result);
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/substitutenode/filterby")]
        public IHttpActionResult GetSubstituteNodes([FromUri] MappingRuleFilterModel model)
        {
            var user = GetUserData();
            // Period and company come from the session; the remaining filter fields are passed
            // through unchanged.
            model.PeriodId = user.Period.Id;
            model.CompanyId = user.Company.Id;
            var data = _mappingService.Value.GetSubstituteNodes(model);

            return Ok(data);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/substitutenode/post")]
        public IHttpActionResult PostSubstituteNode([FromBody] MappingRuleAddModel model)
        {
            var result = new ResponseModel<MappingRuleViewModel>();
            var period = GetUserData().Period;
            model.PeriodId = period.Id;
            // On a validation error the empty response carries only that error; otherwise it is
            // replaced entirely by the service's result.
            var validationError = _mappingService.Value.SubstitudeNodeValidation(model);
            if (validationError != null)
            {
                result.Errors.Add(validationError);
            }

            else
            {
                result = _mappingService.Value.AddSubstituteNode(model);
            }
            return Ok(result);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/substitutenode/put")]
        public IHttpActionResult PutSubstituteNode([FromBody] MappingRuleAddModel model)
        {
            var result = new ResponseModel<MappingRuleViewModel>();
            var period = GetUserData().Period;
            model.PeriodId = period.Id;
            // Uses the same validation as PostSubstituteNode before editing the substitute node.
            var validationError = _mappingService.Value.SubstitudeNodeValidation(model);
            if (validationError != null)
            {
                result.Errors.Add(validationError);
            }
            else
            {
                result = _mappingService.Value.EditSubstituteNode(model);
            }
            return Ok(result);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/substitutenode/delete")]
        public IHttpActionResult DeleteSubstituteNode([FromBody] IdCollectionContainerModel<int> model)
        {
            // The ids are passed straight to the service with no validation here, and an empty
            // response is returned whatever the outcome.
            _mappingService.Value.DeleteSubstituteNodes(model.IdList);
            var result = new ResponseModel<MappingRuleViewModel>();
            return Ok(result);
        }
    }
}
