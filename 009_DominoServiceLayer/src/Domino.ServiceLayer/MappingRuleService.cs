/*
 * Manages mapping rules, each scoped to one tree and one period: filtered and paged listing,
 * validation before create, update and delete, creation with sequential codes, update, bulk
 * delete, priority rearrangement, and filling view models with node names, aggregation phrases and
 * apply state. Create, Update and Delete do no checks themselves; the record-exists, expression
 * and already-applied checks live in the ValidateBefore methods, which return error lists instead
 * of throwing. Priority reordering over the scoped query is handed to generic helpers inherited
 * from the base class, which also supplies _uow, _mapper and the GetLastPriority overload taking a
 * query.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Domino.Utility.Extensions;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Domino.ServiceLayer
{
    public class MappingRuleService : BaseSqlStoredService, IMappingRuleService
    {
        /// <summary>
        /// All three sets come from the same unit of work, whose Commit and MarkAsChanged calls
        /// below persist changes made through them.
        /// </summary>
        private readonly IDbSet<MappingRule> _mappingRuleRepository;
        private readonly IDbSet<BalanceSheet> _balanceSheetRepository;
        private readonly IDbSet<MappingHistory> _mappingHistoryRepository;
        private readonly ITreeService _treeService;
        private readonly IRuleTranslator _ruleTranslator;
        private readonly IFluentValidationService _fluentValidationService;

        public MappingRuleService(IUnitOfWork uow, IMapper mapper, ITreeService treeService, IRuleTranslator ruleTranslator, IFluentValidationService validationService) : base(uow, mapper)
        {
            _treeService = treeService;
            _ruleTranslator = ruleTranslator;
            _fluentValidationService = validationService;
            _mappingRuleRepository = _uow.Set<MappingRule>();
            _balanceSheetRepository = _uow.Set<BalanceSheet>();
            _mappingHistoryRepository = _uow.Set<MappingHistory>();
        }

        #region Create

        /// <summary>
        /// Parameter order is periodId then treeId, while GetMaxRuleCode and GetLastPriority take
        /// treeId first; both are int, so swapped arguments still compile.
        /// </summary>
        private IQueryable<MappingRule> GetMappingRuleIQueryable(int periodId, int treeId)
        {
            return _mappingRuleRepository.Where(m => m.TreeId == treeId && m.PeriodId == periodId);
        }

        public MappingRule GetMappingRule(int id)
        {
            return _mappingRuleRepository.Find(id);
        }

        /// <summary>
        /// The search filter runs in the database, but sorting and paging run in memory after every
        /// match is mapped, so Total counts all matches, not just the page. LastPriority is taken
        /// over the whole tree and period, ignoring the search key.
        /// </summary>
        public PageWithPriorityModel<RuleViewModel> FilterBy(RuleFilterModel model)
        {
            var query = GetMappingRuleIQueryable(model.PeriodId, model.TreeId);
            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
            {
                // Substring match on the rule text; an empty or null key skips filtering entirely.
                query = query.Where(m => m.Rule.Contains(model.SimpleSearchKey));
            }

            var list = _mapper.Map<List<RuleViewModel>>(query.ToList());
            return new PageWithPriorityModel<RuleViewModel>
            {
                Total = list.Count,
                List = list.OrderBy(model.SortProperty, (int)model.SortDirection).Paging(model.PageNumber, model.PageSize).ToList(),
                LastPriority = GetLastPriority(GetMappingRuleIQueryable(model.PeriodId, model.TreeId))
            };
        }

        /// <summary>
        /// Field validation comes first; if it reports anything, the method returns at once and the
        /// rule translator never parses a model that failed basic checks.
        /// </summary>
        public List<ErrorMessage> ValidateBeforeCreate(RuleAddModel model)
        {
            var errorMessages = _fluentValidationService.Validate(model);
            if (errorMessages.Any())
            {
                return errorMessages;
            }

            if (!_ruleTranslator.IsValidExpression(model.Rule))
            {
                errorMessages.Add(new ErrorMessage
                {
                    Code = ErrorCodes.RuleIsNotAcceptable
                });
            }
            return errorMessages;
        }

        public RuleViewModel Create(RuleAddModel model)
        {
            var mappingRule = _mapper.Map<MappingRule>(model);
            // Codes rise by one per tree and period: with no rules yet GetMaxRuleCode yields 1000,
            // so the first rule gets 1001; with an existing maximum of 1007 the new rule gets
            // 1008.
            mappingRule.Code = GetMaxRuleCode(model.TreeId, model.PeriodId) + 1;
            _mappingRuleRepository.Add(mappingRule);
            _uow.Commit();
            var result = _mapper.Map<RuleViewModel>(mappingRule);
            result.Added = true;
            return result;
        }

        private int GetMaxRuleCode(int treeId, int periodId)
        {
            var ruleIQueryable = GetMappingRuleIQueryable(periodId, treeId);
            // FirstOrDefault returns null on an empty set, and the null-conditional plus ?? turns
            // that into the base code 1000.
            var maxRule = ruleIQueryable.OrderByDescending(q => q.Code).FirstOrDefault()?.Code ?? 1000;
            return maxRule;
        }
        #endregion

        #region Update
        /// <summary>
        /// Field errors and a missing record both return early, so later checks never run against a
        /// nonexistent id. An invalid expression does not return early, so an already-applied error
        /// can be reported alongside it.
        /// </summary>
        public List<ErrorMessage> ValidateBeforeUpdate(RuleViewModel model, int periodId)
        {
            var errorMessages = _fluentValidationService.Validate(model);
            if (errorMessages.Any())
            {
                return errorMessages;
            }

            if (GetMappingRule(model.Id) == null)
            {
                errorMessages.Add(new ErrorMessage
                {
                    Code = ErrorCodes.RecordNotFound
                });
                return errorMessages;
            }

            if (!_ruleTranslator.IsValidExpression(model.Rule))
            {
                errorMessages.Add(new ErrorMessage
                {
                    Code = ErrorCodes.RuleIsNotAcceptable
                });
            }

            // A history row with NoError for this rule, tree and period means the rule was applied
            // to a balance sheet; the sheet name goes into key "0" of the error, and is null if
            // that sheet row is not found.
            var mappingHistory = GetMappingHistory(periodId, model.TreeId, model.Id);
            if (mappingHistory != null)
            {
                var balanceSheetName = _balanceSheetRepository.FirstOrDefault(x => x.Id == mappingHistory.BalanceSheetId)?.Name;
                var errorObject = new ErrorMessage
                {
                    Code = ErrorCodes.RuleHasBeenAppliedOnSheet,
                };
                errorObject.KeyValues.Add(new KeyValuePair { Key = "0", Value = balanceSheetName });
                errorMessages.Add(errorObject);
            }

            return errorMessages;
        }

        private MappingHistory GetMappingHistory(int periodId, int treeId, int mappingRuleId)
        {
            return _mappingHistoryRepository.FirstOrDefault(m => m.PeriodId == periodId && m.TreeId == treeId && m.ErrorType == RuleErrorType.NoError && m.MappingRuleId == mappingRuleId);
        }

        public RuleViewModel Update(RuleViewModel model)
        {
            var mappingRule = GetMappingRule(model.Id);
            // AutoPlacement stores NodeId 0, which FillNodesTypedOnDemand later displays as
            // automatic allocation.
            mappingRule.NodeId = model.AutoPlacement ? 0 : model.NodeId;
            mappingRule.Rule = model.Rule;
            mappingRule.SubStart = model.SubStart;
            // A null SubLength is stored as 0.
            mappingRule.SubLength = model.SubLength.GetValueOrDefault();
            mappingRule.Priority = model.Priority;
            // The entity is marked modified before Commit so its new values are written.
            _uow.MarkAsChanged(mappingRule);
            _uow.Commit();
            return _mapper.Map<RuleViewModel>(mappingRule);
        }


        #endregion

        # region Delete
        /// <summary>
        /// Returns null when no rule in IdList has a successful application; otherwise only the
        /// first history row found is reported, with the sheet name as key "0" and the rule code as
        /// key "1" (0 if the rule row is missing).
        /// </summary>
        public ErrorMessage ValidateBeforeDelete(RuleDeleteModel model)
        {
            var mappingHistory = GetMappingHistory(model.PeriodId, model.TreeId, model.IdList);
            if (mappingHistory == null)
            {
                return null;
            }

            var code = _mappingRuleRepository.FirstOrDefault(m => m.Id == mappingHistory.MappingRuleId)?.Code ?? 0;

            var balanceSheetName = _balanceSheetRepository.FirstOrDefault(x => x.Id == mappingHistory.BalanceSheetId)?.Name;


            return new ErrorMessage
            {
                Code = ErrorCodes.OneRuleHasBeenApplied,
                KeyValues = { new KeyValuePair { Key = "0", Value = balanceSheetName }, new KeyValuePair { Key = "1", Value = $"{code}" } }
            };
        }

        private MappingHistory GetMappingHistory(int periodId, int treeId, List<int> mappingRuleIdList)
        {
            return _mappingHistoryRepository.FirstOrDefault(m => m.PeriodId == periodId && m.TreeId == treeId && m.ErrorType == RuleErrorType.NoError && mappingRuleIdList.Contains(m.MappingRuleId));
        }

        /// <summary>
        /// Ids that are not found or belong to another tree or period are dropped. Example: ids 5
        /// and 9 with priorities 4 and 2 give 2. If none match, Min over an empty int sequence
        /// throws InvalidOperationException.
        /// </summary>
        public int GetMinPriority(int periodId, int treeId, List<int> mappingRuleIdList)
        {
            return mappingRuleIdList.Join(_mappingRuleRepository, r => r, m => m.Id, (r, m) => new { RuleId = r, MappingRule = m })
                .Where(m => (m.MappingRule.TreeId == treeId && m.MappingRule.PeriodId == periodId)).Min(m => m.MappingRule.Priority);
        }

        /// <summary>
        /// Removal is also limited by period and tree, so ids in IdList from another tree or period
        /// are left untouched.
        /// </summary>
        public void Delete(RuleDeleteModel model)
        {
            _uow.DeleteFromQuery<MappingRule>(m => m.PeriodId == model.PeriodId && m.TreeId == model.TreeId && model.IdList.Contains(m.Id));
        }

        #endregion

        #region Priority

        public int GetLastPriority(int treeId, int periodId)
        {
            var balanceSheetIQueryable = GetMappingRuleIQueryable(periodId, treeId);
            return GetLastPriority(balanceSheetIQueryable);
        }


        /// <summary>
        /// The rearrangement is done by an inherited helper over this tree's and period's rules;
        /// ToList materialises the returned view models.
        /// </summary>
        public List<RuleViewModel> RearrangePrioritiesBeforeCreate(int periodId, int treeId, int priority)
        {
            var mappingRuleIQueryable = GetMappingRuleIQueryable(periodId, treeId);
            return DecreasePriorityIfFoundRepetitivePriority<MappingRule, RuleViewModel>(mappingRuleIQueryable, priority, 23).ToList();
        }

        public List<RuleViewModel> RearrangePrioritiesBeforeUpdate(int periodId, int treeId, int oldPriority, int newPriority)
        {
            var mappingRuleIQueryable = GetMappingRuleIQueryable(periodId, treeId);
            return ChangePriority<MappingRule, RuleViewModel>(mappingRuleIQueryable, oldPriority, newPriority, 23).ToList();
        }

        public bool IsLowerPriorityExist(int periodId, int treeId, int targetPriority)
        {
            var mappingRuleIQueryable = GetMappingRuleIQueryable(periodId, treeId);
            return mappingRuleIQueryable.IsLowerPriorityExist(targetPriority);
        }

        public List<RuleViewModel> RearrangePrioritiesAfterDelete(int periodId, int treeId, int targetPriority)
        {
            var mappingRuleIQueryable = GetMappingRuleIQueryable(periodId, treeId);
            return IncreasePriorityAfterDelete<MappingRule, RuleViewModel>(mappingRuleIQueryable, targetPriority, 24).ToList();
        }

        /// <summary>
        /// Picks the rules lying between the old and new priority and renumbers them consecutively.
        /// Moving up, old 5 to new 2: rules at 2, 3, 4 become 3, 4, 5. Moving down, old 2 to new 5:
        /// rules at 3, 4, 5 become 2, 3, 4. When both are equal, the else query is empty and
        /// nothing changes.
        /// </summary>
        private List<MappingRule> GetItemsMarkedLossOfPriority(int treeId, int periodId, int oldValue, int newValue)
        {
            List<MappingRule> temporaryList;
            if(newValue < oldValue)
            {
                temporaryList = _mappingRuleRepository.Where(m => m.TreeId == treeId && m.PeriodId == periodId && m.Priority >= newValue && m.Priority < oldValue).ToList();
            }
            else
            {
                temporaryList = _mappingRuleRepository.Where(m => m.TreeId == treeId && m.PeriodId == periodId && m.Priority > oldValue && m.Priority <= newValue).ToList();
            }
            if(newValue > oldValue)
            {
                LossPriorities(temporaryList, oldValue);
            }
            else if(newValue < oldValue)
            {
                LossPriorities(temporaryList, newValue + 1);
            }
            return temporaryList;
        }

        /// <summary>
        /// Sorts by current priority and assigns consecutive values from the given start, so any
        /// gaps in the range are closed rather than shifted; each rule is marked changed, but
        /// nothing is committed here.
        /// </summary>
        private void LossPriorities(List<MappingRule> mappingRules, int mappingRulePriority)
        {
            var list = mappingRules.OrderBy(x => x.Priority).ToList();
            foreach (var mappingRule in list)
            {
                mappingRule.Priority = mappingRulePriority;
                _uow.MarkAsChanged(mappingRule);
                mappingRulePriority++;
            }
        }


        # endregion

        #region common

        /// <summary>
        /// Apply state is filled only for a non-null, non-zero sheet id; LastPriority is reread
        /// from the database rather than taken from the models.
        /// </summary>
        public void FillResponseModel(ResponseWithPriorityModel<RuleViewModel> response, int periodId, int treeId, int? balanceSheetId = null)
        {
            FillNodesTypedOnDemand(response.Models, periodId);
            FillAggregationPhrases(response.Models);
            if (balanceSheetId != null && balanceSheetId != 0)
            {
                FillApplyStated(response.Models, balanceSheetId.Value);
            }
            response.LastPriority = GetLastPriority(treeId, periodId);
        }

        private void FillNodesTypedOnDemand(List<RuleViewModel> rules, int periodId)
        {
            // Only non-zero node ids are collected, deduplicated, and fetched in one call; 0 means
            // automatic allocation.
            var idList = rules.Where((m) => m.NodeId != 0).Select(m => m.NodeId).Distinct().ToList();
            var nodes = _treeService.GetNodesByIdList(idList, periodId, false, false);

            foreach (var rule in rules)
            {
                if (rule.NodeId == 0)
                {
                    rule.NodeName = Messages.AutoAllocation;
                    rule.NodeCode = string.Empty;
                }
                else
                {
                    // A node id the tree service did not return yields an empty name and code
                    // instead of an error.
                    var node = nodes.FirstOrDefault(x => x.Id == rule.NodeId);
                    rule.NodeName = node?.DisplayName ?? string.Empty;
                    rule.NodeCode = node?.DisplayCode ?? string.Empty;
                }
            }
        }

        private void FillAggregationPhrases(List<RuleViewModel> viewModels)
        {
            viewModels.ForEach(FillAggregationPhrase);
        }

        private void FillApplyStated(List<RuleViewModel> viewModels, int balanceSheetId)
        {
            // Each model's apply state comes from its own GetLastApplyState for the given sheet.
            viewModels.ForEach(m => m.ApplyState = m.GetLastApplyState(balanceSheetId));
        }

        private void FillAggregationPhrase(RuleViewModel rule)
        {
            // The aggregation phrase is derived from the rule text by the translator, per model.
            rule.RuleAggregation = _ruleTranslator.GetAggregationPhrase(rule.Rule);
        }
        #endregion
    }
}
