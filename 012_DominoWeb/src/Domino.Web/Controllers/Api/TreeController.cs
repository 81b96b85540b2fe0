/*
 * Web API endpoints for trees: a filtered list, create, update, delete, version diffs, sync or
 * restore against the group version, tree settings, and resetting consolidation branches. Each
 * action starts from GetUserData and copies the session's company, period and user onto the
 * incoming model, overwriting whatever the client sent. The work is delegated to lazily resolved
 * tree, node, mapping and workflow services. Failures come back as HTTP 200 with errors in the
 * payload. After changes, most actions mark unmapped periods on the token or refresh the node
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.ServiceLayer.Process;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// These attributes sit on the class, so both filters run for every action below.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class TreeController : ApiControllerBase
    {
        /// <summary>
        /// Lazy&lt;T&gt; builds a service only on the first .Value access, so an action that
        /// returns early never constructs services it does not reach.
        /// </summary>
        private readonly Lazy<ITreeService> _treeService;
        private readonly Lazy<IMappingService> _mappingService;
        private readonly Lazy<INodeService> _nodeService;
        private readonly Lazy<IWorkflowService> _workflowService;

        /// <summary>
        /// The token service and mapper go to the base class, which exposes the token service as
        /// _tokenHandler for the Delete and Post actions.
        /// </summary>
        public TreeController(Lazy<ITreeService> treeService, Lazy<ITokenService> tokenHandler,
            Lazy<IMappingService> mappingService, Lazy<INodeService> nodeService, Lazy<IWorkflowService> workflowService, IMapper mapper)
            : base(tokenHandler, mapper)
        {
            _treeService = treeService;
            _mappingService = mappingService;
            _nodeService = nodeService;
            _workflowService = workflowService;
        }


        [HttpGet, PermissionRequired, Route("api/tree/filterby")]
        public IHttpActionResult FilterBy([FromUri] TreeFilterModel model)
        {
            var currentData = GetUserData();

            // This runs before any line that dereferences Company. A null model, an empty
            // SortProperty or a session without a company gets the insufficient-information
            // response; Period is not checked here.
            if (string.IsNullOrEmpty(model?.SortProperty) || currentData.Company == null)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            // These values come from the session, so company, period and user cannot be chosen
            // through the query string.
            model.CompanyId = currentData.Company.Id;
            model.PeriodId = currentData.Period.Id;
            model.CompanyType = currentData.Company.CompanyType;
            model.UserId = currentData.User.UserId;
            model.IsRootCompany = currentData.Company.IsRoot;

            var result = _treeService.Value.GetTreeListToShow(model);
            // A running consolidation does not block the listing; it only adds a warning to a
            // result that is still returned.
            if (ProcessInfoProvider.HaveConsolidationProcess(currentData.Period.Id))
            {
                result.Warnings.Add(new ErrorMessage { Code = ErrorCodes.ConsolidationIsInProgress });
            }

            return Ok(result);
        }

        [HttpPost, CreatedByInfo, PermissionRequired, CheckPeriod, Route("api/tree/post")]
        public IHttpActionResult Post([FromBody] TreeAddModel model)
        {
            var currentData = GetUserData();

            var resultModel = new ResponseModel<TreeViewModel>();

            // When validation fails, nothing is created, and the response carries an empty Models
            // list plus the errors.
            var validationResult = _treeService.Value.ValidateModelBeforeCreate(model);
            if (validationResult != null && validationResult.Any())
            {
                resultModel.Models = new List<TreeViewModel>();
                resultModel.Errors.AddRange(validationResult);
                return Ok(resultModel);
            }

            // This is read before TreeCreate, so it holds the mapping state as it was before the
            // new tree existed. For tree types other than Account, the && short-circuits to false
            // without calling the service.
            var isMappingEnabled = model.TreeType == TreeType.Account && _treeService.Value.IsMappingEnabled(currentData.Company.Id, currentData.Period.Id);
            resultModel = _treeService.Value.TreeCreate(model, currentData.Period.Id);
            if (resultModel.Errors.Any())
            {
                return Ok(resultModel);
            }

            // Adding an account tree while mapping was not enabled flags the current period on the
            // token with MappingIsNotDone.
            if (model.TreeType == TreeType.Account && !isMappingEnabled)
            {
                _tokenHandler.Value.SetTokenStatusCodeForPeriod(currentData.Period.Id, CustomHttpStatusCodes.MappingIsNotDone);
            }

            // A change-log entry of type New, listing every created model, is written only for
            // inheritable trees created by a group company.
            if (model.IsInheritable && currentData.Company.CompanyType == CompanyType.Group)
            {
                var treeLog = new TreeChangeLogModel
                {
                    PeriodId = currentData.Period.Id,
                    UserId = currentData.User.UserId,
                    TreeLogType = TreeLogType.New,
                };
                treeLog.ChangedObjects.AddRange(resultModel.Models);
                _treeService.Value.SetTreeChangeLog(treeLog);
            }

            // Takes the id of the first created model; null or empty Models gives 0.
            model.Id = resultModel.Models?.FirstOrDefault()?.Id ?? 0;

            return Ok(resultModel);
        }

        [HttpPost, PermissionRequired, CheckPeriod, Route("api/tree/put")]
        public IHttpActionResult Put([FromBody] TreeViewModel model)
        {
            var currentData = GetUserData();

            var resultModel = new ResponseModel<TreeViewModel>();

            // Errors from CheckBeforeUpdateTree stop the action before TreeUpdate is called.
            var validationResult = _treeService.Value.CheckBeforeUpdateTree(model, currentData.Period.Id);
            if (validationResult != null && validationResult.Any())
            {
                resultModel.Models = new List<TreeViewModel>();
                resultModel.Errors.AddRange(validationResult);
                return Ok(resultModel);
            }

            resultModel = _treeService.Value.TreeUpdate(model, currentData.Period.Id, currentData.Company.Id, currentData.User.UserId);
            // Publishing happens only when the update produced no errors and the tree is
            // inheritable under a group company. Only the first returned model is published.
            if (!resultModel.Errors.Any() && model.IsInheritable && currentData.Company.CompanyType == CompanyType.Group)
            {
                _treeService.Value.TreeUpdatePublish(resultModel.Models.FirstOrDefault(), currentData.Period.Id);
            }

            return Ok(resultModel);
        }

        [HttpPost, PermissionRequired, CheckPeriod, Route("api/tree/delete")]
        public async System.Threading.Tasks.Task<IHttpActionResult> Delete([FromBody] IdNameHolderModel<int> model)
        {
            var result = new CommonResponse();

            var currentData = GetUserData();

            // The stored tree is loaded first because its name fills the request model and its
            // creator and flags decide how deletion and caching proceed.
            var tree = _treeService.Value.GetTree<TreeViewModel>(model.Id, currentData.Period.Id);
            model.Name = tree.Name;
            // The tree is "own domain" when the current company created it. For example,
            // CreatedByCategoryId 5 with company Id 5 is own; if that company is a group and the
            // tree is inheritable, isGroupInheritableTree is also true.
            var isOwnDomainTree = tree.CreatedByCategoryId == currentData.Company.Id;
            var isGroupInheritableTree = isOwnDomainTree && tree.IsInheritable && currentData.Company.CompanyType == CompanyType.Group;

            // CheckBeforeDeleteTree returns a single error or null; any error aborts before
            // deletion.
            var checkResult = _treeService.Value.CheckBeforeDeleteTree(model.Id, currentData.Period.Id, isOwnDomainTree, currentData.Company.Id, currentData.Company.CompanyType);
            if (checkResult != null)
            {
                result.Errors.Add(checkResult);
                return Ok(result);
            }

            // Mapping state is captured before TreeDelete, and the token is re-flagged below only
            // when mapping had been enabled beforehand.
            var isMappingEnable = tree.TreeType == TreeType.Account && _treeService.Value.IsMappingEnabled(currentData.Company.Id, currentData.Period.Id);
            _treeService.Value.TreeDelete(model.Id, currentData.Period.Id, isGroupInheritableTree, isOwnDomainTree, currentData.Company.Id, currentData.User.UserId);

            if (isMappingEnable)
            {
                switch (currentData.Company.CompanyType)
                {
                    case CompanyType.Group:
                        // GetMappingEnableState yields period id / enabled pairs, and every period
                        // now disabled is flagged. For example, {10: true, 11: false} flags only
                        // period 11.
                        var periodIds = _treeService.Value.GetMappingEnableState(currentData.Company.Id, currentData.Period.Id).Where(a => !a.Value).Select(a => a.Key).ToList();
                        _tokenHandler.Value.SetTokenStatusCodeForPeriods(periodIds, CustomHttpStatusCodes.MappingIsNotDone);
                        break;

                    // A subsidiary re-checks only the current period after the deletion.
                    case CompanyType.Subsidiary:
                        var isMappingEnableInSelectedPeriod = _treeService.Value.IsMappingEnabled(currentData.Company.Id, currentData.Period.Id);
                        if (!isMappingEnableInSelectedPeriod)
                        {
                            _tokenHandler.Value.SetTokenStatusCodeForPeriod(currentData.Period.Id, CustomHttpStatusCodes.MappingIsNotDone);
                        }

                        break;
                }
            }

            // The node cache is refreshed only when the deleted tree belonged to another company.
            if (!isOwnDomainTree)
            {
                 await _nodeService.Value.AddOrUpdateCachedNodesAsync(currentData.Period.Id, model.Id);
            }

            return Ok(result);
        }

        [HttpGet, PermissionRequired, Route("api/tree/getdifftrees")]
        public IHttpActionResult DiffTrees([FromUri] TreeDiffFilterModel model)
        {
            var currentData = GetUserData();
            model.PeriodId = currentData.Period.Id;
            model.CompanyType = currentData.Company.CompanyType;
            model.CompanyId = currentData.Company.Id;
            model.UserId = currentData.User.UserId;
            // The display name is taken from the stored tree, not from the request.
            model.Name = _treeService.Value.GetTree<TreeViewModel>(model.TreeId, currentData.Period.Id).Name;
            var result = _treeService.Value.GetTreeVersions(model);
            return Ok(result);
        }

        [HttpPost, CheckConsolidationProcess, PermissionRequired, CheckPeriod, Route("api/tree/postsynctrees")]
        public async System.Threading.Tasks.Task<IHttpActionResult> SyncTrees(TreeSyncModel model)
        {
            var response = new TreeSyncResponse();

            var currentData = GetUserData();

            model.PeriodId = currentData.Period.Id;
            model.CompanyId = currentData.Company.Id;
            model.CompanyType = currentData.Company.CompanyType;
            model.UserId = currentData.User.UserId;
            // IsConflict selects between the sync path (group version changed) and the restore
            // path for validation and execution below; IsNewTree selects the separate new-tree
            // path.
            model.IsConflict = _treeService.Value.HasGroupTreeVersionChanged(model.Id, model.PeriodId);
            model.IsNewTree = _treeService.Value.IsNewTree(model.Id, model.PeriodId);

            // This runs before the next line reads model.Tree.
            _treeService.Value.PrepareModelToSyncTree(model);
            model.Name = model.Tree.Name;
            // A new tree skips validation and recalculation. HandleNewTree either returns an
            // error, which aborts, or the cache is refreshed and an empty response is returned.
            if (model.IsNewTree)
            {
                var newTreeResult = _treeService.Value.HandleNewTree(model);
                if (newTreeResult != null)
                {
                    response.Errors.Add(newTreeResult);
                    return Ok(response);
                }
                await _nodeService.Value.AddOrUpdateCachedNodesAsync(currentData.Period.Id, model.Id);
                return Ok(response);
            }
            var validationResult = model.IsConflict ? _treeService.Value.ValidateTreeChangesToSync(model) : _treeService.Value.ValidateTreeChangesToRestore(model);
            if (validationResult.Any())
            {
                response.Errors.AddRange(validationResult);
                return Ok(response);
            }

            // The recalculation model is built from the moved nodes before any change is applied.
            // It brackets the operation: PreparationBeforeOperation runs first and can abort it,
            // and CompletionAfterOperation runs afterwards.
            var recalculationModel =
                await
                    _nodeService.Value.GetRecalculationModelAsync(model.MovedNodesWithParents, model.PeriodId, currentData.Period.ReferencePeriod,
                        model.CompanyId, model.CompanyType, model.Id);

            var htmlErrors = await _workflowService.Value.PreparationBeforeOperation(recalculationModel);
            if (htmlErrors.Any())
            {
                response.Errors.AddRange(htmlErrors);
                return Ok(response);
            } 

            // The response is replaced by the service result. The cache refresh and the completion
            // step run before its errors are checked, so they happen even when sync or restore
            // reports errors.
            response = model.IsConflict ? _treeService.Value.SyncTree(model) : _treeService.Value.RestoreTree(model);
            await _nodeService.Value.AddOrUpdateCachedNodesAsync(currentData.Period.Id, model.Id);
            await _workflowService.Value.CompletionAfterOperation(recalculationModel);

            if (response.Errors.Any())
            {
                return Ok(response);
            }

            // The mapping follow-ups run only after an error-free sync or restore, each on the
            // node list the service returned.
            if (response.NodesToRemoveMappingTemplates.Any())
            {
                _mappingService.Value.DeleteNodeTemplates(model.Id, response.NodesToRemoveMappingTemplates, model.PeriodId);
            }

            if (response.NodesToAutoSetNodeMapping.Any())
            {
                var dataModel = _mappingService.Value.AutoSetNodeMappingBasedOnParentMapping(model.Id, model.PeriodId, response.NodesToAutoSetNodeMapping);
                if (dataModel != null)
                {
                    // Auto-set mappings are recorded as node mapping history.
                    var temp = _mappingService.Value.BuildNodeMappingHistory(dataModel);
                    _mappingService.Value.SetNodeMappingHistories(temp);
                }
            }

            if (response.NodesToAutoChangeNodeMapping.Any())
            {
                var dataModels = _mappingService.Value.ChangeNodeMappingBasedOnParentMapping(model.Id, model.PeriodId, response.NodesToAutoChangeNodeMapping);
                if (dataModels != null)
                {
                    // Item1 holds histories to delete and is used only when present with a
                    // non-empty IdList. Item2 is the data for the new histories.
                    if (dataModels.Item1 != null && dataModels.Item1.IdList.Any())
                    {
                        _mappingService.Value.DeleteNodeMappingHistories(dataModels.Item1);
                    }

                    var temp = _mappingService.Value.BuildNodeMappingHistory(dataModels.Item2);
                    _mappingService.Value.SetNodeMappingHistories(temp);
                }
            }

            return Ok(response);
        }

        [HttpGet, PermissionRequired(PermissionType.HierarchyMapping), Route("api/tree/gettreesetting")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetTreeSetting()
        {
            var currentData = GetUserData();
            // Settings are scoped to the session's period, company, root flag and reference
            // period.
            var resultModel = await _treeService.Value.GetTreeSettingsAsync(currentData.Period.Id, currentData.Company.Id, currentData.Company.IsRoot, currentData.Period.ReferencePeriod);
            return Ok(resultModel);
        }

        [HttpPost, PermissionRequired, CheckPeriod, Route("api/tree/puttreesetting")]
        public async System.Threading.Tasks.Task<IHttpActionResult> PutTreeSetting([FromBody] TreeSettingPutModel model)
        {
            var currentData = GetUserData();
            var returnModel = new ReturnModel<TreeSettingModel>();
            model.PeriodId = currentData.Period.Id;
            model.ReferencePeriod = currentData.Period.ReferencePeriod;
            model.CompanyId = currentData.Company.Id;
            model.CompanyType = currentData.Company.CompanyType;
            model.IsRootGroup = currentData.Company.IsRoot;
            model.UserId = currentData.User.UserId;
            // Preparation runs before validation, and validation errors return before
            // PutTreeSettingAsync writes anything.
            await _treeService.Value.PrepareTreeSettingsToEditAsync(model);
            var result = await _treeService.Value.ValidateTreeSettingsToEditAsync(model);
            if (result.Errors.Any())
            {
                returnModel.Errors.AddRange(result.Errors);
                return Ok(returnModel);
            }

            returnModel.Warnings = await _treeService.Value.PutTreeSettingAsync(model);
            // After saving, settings are reloaded so the response reflects the stored state rather
            // than the request.
            returnModel.Model = await _treeService.Value.GetTreeSettingsAsync(currentData.Period.Id, currentData.Company.Id, currentData.Company.IsRoot, currentData.Period.ReferencePeriod);

            if (model.DeletedConsolidationNodes.Any())
            {
                // Deleted consolidation nodes are grouped by tree root, giving one template
                // deletion per root. For example, nodes 4 and 7 under root 2 plus node 9 under
                // root 3 produce two calls.
                foreach (var item in model.DeletedConsolidationNodes.GroupBy(a => a.RootId).ToList())
                {
                    var rootId = item.Key.Value;
                    var deletedNodesIds = item.Select(a => a.Id).ToList();
                    _mappingService.Value.DeleteNodeTemplates(rootId, deletedNodesIds, model.PeriodId);
                }
            }

            if (model.AddedConsolidationNodes.Any())
            {
                // Added nodes without a RootId are skipped. Each root's added nodes get mappings
                // derived from their parents, recorded as history.
                foreach (var item in model.AddedConsolidationNodes.Where(a=>a.RootId != null).GroupBy(a => a.RootId.Value).ToList())
                {
                    var addedNodeIds = item.Select(a => a.Id).ToList();
                    var dataModel = _mappingService.Value.AutoSetNodeMappingBasedOnParentMapping(item.Key, model.PeriodId, addedNodeIds);
                    if (dataModel != null)
                    {
                        var changesHistory = _mappingService.Value.BuildNodeMappingHistory(dataModel);
                        _mappingService.Value.SetNodeMappingHistories(changesHistory);
                    }
                }
            }

            // A null tree id is passed here, whereas the other actions pass a specific tree.
            await _nodeService.Value.AddOrUpdateCachedNodesAsync(currentData.Period.Id, null);

            return Ok(returnModel);
        }

        [HttpPost, PermissionRequired, CheckPeriod, Route("api/tree/postresetbranch")]
        public async System.Threading.Tasks.Task<IHttpActionResult> ResetConsolidationBranch([FromBody] ConsolidationNodeResetModel model)
        {
            var currentData = GetUserData();
            var response = new ResponseModel<NodeRefreshModel>();

            model.PeriodId = currentData.Period.Id;
            model.ReferencePeriod = currentData.Period.ReferencePeriod;
            model.CompanyId = currentData.Company.Id;
            model.CompanyType = currentData.Company.CompanyType;
            model.UserId = currentData.User.UserId;
            // The name is looked up from the stored tree before validation.
            model.Name = _treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name;
            var error = _treeService.Value.ValidateConsolidationBranchToReset(model);
            if (error != null)
            {
                response.Errors.Add(error);
                return Ok(response);
            }

            // The reset returns an error or null; an error is added to the response, but the cache
            // refresh below still runs.
            var result = await _treeService.Value.ResetConsolidationBranchesToSetting(model);
            if (result != null)
            {
                response.Errors.Add(result);
            }

            // Refreshed nodes are returned only for a positive NodeId with no errors, covering
            // that node's descendants and master branch but not its ancestors or affected nodes.
            if (model.NodeId > 0 && !response.Errors.Any())
            {
                response.Models = _treeService.Value.GetRefreshedNodes(new GetRefreshedNodesModel
                {
                    NodeIdList = new List<int> { model.NodeId },
                    PeriodId = model.PeriodId,
                    TreeId = model.TreeId,
                    CompanyType = model.CompanyType,
                    WithAncestors = false,
                    WithDescendents = true,
                    WithEffected = false,
                    WithMasterBranch = true
                });
            }

            await _nodeService.Value.AddOrUpdateCachedNodesAsync(currentData.Period.Id, model.TreeId);

            return Ok(response);
        }
    }
}
