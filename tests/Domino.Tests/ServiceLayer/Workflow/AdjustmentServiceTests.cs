/*
 * Checks IAdjustmentService.CopyAdjustmentsInPeriod by copying one confirmed adjustment with one
 * item into period 2. Period 2 already holds an adjustment with the same code at priority 4. The
 * copy must therefore get a different code, priority 5 and the Temporary state, and its item must
 * move to period 2.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.Tests.ServiceLayer.Services;
using Xunit;

namespace Domino.Tests.ServiceLayer.Workflow
{
    [Collection("TestSite")]
    public class AdjustmentServiceTests
    {
        [Fact]
        public void CopiedAdjustmentsGetNewCodesNextPrioritiesAndAreUnconfirmed()
        {
            using (var services = new AppServices())
            {
                // This existing row has the source's code and holds period 2's only priority, 4.
                // It forces both a new code and the next priority, 5.
                services.Db.Seed(new Adjustment { Id = 50, PeriodId = 2, Code = 100001, Priority = 4 });
                var source = new Adjustment { Id = 7, PeriodId = 1, Code = 100001, Priority = 1, Title = "A", ConfirmationState = ConfirmationState.Confirmed };
                var item = new AdjustmentItem { Id = 70, AdjustmentId = 7, PeriodId = 1, Debtor = 12 };

                services.Get<IAdjustmentService>().CopyAdjustmentsInPeriod(new List<Adjustment> { source }, new List<AdjustmentItem> { item }, 2);

                // The copy is found as the one row whose id is not the seeded 50.
                var copy = services.Db.Set<Adjustment>().Single(a => a.Id != 50);
                Assert.Equal(2, copy.PeriodId);
                Assert.NotEqual(100001, copy.Code);
                Assert.Equal(5, copy.Priority);
                Assert.Equal(ConfirmationState.Temporary, copy.ConfirmationState);
                // The item is reached through the copy's AdjustmentItems, which shows it was
                // attached to the new adjustment.
                Assert.Equal(2, Assert.Single(copy.AdjustmentItems).PeriodId);
            }
        }
    }
}
