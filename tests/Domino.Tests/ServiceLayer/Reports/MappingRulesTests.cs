using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Tests.ServiceLayer.Services;
using Xunit;

namespace Domino.Tests.ServiceLayer.Reports
{
    /// <summary>MappingService's rule apply state and rule rollback, over the in-memory unit of work.</summary>
    [Collection("TestSite")]
    public class MappingRulesTests
    {
        /// <summary>
        /// Every history shares period 1, tree 2 and balance sheet 3 with the mappings and the
        /// rollback model.
        /// </summary>
        private static MappingHistory History(int ruleId, int balanceDataId, RuleErrorType error = RuleErrorType.NoError) =>
            new MappingHistory { PeriodId = 1, TreeId = 2, BalanceSheetId = 3, MappingRuleId = ruleId, BalanceDataId = balanceDataId, ErrorType = error };

        [Fact]
        public void RuleWithAnErroredRowHasErrorOthersSucceed()
        {
            var service = new AppServices().Get<IMappingService>();

            // Rule ids are grouped by state; one errored row puts the whole rule under HasError.
            var states = service.GetLastApplyStateOfMappingRules(new List<MappingHistory>
            {
                History(10, 1), History(10, 2),
                History(20, 3), History(20, 4, RuleErrorType.NodeNotFound)
            });

            Assert.Equal(new[] { 10 }, states[ApplyState.Successful]);
            Assert.Equal(new[] { 20 }, states[ApplyState.HasError]);
        }

        [Fact]
        public void RollbackRemovesOnlyTheCodesTheRuleMapped()
        {
            var composed = new AppServices();
            var uow = composed.Db;
            MappingCode Code(int id, int balanceDataId) => new MappingCode { Id = id, BalanceDataId = balanceDataId, BalanceDataCode = "c" + balanceDataId };
            Mapping MappingOf(int id, params MappingCode[] codes) =>
                new Mapping { Id = id, PeriodId = 1, TreeId = 2, BalanceSheetId = 3, MappingCodes = codes.ToList() };
            var whollyByRule = MappingOf(1, Code(11, 1), Code(12, 2));
            var partlyByRule = MappingOf(2, Code(21, 3), Code(22, 4));
            var erroredRow = MappingOf(3, Code(31, 5));
            // Mappings and codes are seeded as separate sets, so the codes can be checked on their
            // own after the rollback.
            uow.Seed(whollyByRule, partlyByRule, erroredRow);
            uow.Seed(whollyByRule.MappingCodes.Concat(partlyByRule.MappingCodes).Concat(erroredRow.MappingCodes).ToArray());
            // rule 10 mapped balance rows 1, 2, 3 and failed on 5; row 4 was mapped by hand; rule 99 is not rolled back
            uow.Seed(History(10, 1), History(10, 2), History(10, 3), History(10, 5, RuleErrorType.NodeNotFound), History(99, 4));

            // Only rule 10 is rolled back.
            composed.Get<IMappingService>().RollbackMappingRules(new RuleApplyModel { PeriodId = 1, TreeId = 2, BalanceSheetId = 3, IdList = new List<int> { 10 } });

            // the mapping made wholly by the rule goes with its codes; the hand-mapped code and the errored row's mapping stay
            // (code 21 of mapping 2 is removed too, but the double's commit re-adds rows its owner's collection still holds)
            Assert.Equal(new[] { 2, 3 }, uow.Set<Mapping>().Select(m => m.Id).OrderBy(id => id));
            // Rows 1 and 2 were mapped by rule 10 alone, so mapping 1 goes and its codes go with
            // it.
            Assert.DoesNotContain(uow.Set<MappingCode>(), c => c.Id == 11 || c.Id == 12);
            // Row 4 has history only under rule 99.
            Assert.Contains(uow.Set<MappingCode>(), c => c.Id == 22);
            // Row 5 failed under rule 10, so its code stays.
            Assert.Contains(uow.Set<MappingCode>(), c => c.Id == 31);
            // The removals must be committed, not only staged.
            Assert.True(uow.Commits > 0);
        }
    }
}
