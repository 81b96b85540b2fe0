/*
 * Checks the WorkflowService rules that pick consolidation period ids by their initial and new
 * step, and the refusal to copy a period onto itself. Each rule is a private method called by name
 * through reflection on the same sixteen transitions. Each InlineData lists the exact id set its
 * rule must return.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.ServiceLayer.Workflow
{
    /// <summary>
    /// WorkflowService's consolidation step rules and the period-copy check run before any dependency is touched,
    /// so the real class is used without its (database/Mongo-bound) dependencies.
    /// </summary>
    public class ConsolidationStepTests
    {
        /// <summary>
        /// One shared instance is built without running any constructor, so its dependency fields
        /// stay null.
        /// </summary>
        private static readonly WorkflowService Service = (WorkflowService)FormatterServices.GetUninitializedObject(typeof(WorkflowService));

        // every (initial step, new step) pair of the four steps; id = 100 + 10 * initial + step
        private static List<ConsolidatedPeriodModel> AllTransitions() =>
            (from i in Enumerable.Range(0, 4) from s in Enumerable.Range(0, 4)
             select new ConsolidatedPeriodModel { Id = 100 + 10 * i + s, InitialStep = (ConsolidationStep)i, Step = (ConsolidationStep)s }).ToList();

        /// <summary>
        /// Reading the ids: 103 is initial step 0 moved to step 3, and 121 is initial step 2 moved
        /// to step 1. The steps are the enum values 0 to 3.
        /// </summary>
        [Theory]
        [InlineData("GetEquityPeriodIds", new[] { 103, 113, 123 })]
        [InlineData("GetLockedPeriodIds", new[] { 120, 121, 130, 131 })]
        [InlineData("GetOpenPeriodIds", new[] { 110, 120, 130 })]
        [InlineData("GetDraftPeriodIds", new[] { 101, 102, 103 })]
        [InlineData("GetApprovedPeriodIds", new[] { 102, 103, 112, 113 })]
        [InlineData("GetArchivedPeriodIds", new[] { 130, 131, 132 })]
        public void StepRulePicksPeriodsByTheirInitialAndNewStep(string rule, int[] expected)
        {
            // Rules are looked up as private instance methods; if a name did not match, GetMethod
            // would return null.
            var method = typeof(WorkflowService).GetMethod(rule, BindingFlags.Instance | BindingFlags.NonPublic);
            // Each call gets a fresh list from AllTransitions.
            var ids = (List<int>)method.Invoke(Service, new object[] { AllTransitions() });
            // The ids are sorted so the comparison ignores the order a rule returns them in.
            Assert.Equal(expected, ids.OrderBy(id => id));
        }

        [Fact]
        public async Task CopyPeriodOntoItselfIsRefused()
        {
            // Equal base and destination ids must produce the self-copy error as the only error.
            var response = await Service.CopyPeriodAsync(new PeriodCopyModel { PeriodCopyType = PeriodCopyType.Select, BasePeriodId = 7, DestinationPeriodId = 7 });
            Assert.Equal(ErrorCodes.UnableToCopyPeriodDataToItSelf, Assert.Single(response.Errors).Code);
        }
    }
}
