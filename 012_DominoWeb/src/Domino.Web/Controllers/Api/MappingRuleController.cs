/*
 * Serves HTTP endpoints for mapping rules, scoped to a tree, a balance sheet and the caller's
 * current period. The endpoints filter and preview rules, create, update and delete them, and
 * apply or roll back a chosen set of rules. Each action takes the period (and for apply and
 * rollback the company) from the session token data, overwriting what the client sent, and then
 * hands validation and persistence to the lazily resolved services. Create, update and delete ask
 * the rule service to rearrange the priorities of sibling rules in the same tree. Apply and
 * rollback write or remove apply history, reset each rule's last apply state and return refreshed
 * mapping nodes. Validation errors and warnings are returned inside an OK response body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// These class-level filters run on every action below, together with each action's own
    /// attributes.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class MappingRuleController : ApiControllerBase
    {
        /// <summary>
        /// Each service is created only on its first Value access, so an action builds only the
        /// services it actually touches; _commonService comes from the base class.
        /// </summary>
        private readonly Lazy<IMappingService> _mappingService;
        private readonly Lazy<IMappingRuleService> _mappingRuleService;
        private readonly Lazy<ITreeService> _treeService;

        /// <summary>
        /// The common service, token handler and mapper go to the base class, which exposes
        /// GetUserData and _commonService.
        /// </summary>
        public MappingRuleController(
            Lazy<IMappingService> mappingService,
            Lazy<ITreeService> treeService,
            Lazy<ICommonService> commonService,
            Lazy<ITokenService> tokenHandler,
            Lazy<IMappingRuleService> mappingRuleService,
            IMapper mapper
        ) : base(commonService, tokenHandler, mapper)
        {
            _mappingService = mappingService;
            _treeService = treeService;
            _mappingRuleService = mappingRuleService;
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/mappingrule/filterby")]
        public IHttpActionResult FilterBy([FromUri] RuleFilterModel model)
        {
            var tokenData = GetUserData();
            // The period always comes from the token, never from the query string.
            model.PeriodId = tokenData.Period.Id;

            // The balance sheet name is added first and the tree name second; the names are
            // collected for the service to use.
            model.NameList.Add(_commonService.Value.GetEntityName(model.BalanceSheetId, ControllerName.BalanceSheet));
            model.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name);
            var modelVm = _mappingRuleService.Value.FilterBy(model);

            return Ok(modelVm);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/mappingrule/post")]
        public IHttpActionResult Post([FromBody] RuleAddModel model)
        {
            var response = new ResponseWithPriorityModel<RuleViewModel>();
            var tokenData = GetUserData();
            model.PeriodId = tokenData.Period.Id;
            // Name holds the tree's name, not a name for the rule itself.
            model.Name = _treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name;

            // The condition text is normalized before validation, so the validated form and the
            // stored form are the same.
            model.Rule = model.Rule.NormalizeConditionPhrases();
            var errors = _mappingRuleService.Value.ValidateBeforeCreate(model);
            if (errors.Any())
            {
                response.Errors.AddRange(errors);
                // On failure the tree's last priority is returned as well, so the client can offer
                // a valid priority.
                response.LastPriority = _mappingRuleService.Value.GetLastPriority(model.TreeId, model.PeriodId);
                return Ok(response);
            }

            // Other rules are rearranged before the insert so the requested priority slot is
            // ready; the shifted rules are returned after the new rule.
            var rules = _mappingRuleService.Value.RearrangePrioritiesBeforeCreate(model.PeriodId, model.TreeId, model.Priority);
            response.Models.Add(_mappingRuleService.Value.Create(model));
            response.Models.AddRange(rules);
            // Unlike Put and Delete, this call passes no balance sheet id.
            _mappingRuleService.Value.FillResponseModel(response, model.PeriodId, model.TreeId);
            
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/mappingrule/put")]
        public IHttpActionResult Put([FromBody] RuleViewModel model)
        {
            var response = new ResponseWithPriorityModel<RuleViewModel>();
            var tokenData = GetUserData();
            model.Name = _treeService.Value.GetTree<TreeViewModel>(model.TreeId, tokenData.Period.Id).Name;

            model.Rule = model.Rule.NormalizeConditionPhrases();
            var errors = _mappingRuleService.Value.ValidateBeforeUpdate(model, tokenData.Period.Id);
            if (errors.Any())
            {
                response.Errors.AddRange(errors);
                return Ok(response);
            }

            // The stored rule is read before Update because its old priority is needed; after the
            // update that value would already be overwritten.
            var mappingRule = _mappingRuleService.Value.GetMappingRule(model.Id);
            // The service receives both the old and the new priority of the edited rule.
            response.Models.AddRange(_mappingRuleService.Value.RearrangePrioritiesBeforeUpdate(tokenData.Period.Id, model.TreeId, mappingRule.Priority, model.Priority));
            response.Models.Add(_mappingRuleService.Value.Update(model));
            _mappingRuleService.Value.FillResponseModel(response, tokenData.Period.Id, model.TreeId, model.BalanceSheetId);
            
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/mappingrule/delete")]
        public IHttpActionResult Delete([FromBody] RuleDeleteModel model)
        {
            var response = new ResponseWithPriorityModel<RuleViewModel>();
            var tokenData = GetUserData();
            model.PeriodId = tokenData.Period.Id;
            model.Name = _treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name;

            // Delete validation returns a single error, or null when the delete can proceed.
            var error = _mappingRuleService.Value.ValidateBeforeDelete(model);
            if (error != null)
            {
                response.Errors.Add(error);
                return Ok(response);
            }

            // Both priority facts are read before Delete, while the rules being deleted still
            // exist. For example, deleting rules with priorities 3 and 5 gives a minPriority of 3.
            var minPriority = _mappingRuleService.Value.GetMinPriority(model.PeriodId, model.TreeId, model.IdList);
            var isLowerPriorityExist = _mappingRuleService.Value.IsLowerPriorityExist(model.PeriodId, model.TreeId, minPriority);

            _mappingRuleService.Value.Delete(model);

            // Other rules are renumbered only when the pre-delete check found rules beyond
            // minPriority.
            if (isLowerPriorityExist)
            {
                response.Models.AddRange(_mappingRuleService.Value.RearrangePrioritiesAfterDelete(model.PeriodId, model.TreeId, minPriority));
            }

            _mappingRuleService.Value.FillResponseModel(response, model.PeriodId, model.TreeId, model.BalanceSheetId);
            
            return Ok(response);
        }

        [HttpGet]
        [PermissionRequired(PermissionType.MappingRuleFilterBy, PermissionType.MappingRulePost, PermissionType.MappingRulePut)]
        [Route("api/mappingruledata/filterby")]
        public IHttpActionResult Preview([FromUri] RulePreviewModel model)
        {
            var tokenData = GetUserData();
            model.PeriodId = tokenData.Period.Id;

            // The text is normalized the same way as in Post and Put, so the preview matches what
            // would be stored.
            model.Rule = model.Rule.NormalizeConditionPhrases();
            var result = _mappingService.Value.GetMappingRulePreview(model);
            return Ok(result);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/mappingrule/postapplyrules")]
        public IHttpActionResult Apply([FromBody] RuleApplyModel model)
        {
            var tokenData = GetUserData();
            model.PeriodId = tokenData.Period.Id;
            model.CompanyId = tokenData.Company.Id;
            // Only Apply copies the company type from the token.
            model.CompanyType = tokenData.Company.CompanyType;
            model.NameList.Add(_commonService.Value.GetEntityName(model.BalanceSheetId, ControllerName.BalanceSheet));
            model.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name);
            var responseModel = new ResponseModel<MappingTreeViewModel>();
            
            // A failed pre-check returns before any rule is applied or any history is written.
            var error = _mappingService.Value.CheckBeforeApplyMappingRule(model);
            if(error != null)
            {
                responseModel.Errors.Add(error);
                return Ok(responseModel);
            }

            // The result carries the applied rule models, errors and warnings; any error aborts
            // the request before history is recorded.
            var mappingRuleResponse = _mappingService.Value.ApplyMappingRules(model);
            if (mappingRuleResponse.Errors.Any())
            {
                responseModel.Errors = mappingRuleResponse.Errors;
                return Ok(responseModel);
            }
            responseModel.Warnings.AddRange(mappingRuleResponse.Warnings);
            if (mappingRuleResponse.Models.Any())
            {
                // History is written for the applied models, and their latest apply states are
                // grouped by ApplyState into lists of rule ids.
                var mappingHistoryList = _mappingService.Value.SetApplyMappingRulesHistory(mappingRuleResponse.Models, model);
                var applyStateBundle = _mappingService.Value.GetLastApplyStateOfMappingRules(mappingHistoryList);

                // A requested rule that produced no model counts as failed. For example, with
                // IdList {1,2,3} and applied ids {1,3}, rule 2 is added under HasError.
                var notAppliedRuleIdList = model.IdList.Except(mappingRuleResponse.Models.Select(a => a.Id)).ToList();
                if (notAppliedRuleIdList.Any())
                {
                    // The failed ids are merged into an existing HasError list, or a new entry is
                    // created if none exists.
                    if (applyStateBundle.ContainsKey(ApplyState.HasError))
                    {
                        applyStateBundle[ApplyState.HasError].AddRange(notAppliedRuleIdList);
                    }
                    else
                    {
                        applyStateBundle.Add(ApplyState.HasError, notAppliedRuleIdList);
                    }
                }

                _mappingService.Value.ResetMappingRulesLastApplyState(model.PeriodId, model.TreeId, model.BalanceSheetId, applyStateBundle);

                // Only nodes that appear in the new history are refreshed, each node once.
                var nodeIdList = mappingHistoryList.Select(a => a.NodeId).Distinct().ToList();
                responseModel.Models = _mappingService.Value.GetRefreshedMappingNodes(nodeIdList, model.PeriodId,
                    model.TreeId, model.BalanceSheetId);
            }
            else
            {
                // When nothing was applied, every requested rule is marked HasError.
                _mappingService.Value.ResetMappingRulesLastApplyState(model.PeriodId, model.TreeId, model.BalanceSheetId, model.IdList, ApplyState.HasError);
            }

            return Ok(responseModel);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/mappingrule/postrollbackrules")]
        public IHttpActionResult Rollback([FromBody] RuleApplyModel model)
        {
            var tokenData = GetUserData();
            model.PeriodId = tokenData.Period.Id;
            model.CompanyId = tokenData.Company.Id;
            model.NameList.Add(_commonService.Value.GetEntityName(model.BalanceSheetId, ControllerName.BalanceSheet));
            model.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(model.TreeId, model.PeriodId).Name);
            var responseModel = new ResponseModel<MappingTreeViewModel>();
            
            // Item1 is a message or null; Item2 says whether that message is a warning that needs
            // confirmation or a blocking error.
            var conflictions = _mappingService.Value.CheckBeforeRollbackMappingRule(model);
            var showConfirmation = conflictions.Item2;
            if (conflictions.Item1 != null)
            {
                if (showConfirmation)
                {
                    // In the confirmation case the rules are only marked NotApplied and no
                    // rollback runs.
                    responseModel.Warnings.Add(conflictions.Item1);
                    _mappingService.Value.ResetMappingRulesLastApplyState(model.PeriodId, model.TreeId, model.BalanceSheetId, model.IdList, ApplyState.NotApplied);
                }
                else
                {
                    responseModel.Errors.Add(conflictions.Item1);
                }

                return Ok(responseModel);
            }

            // Rollback runs first, then node generation, whose return value is not used, and then
            // the history is deleted.
            _mappingService.Value.RollbackMappingRules(model);
            _mappingService.Value.GetGeneratedNodesForMapping(model);

            // The deleted history records supply the affected node ids, which are taken before the
            // apply states are reset and the nodes refreshed.
            var affectedNodeIdList = _mappingService.Value.DeleteApplyMappingRulesHistory(model).Select(a => a.NodeId).Distinct().ToList();
            _mappingService.Value.ResetMappingRulesLastApplyState(model.PeriodId, model.TreeId, model.BalanceSheetId, model.IdList, ApplyState.NotApplied);
            responseModel.Models = _mappingService.Value.GetRefreshedMappingNodes(affectedNodeIdList, model.PeriodId, model.TreeId, model.BalanceSheetId);

            return Ok(responseModel);
        }
    }
}
