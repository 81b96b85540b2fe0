/*
 * Exposes HTTP endpoints for working on the nodes of a tree: listing, deleting, changing type,
 * copying or moving, editing, reading value parts, starting a node report and name autocomplete.
 * Each action first reads the caller's period, company and user from the token through GetUserData
 * and writes them onto the incoming model, so client-sent values for those fields are replaced.
 * Writing actions call ITreeService for checks and changes. For subsidiary companies they may also
 * clear mapping templates and write a tree change log. They end by refreshing the node cache
 * through INodeService. Validation failures are returned as errors inside a 200 response, not as
 * HTTP error codes.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace Domino.Web.Controllers.Api
{
    [CheckSession]

    [ApiValidateAntiForgeryToken]
    public partial class NodeController : ControllersBase.ApiControllerBase
    {
        /// <summary>
        /// Each service is wrapped in Lazy, so it is only resolved on the first .Value access; an
        /// action pays only for the services it touches.
        /// </summary>
        private readonly Lazy<ITreeService> _treeService;
        private readonly Lazy<IPeriodService> _periodService;
        private readonly Lazy<IProcessService> _processService;
        private readonly Lazy<IMappingService> _mappingService;
        private readonly Lazy<INodeService> _nodeService;
        private readonly Lazy<IWorkflowService> _workflowService;

        /// <summary>
        /// The token service and mapper go to the base class; Put later reaches the token service
        /// through the inherited _tokenHandler field.
        /// </summary>
        public NodeController(Lazy<ITreeService> treeService, Lazy<IProcessService> processService, Lazy<IMappingService> mappingService, Lazy<IPeriodService> periodService, Lazy<ITokenService> tokenHandler, Lazy<INodeService> nodeService, Lazy<IWorkflowService> workflowService, IMapper mapper) : base(tokenHandler, mapper)
        {
            _treeService = treeService;
            _processService = processService;
            _mappingService = mappingService;
            _periodService = periodService;
            _nodeService = nodeService;
            _workflowService = workflowService;
        }

        [HttpGet]
        [PermissionRequired(PermissionType.ChangeStructure)]
        [Route("api/tree/getnode")]
        public IHttpActionResult FilterBy([FromUri]NodeFilterModel model)
        {
            // Period, company and company type come from the token and overwrite whatever the
            // query string carried.
            MiniTokenData currentData = GetUserData();
            model.PeriodId = currentData.Period.Id;
            model.CompanyId = currentData.Company.Id;
            model.CompanyType = currentData.Company.CompanyType;
            // The tree name is looked up from TreeId and the token's period and stored on the
            // filter before NodeFilterBy runs.
            model.Name = _treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name;
            NodePageModel result = _treeService.Value.NodeFilterBy(model);
            return Ok(result);
        }

        [HttpPost]
        [CheckPeriod]
        [CheckConsolidationProcess]
        [PermissionRequired]
        [Route("api/tree/deletenode")]
        public async Task<IHttpActionResult> Delete([FromBody] NodeDeleteModel model)
        {
            // A CommonResponse is returned in both the failure and the success paths; on success
            // its Errors list is simply left empty.
            var result = new CommonResponse();
            MiniTokenData currentData = GetUserData();
            model.PeriodId = currentData.Period.Id;
            model.ReferencePeriod = currentData.Period.ReferencePeriod;
            model.CompanyType =  currentData.Company.CompanyType;
            model.CompanyId = currentData.Company.Id;
            model.IsRootGroup = currentData.Company.IsRoot;
            // Nodes are loaded before anything is removed, because both the name list and
            // CheckNodesToDelete need their state as it was before deletion.
            List<NodeViewModel> nodeList = _treeService.Value.GetNodesByIdList(model.IdList, model.PeriodId, false, false);
            model.NameList = nodeList.Select(a => a.Name).ToList();

            // A non-null message stops the action before any data changes, and the error goes back
            // inside an OK response.
            ErrorMessage errorMessage = _treeService.Value.CheckNodesToDelete(model,nodeList);
            if (errorMessage != null)
            {
                result.Errors.Add(errorMessage);
                return Ok(result);
            }
            
            // Only after the checks pass are the nodes removed, keyed by the token's period.
            _treeService.Value.RemoveGroupNodes(model.IdList, currentData.Period.Id);

            TreeViewModel tree = _treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId);

            // Node templates are cleared only when both conditions hold: the tree is the default
            // view and the caller is a subsidiary.
            if (tree.TreeType == TreeType.DefaultView && model.CompanyType== CompanyType.Subsidiary)
            {
                _mappingService.Value.DeleteNodeTemplates(model.TreeId, model.IdList, model.PeriodId);
            }

            // Change logging is limited to inheritable trees edited by a subsidiary; the deleted
            // ids are recorded under DeleteNode.
            if (tree.IsInheritable && model.CompanyType == CompanyType.Subsidiary)
            {
                TreeChangeLogModel treeResultModel = new TreeChangeLogModel
                {
                    PeriodId = currentData.Period.Id,
                    UserId = currentData.User.UserId,
                    CompanyId = currentData.Company.Id,
                    TreeLogType = TreeLogType.DeleteNode,
                    TreeId = model.TreeId,
                };
                treeResultModel.ChangedObjects.Add(model.IdList);
                _treeService.Value.SetTreeChangeLog(treeResultModel);
            }

            // The cache for this period and tree is rebuilt last, so it reflects the removal and
            // any template and log changes.
            await _nodeService.Value.AddOrUpdateCachedNodesAsync(model.PeriodId, model.TreeId);

            return Ok(result);
        }

        [HttpPost]
        [CheckPeriod]
        [CheckConsolidationProcess]
        [PermissionRequired]
        [Route("api/tree/putNodeType")]
        public async Task<IHttpActionResult> PutNodeType([FromBody]IdNameHolderModel<int> model)
        {
             MiniTokenData currentData = GetUserData();
            ResponseModel<NodeRefreshModel> response = new ResponseModel<NodeRefreshModel>();
            // The pre-check runs on the node id alone. If it returns a message, the node type is
            // left untouched.
            ErrorMessage checkingResult = _treeService.Value.CheckBeforeChangeNodeType(model.Id, currentData.Period.Id,currentData.Company.CompanyType,currentData.Company.Id);
            if (checkingResult!=null)
            {
                response.Errors.Add(checkingResult);
                return Ok(response);
            }

            NodeViewModel nodeViewModel = _treeService.Value.GetNode(model.Id, currentData.Period.Id);
            // The node's display name, when present, replaces the name sent by the client.
            model.Name = nodeViewModel.DisplayName ?? model.Name;
            // The type is toggled: a Group becomes an Account, and any other type becomes a Group.
            NodeType nodeType = nodeViewModel.NodeType == NodeType.Group ? NodeType.Account : NodeType.Group;
            // ChangeNodeType returns the ids of all nodes it touched. That list drives the
            // refresh, template cleanup and change log below.
            List<int> updatedNodeIdList = _treeService.Value.ChangeNodeType(model.Id, nodeType, currentData.Period.Id);
            // The node is read again after the change, so the checks below see its new NodeType;
            // RootId must have a value to find the tree.
            nodeViewModel = _treeService.Value.GetNode(model.Id, currentData.Period.Id);
            TreeViewModel tree = _treeService.Value.GetTree<TreeViewModel>(nodeViewModel.RootId.Value, currentData.Period.Id);
            // Only the touched nodes are refreshed; ancestors, descendants and affected nodes are
            // switched off.
            response.Models = _treeService.Value.GetRefreshedNodes(new GetRefreshedNodesModel
            {
                NodeIdList = updatedNodeIdList,
                PeriodId = currentData.Period.Id,
                TreeId = tree.Id,
                CompanyType = currentData.Company.CompanyType,
                WithAncestors = false,
                WithDescendents = false,
                WithEffected = false
            });

            // Templates are deleted only if the node is now a Group assigned on both levels and
            // the caller is a subsidiary. A node just turned into an Account skips this.
            if (nodeViewModel.AssignmentType == AssignmentType.OnBothLevels && nodeViewModel.NodeType == NodeType.Group)
            {
                if (currentData.Company.CompanyType == CompanyType.Subsidiary)
                {
                    _mappingService.Value.DeleteNodeTemplates(nodeViewModel.RootId.Value, updatedNodeIdList, currentData.Period.Id);
                }
            }

            if (tree.IsInheritable && currentData.Company.CompanyType == CompanyType.Subsidiary)
            {
                TreeChangeLogModel treeResultModel = new TreeChangeLogModel
                {
                    PeriodId = currentData.Period.Id,
                    UserId = currentData.User.UserId,
                    CompanyId = currentData.Company.Id,
                    TreeLogType = TreeLogType.NodeTypeChange,
                    TreeId = tree.Id,
                };
                treeResultModel.ChangedObjects.Add(updatedNodeIdList);
                _treeService.Value.SetTreeChangeLog(treeResultModel);
            }

            // The cache is refreshed with the tree id taken from the re-read node's root, not from
            // the request.
            await _nodeService.Value.AddOrUpdateCachedNodesAsync(currentData.Period.Id, tree.Id);

            return Ok(response);
        }

        [HttpPost]
        [CheckPeriod]
        [CheckConsolidationProcess]
        [PermissionRequired]
        [CreatedByInfo]
        [Route("api/tree/putpaste")]
        public async Task<IHttpActionResult> Paste(NodePasteModel model)
        {
            ResponseModel<NodeRefreshModel> response = new ResponseModel<NodeRefreshModel>();
            // Starts empty. If neither IsCopy nor IsCut is set, or a check fails, it stays empty
            // and no refresh or change log happens.
            List<int> refreshedNodes = new List<int>();
            MiniTokenData currentData = GetUserData();
            model.PeriodId = currentData.Period.Id;
            model.CompanyId = currentData.Company.Id;
            model.CompanyType = currentData.Company.CompanyType;
            model.UserId = currentData.User.UserId;
            TreeViewModel root = _treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId);
            // Automatic mapping applies only for a non-root company pasting into a mappable tree
            // created by another company. For example, company 7 (not root) pasting into a
            // mappable tree created by company 3 gives true.
            bool needsAutoMapping = !currentData.Company.IsRoot && root.CreatedByCategoryId != model.CompanyId && root.IsMappable;

            if (model.IsCopy)
            {
                List<NodeViewModel> nodes = _treeService.Value.GetNodesToCopy(model);
                // Names for error messages prefer DisplayName and fall back to Name.
                model.NameList = nodes.Select(a => a.DisplayName ?? a.Name).ToList();

                ErrorMessage errorMessage = _treeService.Value.CheckNodesToCopy(model, nodes);

                if (errorMessage != null)
                {
                    response.Errors.Add(errorMessage);
                }
                else
                {
                    // CopyNodeGroups returns the ids of the newly created nodes; these are the
                    // nodes given parent-based mappings.
                    refreshedNodes = _treeService.Value.CopyNodeGroups(model, nodes);
                    if (needsAutoMapping)
                    {
                        MappingDataAddModel addData = _mappingService.Value.AutoSetNodeMappingBasedOnParentMapping(model.TreeId, model.PeriodId, refreshedNodes);
                        // A null result means there is nothing to map, so no history is built or
                        // stored.
                        if (addData != null)
                        {
                            List<NodeMappingHistory> addingHistories = _mappingService.Value.BuildNodeMappingHistory(addData);
                            _mappingService.Value.SetNodeMappingHistories(addingHistories);
                        }
                    }

                    await _nodeService.Value.AddOrUpdateCachedNodesAsync(model.PeriodId, model.TreeId);

                }
            }
            else if (model.IsCut)
            {
                // The node being moved is loaded so its display name can replace the client-sent
                // name before CheckBeforeCut.
                NodeViewModel node = _treeService.Value.GetNode(model.NodeId, model.PeriodId);
                model.Name = node.DisplayName ?? model.Name;

                ErrorMessage cutErrorMessage = _treeService.Value.CheckBeforeCut(model);
                if (cutErrorMessage != null)
                {
                    response.Errors.Add(cutErrorMessage);
                }
                else
                {
                    // The recalculation model is built from the node's current and new parent
                    // before the move, and the workflow preparation runs on it. Any returned error
                    // cancels the cut.
                    RecalculationModel recalculationModel = await _nodeService.Value.GetRecalculationModelAsync(model.NodeId, model.NewParentId, model.PeriodId, currentData.Period.ReferencePeriod, model.CompanyId, model.CompanyType);
                    List<ErrorMessage> errorMessages = await _workflowService.Value.PreparationBeforeOperation(recalculationModel);

                    if (errorMessages.Any())
                    {
                        response.Errors.AddRange(errorMessages);
                    }
                    else
                    {
                        // The move happens only after preparation succeeds, and the cache is
                        // refreshed before the workflow completion step runs.
                        refreshedNodes = _treeService.Value.CutNodes(model);
                        await _nodeService.Value.AddOrUpdateCachedNodesAsync(model.PeriodId, model.TreeId);

                        // CompletionAfterOperation reports further nodes it updated; these join
                        // the refreshed set so the client gets them as well.
                        RecalculationResultModel resultModel = await _workflowService.Value.CompletionAfterOperation(recalculationModel);
                        refreshedNodes.AddRange(resultModel.UpdatedNodes);
                        if (needsAutoMapping)
                        {
                            // Only the moved node is remapped. Item1 holds mappings to remove and
                            // Item2 the mappings to add from the new parent.
                            Tuple<MappingDataDeleteModel, MappingDataAddModel> changeData = _mappingService.Value.ChangeNodeMappingBasedOnParentMapping(model.TreeId, model.PeriodId, new List<int> { model.NodeId });
                            if (changeData != null)
                            {
                                // Old histories are deleted only when Item1 exists and lists at
                                // least one id; the add step below runs whenever changeData is
                                // non-null.
                                if (changeData.Item1 != null && changeData.Item1.IdList.Any())
                                {
                                    _mappingService.Value.DeleteNodeMappingHistories(changeData.Item1);
                                }
                                List<NodeMappingHistory> addingHistories = _mappingService.Value.BuildNodeMappingHistory(changeData.Item2);
                                _mappingService.Value.SetNodeMappingHistories(addingHistories);
                            }
                        }
                    }
                }
            }

            if (refreshedNodes.Any())
            {
                // WithMasterBranch is requested here, unlike in PutNodeType, so the refresh covers
                // more than the listed ids.
                response.Models = _treeService.Value.GetRefreshedNodes(new GetRefreshedNodesModel
                {
                    NodeIdList = refreshedNodes,
                    PeriodId = currentData.Period.Id,
                    TreeId = model.TreeId,
                    CompanyType = currentData.Company.CompanyType,
                    WithMasterBranch = true
                });

                // The change log is written only for inheritable trees and subsidiary callers, and
                // only when something was actually pasted.
                if (root.IsInheritable && currentData.Company.CompanyType == CompanyType.Subsidiary)
                {
                    TreeChangeLogModel treeResultModel = new TreeChangeLogModel
                    {
                        PeriodId = currentData.Period.Id,
                        UserId = currentData.User.UserId,
                        CompanyId = currentData.Company.Id,
                        TreeId = root.Id
                    };
                    // A copy logs every refreshed id, including new nodes and their copies. A cut
                    // logs just the moved node's id.
                    if (model.IsCopy)
                    {
                        treeResultModel.TreeLogType = TreeLogType.CopyNode;
                        treeResultModel.ChangedObjects.Add(refreshedNodes);
                    }
                    else if (model.IsCut)
                    {
                        treeResultModel.TreeLogType = TreeLogType.CutNode;
                        treeResultModel.ChangedObjects.Add(model.NodeId);
                    }

                    _treeService.Value.SetTreeChangeLog(treeResultModel);
                }
            }

            return Ok(response);
        }

        [HttpPost]
        [CheckPeriod]
        [CheckConsolidationProcess]
        [PermissionRequired]
        [Route("api/tree/putnode")]
        public async Task<IHttpActionResult> Put([FromBody] NodeEditModel model)
        {
            // Token values overwrite the period, reference period, company and user fields before
            // the service fills in the rest of the model.
            MiniTokenData currentData = GetUserData();
            model.PeriodId = currentData.Period.Id;
            model.ReferencePeriod = currentData.Period.ReferencePeriod;
            model.CompanyId = currentData.Company.Id;
            model.CompanyType = currentData.Company.CompanyType;
            model.UserId = currentData.User.UserId;
            // ExtractInfoToUpdate prepares the model, then CompleteNodesToUpdate turns it into
            // per-node update entries with their ModificationTypes.
            _treeService.Value.ExtractInfoToUpdate(model);
            List<NodeUpdateModel> nodes = _treeService.Value.CompleteNodesToUpdate(model);
            // Rights are checked against the user's permissions before validation or any write. A
            // failure returns a response with no refreshed nodes.
            NodeErrorMessage permissionError = CheckUserRightPermissions(nodes, _tokenHandler.Value.GetPermissionsByUser(currentData.User.UserName));
            if (permissionError != null)
            {
                return Ok(_treeService.Value.BuildResponseModel(model, null, nodes, new List<NodeErrorMessage> { permissionError }));
            }

            // The same errors list is passed to every write step and finally to
            // BuildResponseModel, so all steps share one error collection.
            List<NodeErrorMessage> errors = _treeService.Value.ValidateNodesToUpdate(model, nodes);
            // Nodes marked Added are inserted, and all others go through UpdateNodes. Value and
            // formula updates then run over the full node list.
            List<int> refreshedNodes = _treeService.Value.InsertNodes(nodes.Where(a => a.ModificationTypes.Contains(ModificationType.Added)).ToList(), model.PeriodId, model.TreeId, errors);
            refreshedNodes.AddRange(_treeService.Value.UpdateNodes(nodes.Where(a => !a.ModificationTypes.Contains(ModificationType.Added)).ToList(), model, errors));
            refreshedNodes.AddRange(_treeService.Value.UpdateNodeValues(nodes, model, errors));
            refreshedNodes.AddRange(_treeService.Value.UpdateNodeFormula(nodes, model, errors));
            // The cache is refreshed once, after all four write steps.
            await _nodeService.Value.AddOrUpdateCachedNodesAsync(model.PeriodId, model.TreeId);

            return Ok(_treeService.Value.BuildResponseModel(model, refreshedNodes, nodes, errors));
        }

        [HttpGet]
        [PermissionRequired(PermissionType.ChangeStructure)]
        [Route("api/nodevaluepart/filterby")]
        public IHttpActionResult GetValueParts([FromUri] NodeValueFilterModel model)
        {
            MiniTokenData currentData = GetUserData();
            // Subsidiary callers get an empty OK with no value parts.
            if (currentData.Company.CompanyType == CompanyType.Subsidiary)
            {
                return Ok();
            }

            // A missing period or a NodeId of zero is rejected as insufficient information before
            // any lookup runs.
            if (currentData.Period == null || model.NodeId == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            model.GroupPeriodId = currentData.Period.Id;
            model.ReferencePeriod = currentData.Period.ReferencePeriod;
            NodeViewModel node = _treeService.Value.GetNode(model.NodeId, model.GroupPeriodId);
            model.Node = node;
            // Descendant ids are gathered only for group nodes. For accounts NodeDescendents is
            // not set here, and null is passed to the mapping lookup.
            if (node.NodeType == NodeType.Group)
            {
                model.NodeDescendents = _treeService.Value.GetNodeDescendentIdList(model.NodeId, model.GroupPeriodId, true);
            }

            // The mapped leaves under this node are collected for each consolidated period of the
            // current period.
            List<ConsolidatedPeriod> consolidatedPeriods = _periodService.Value.GetConsolidatedPeriods(currentData.Period.Id);
            foreach (ConsolidatedPeriod consolidatedPeriod in consolidatedPeriods)
            {
                List<int> leavesUnderNode = _mappingService.Value.GetMappedNodesUnderDestinationNode(consolidatedPeriod.CompanyPeriodId, node.RootId.Value, consolidatedPeriod.CompanyId, model.NodeId,
                    node.NodeType == NodeType.Account ? null : model.NodeDescendents);
                // Only the first list per CompanyPeriodId is kept. If two consolidated periods
                // share CompanyPeriodId 12, the second one's list is dropped.
                if (!model.LeavesUnderNode.ContainsKey(consolidatedPeriod.CompanyPeriodId))
                {
                    model.LeavesUnderNode.Add(consolidatedPeriod.CompanyPeriodId, leavesUnderNode);
                }
            }

            // The value parts are computed from the filled model and the same consolidated
            // periods.
            NodeValuePageModel result = _treeService.Value.GetNodeValueParts(model, consolidatedPeriods);
            return Ok(result);
        }

        [HttpPost]
        [PermissionRequired(PermissionType.ChangeStructure)]
        [Route("api/tree/postnodereport")]
        public IHttpActionResult NodeReport(NodeDeleteModel model)
        {
            MiniTokenData currentData = GetUserData();
            model.PeriodId = currentData.Period.Id;
            model.CompanyType = currentData.Company.CompanyType;
            // Earlier node report processes for this company and user are cleared before a new one
            // is registered.
            _processService.Value.DeletePreviousNodeReportProcesses(currentData.Company.Id, currentData.User.UserId);
            ProcessStartResponse response = new ProcessStartResponse();
            // The report is registered as a NodeReport process with the model as its input, and
            // only its id is returned to the caller.
            string processId = _processService.Value.RegisterProcess(ProcessType.NodeReport, model, currentData.User.UserId, currentData.Company.Id, currentData.Period.Id);
            response.ProcessId = processId;
            return Ok(response);
        }

            [HttpGet]
        [Route("api/node/getnodeautocomplete")]
        public IHttpActionResult NodeAutoComplete([FromUri] NodeAutoCompleteModel model)
        {
            MiniTokenData minimalTokenData = GetUserData();
            // Autocomplete searches within the token's period, which replaces any period the
            // client sent.
            model.PeriodId = minimalTokenData.Period.Id;
            var result = _treeService.Value.GetNodesWithSimilarName(model);

            return Ok(result);
        }
        /// <summary>
        /// Returns null when every requested change is allowed, and otherwise the error for the
        /// first failing category. Add is checked before edit, and edit before set value, so only
        /// one error is ever reported.
        /// </summary>
        private NodeErrorMessage CheckUserRightPermissions(List<NodeUpdateModel> nodes, List<PermissionType> permissions)
        {
            // Three flags are computed over all nodes. An empty list leaves all three false, so
            // the method returns null.
            bool hasAddNode = nodes.Any(a => a.ModificationTypes.Contains(ModificationType.CreateNode));
            // UpdateForIfrsTagging appears in both this group and the set-value group, so such a
            // change needs both EditNode and SetValue.
            bool hasEditNode = nodes.Any(a => a.ModificationTypes.Contains(ModificationType.Delete)
                                              || a.ModificationTypes.Contains(ModificationType.UpdateName)
                                              || a.ModificationTypes.Contains(ModificationType.InsertWithChildren)
                                              || a.ModificationTypes.Contains(ModificationType.UpdateType)
                                              || a.ModificationTypes.Contains(ModificationType.UpdateCode)
                                              || a.ModificationTypes.Contains(ModificationType.UpdateForIfrsTagging));
            bool hasNodeSet = nodes.Any(a => a.ModificationTypes.Contains(ModificationType.UpdateValues)
                                             || a.ModificationTypes.Contains(ModificationType.UpdateBaseCurrency)
                                             || a.ModificationTypes.Contains(ModificationType.UpdateForIfrsTagging));
            if (hasAddNode && !permissions.Contains(PermissionType.AddNode))
            {
                // The error names the first node asking for CreateNode, by its ClientId.
                NodeUpdateModel node = nodes.FirstOrDefault(a => a.ModificationTypes.Contains(ModificationType.CreateNode));
                return new NodeErrorMessage
                {
                    NodeId = node.ClientId,
                    Errors = new List<ErrorMessage>
                    {
                        new ErrorMessage
                        {
                            Code = ErrorCodes.UserDoesNotHavePermissionToAddNode,
                        }
                    }
                };
            }

            if (hasEditNode && !permissions.Contains(PermissionType.EditNode))
            {
                // For edit failures the node is identified by its numeric Id converted to text.
                NodeUpdateModel node = nodes.FirstOrDefault(a => a.ModificationTypes.Contains(ModificationType.Delete)
                                                                 || a.ModificationTypes.Contains(ModificationType.UpdateName)
                                                                 || a.ModificationTypes.Contains(ModificationType.InsertWithChildren)
                                                                 || a.ModificationTypes.Contains(ModificationType.UpdateType)
                                                                 || a.ModificationTypes.Contains(ModificationType.UpdateCode)
                                                                 || a.ModificationTypes.Contains(ModificationType.UpdateForIfrsTagging));
                return new NodeErrorMessage
                {
                    NodeId = node.Id.ToString(),
                    Errors = new List<ErrorMessage>
                    {
                        new ErrorMessage
                        {
                            Code = ErrorCodes.UserDoesNotHavePermissionToEditNode,
                        }
                    }
                };
            }

            if (hasNodeSet && !permissions.Contains(PermissionType.SetValue))
            {
                NodeUpdateModel node = nodes.FirstOrDefault(a => a.ModificationTypes.Contains(ModificationType.UpdateValues)
                                                                 || a.ModificationTypes.Contains(ModificationType.UpdateBaseCurrency)
                                                                 || a.ModificationTypes.Contains(ModificationType.UpdateForIfrsTagging));
                return new NodeErrorMessage
                {
                    NodeId = string.IsNullOrWhiteSpace(node.ClientId) ? node.Id.ToString() : node.ClientId,
                    Errors = new List<ErrorMessage>
                    {
                        new ErrorMessage
                        {
                            Code = ErrorCodes.UserDoesNotHavePermissionToSetNodeValue
                        }
                    }
                };
            }
            return null;
        }
    }
}
