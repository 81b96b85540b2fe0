/*
 * Stores a mapping rule as a database entity. Its apply history is kept as a JSON string in
 * ApplyState, which LastApplyStates parses on each read and UpdateLastApplyState rewrites, so that
 * each BalanceSheetId keeps only its newest entry.
 */
using Domino.CommonResource.Contracts;
using Domino.DomainClasses.BaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class MappingRule : CreateInfoBase, IIntegralIdHolder, IPriorityHolder, ISqlEntity
    {
        #region public Props

        public int Id { get; set; }
        public int Priority { get; set; }

        public int Code { get; set; }
        public int PeriodId { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public string Rule { get; set; }
        public int SubStart { get; set; }
        public int SubLength { get; set; }
        public string ApplyState { get; set; }

        [NotMapped]
        public bool AutoPlacement
        {
            get
            {
                // A NodeId of 0 marks a rule with no fixed target node, so AutoPlacement is true.
                return NodeId == 0;
            }
        }

        [NotMapped]
        public List<MappingRuleLastApplyState> LastApplyStates
        {
            get
            {
                return ApplyState.ListFromJson<MappingRuleLastApplyState>();
            }
        }

        #endregion


        #region public Methods

        public void UpdateLastApplyState(MappingRuleLastApplyState lastApplyState)
        {
            var stateList = LastApplyStates;
            // Any earlier state for the same balance sheet is dropped before appending, so a sheet
            // given state A and then state B holds only B, placed at the end of the list.
            stateList.RemoveAll(a => a.BalanceSheetId == lastApplyState.BalanceSheetId);
            stateList.Add(lastApplyState);
            ApplyState = stateList.ListToJson();
        }

        #endregion
    }
}
