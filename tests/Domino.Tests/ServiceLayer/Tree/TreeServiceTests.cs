/*
 * Tests ITreeService: computing an auto adjustment item's value from its formulas and condition,
 * refusing a tree when no code can be generated, and the checks before deleting a tree or changing
 * its pattern. Each case builds its own AppServices in a using block. OnProcedure gives fixed
 * stored-procedure answers, so the branch taken depends only on the seeded rows and on whether a
 * procedure returns anything.
 */
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Tests.ServiceLayer.Services;
using Xunit;
using TreeEntity = Domino.DomainClasses.Tree;

namespace Domino.Tests.ServiceLayer.Tree
{
    [Collection("TestSite")]
    public class TreeServiceTests
    {
        // auto adjustment item: constant formulas, so no node value is read
        [Theory]
        [InlineData(false, ConditionalOperator.None, "0", "100")]                 // not conditional: BaseFormula
        [InlineData(true, ConditionalOperator.GreaterThan, "5", "10")]            // 5 > 3: IfTrue
        [InlineData(true, ConditionalOperator.LessThan, "5", "20")]               // 5 < 3 false: IfFalse
        [InlineData(true, ConditionalOperator.Equal, "-1", "20")]                 // sign operator: negative left side -> IfFalse
        [InlineData(true, ConditionalOperator.NotEqual, "0", "10")]               // sign operator: non-negative left side -> IfTrue
        public void AutoAdjustmentItemValueFollowsItsCondition(bool conditional, ConditionalOperator op, string left, string expected)
        {
            using (var services = new AppServices())
            {
                // RightSidePhrase is 3 and the three formulas are the distinct constants 100, 10
                // and 20. The returned value therefore shows which formula was chosen.
                var item = new AutoItemValueRequirement
                {
                    IsConditional = conditional, ConditionalOperator = op, LeftSidePhrase = left, RightSidePhrase = "3",
                    BaseFormula = "100", IfTrueFormula = "10", IfFalseFormula = "20", CompanyType = CompanyType.Subsidiary
                };
                // The expected value is parsed from a string because attribute arguments cannot be
                // decimal constants.
                Assert.Equal(decimal.Parse(expected), services.Get<ITreeService>().CalculateAutoAdjustmentItemValue(item, 1, AccountType.None));
            }
        }

        [Fact]
        public void TreeCreateFailsWhenNoCodeIsGenerated()
        {
            using (var services = new AppServices())
            {
                // No tree rows are seeded. With pattern 8 in company 1 no code is produced, and
                // ProblemInGeneratingCode must be the only error.
                var response = services.Get<ITreeService>().TreeCreate(new TreeAddModel { Name = "Assets", Pattern = 8 }, 1);
                Assert.Equal(ErrorCodes.ProblemInGeneratingCode, Assert.Single(response.Errors).Code);
                // The failed create leaves no Tree row behind.
                Assert.Empty(services.Db.Set<TreeEntity>());
            }
        }

        [Theory]
        [InlineData(true, ErrorCodes.UnableToDeleteNodeDueToDependency)]
        [InlineData(false, null)]
        public void TreeInUseIsNotDeleted(bool used, string expected)
        {
            using (var services = new AppServices())
            {
                services.Db.Seed(new TreeEntity { Id = 4, PeriodId = 1 });
                // Any leaf usage returned by SpCheckTreeBeforeDelete counts as a dependency; an
                // empty array lets the delete go ahead.
                services.Db.OnProcedure(SqlStoreProcedures.SpCheckTreeBeforeDelete,
                    input => used ? new[] { new LeafUsage { NodeName = "Cash", NodeCode = "101" } } : new LeafUsage[0]);
                // The check returns null when the tree may be deleted, hence the null-conditional
                // read of Code.
                var error = services.Get<ITreeService>().CheckBeforeDeleteTree(4, 1, true, 9, CompanyType.Subsidiary);
                Assert.Equal(expected, error?.Code);
            }
        }

        [Theory]
        [InlineData(true, ErrorCodes.UnableToChangePatternDueToChildren)]
        [InlineData(false, null)]
        public void PatternOfTreeWithChildrenIsNotChanged(bool hasChildren, string expected)
        {
            using (var services = new AppServices())
            {
                // The stored pattern is 8 and the update asks for 10, so the pattern does change.
                services.Db.Seed(new TreeEntity { Id = 4, PeriodId = 1, Pattern = 8 });
                // Any node returned by the hierarchy procedure, here a single leaf, means the tree
                // has children.
                services.Db.OnProcedure(SqlStoreProcedures.SpGetHierarchy,
                    input => hasChildren ? new[] { new NodeViewModel { Id = 40, Code = "40101", NodeType = NodeType.Leaf } } : new NodeViewModel[0]);
                var errors = services.Get<ITreeService>().CheckBeforeUpdateTree(new TreeViewModel { Id = 4, Name = "Assets", Pattern = 10, TreeType = TreeType.UserDefined }, 1);
                // When the pattern may change, the check returns null rather than an empty list.
                Assert.Equal(expected, errors?.Single().Code);
            }
        }
    }
}
