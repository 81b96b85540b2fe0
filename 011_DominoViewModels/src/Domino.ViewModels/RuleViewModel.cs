/*
 * Mapping rule as edited and listed, validated by MappingRuleViewModelValidator through
 * FluentValidation's Validator attribute, holding its target node, rule text, substring settings,
 * current apply state and a per-balance-sheet history in LastApplyStates.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels {
    [Validator (typeof(MappingRuleViewModelValidator))]
    public class RuleViewModel: Contracts.IAddedEntityModel, INameHolder {

        public int Id { get; set; }

        public int Priority { get; set; }

        public int Code { get; set; }

        public int TreeId { get; set; }

        public int NodeId { get; set; }

        public string Rule { get; set; }

        public int SubStart { get; set; }

        public int? SubLength { get; set; }

        public bool AutoPlacement { get; set; }

        public ApplyState ApplyState { get; set; }

        public List<MappingRuleLastApplyState> LastApplyStates { get; set; }

        public string RuleAggregation { get; set; }

        public string NodeCode { get; set; }

        public string NodeName { get; set; }

        public bool Added { get; set; }

        public int BalanceSheetId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// A null or empty LastApplyStates, or no entry for balanceSheetId, gives None; when
        /// several entries share the same sheet the first one wins. The rule's own ApplyState
        /// property is not consulted here.
        /// </summary>
        public ApplyState GetLastApplyState (int balanceSheetId) {
            if ((LastApplyStates != null && LastApplyStates.Any ())) {
                return LastApplyStates.FirstOrDefault (a => a.BalanceSheetId == balanceSheetId)?.ApplyState
                ?? ApplyState.None;
            } else {
                return ApplyState.None;
            }
        }
    }
}
