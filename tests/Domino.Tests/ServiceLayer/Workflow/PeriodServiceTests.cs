/*
 * Tests IPeriodService's delete check, its period filter and the removal of a deleted period from
 * other periods' comparatives, each case in its own AppServices. A closed, a submitted and a
 * confirmed period each get their own deletion error. The filter keeps only the requested
 * company's periods that are not archived. Deleting a period removes it from the comparative lists
 * of that company's other periods, and the result reports which periods changed.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.Tests.ServiceLayer.Services;
using Xunit;

namespace Domino.Tests.ServiceLayer.Workflow
{
    [Collection("TestSite")]
    public class PeriodServiceTests
    {
        [Theory]
        [InlineData(true, SubmitState.NotSubmitted, ErrorCodes.ClosedPeriodDeleteFailed)]
        [InlineData(false, SubmitState.Submitted, ErrorCodes.SubmittedPeriodDeleteFailed)]
        [InlineData(false, SubmitState.Confirmed, ErrorCodes.ConfirmedPeriodDeleteFailed)]
        public void ClosedOrSubmittedPeriodIsNotDeleted(bool closed, SubmitState submitState, string expected)
        {
            using (var services = new AppServices())
            {
                // The closed case uses NotSubmitted, and the open cases each use one submit state,
                // so each error code is tied to a single condition.
                services.Db.Seed(new Period { Id = 3, Closed = closed, SubmitState = submitState });
                var error = services.Get<IPeriodService>().CheckPeriodToDelete(new PeriodDeleteModel { Id = 3, Items = new List<int> { 1 } });
                Assert.Equal(expected, error.Code);
            }
        }

        [Fact]
        public void FilterHidesArchivedPeriods()
        {
            using (var services = new AppServices())
            {
                // Period 2 is archived and period 3 was created under category 8, so only period 1
                // matches company 9.
                services.Db.Seed(new Period { Id = 1, CreatedByCategoryId = 9, Title = "1402", TimeEnd = new System.DateTime(2024, 3, 19) },
                                 new Period { Id = 2, CreatedByCategoryId = 9, Title = "1401", Archived = true, TimeEnd = new System.DateTime(2023, 3, 20) },
                                 new Period { Id = 3, CreatedByCategoryId = 8, Title = "1402", TimeEnd = new System.DateTime(2024, 3, 19) });
                var page = services.Get<IPeriodService>().FilterBy(new PeriodFilterModel { CompanyId = 9, PageNumber = 1, PageSize = 10, SortProperty = "Id" });
                Assert.Equal(new[] { 1 }, page.List.Select(p => p.Id));
            }
        }

        [Fact]
        public void DeletedPeriodLeavesOtherPeriodsComparatives()
        {
            using (var services = new AppServices())
            {
                // Period 2 compares against periods 1 and 5, so removing period 1 leaves it with
                // one comparative.
                var other = new Period { Id = 2, CreatedByCategoryId = 9 };
                other.UpdateComparatives(new List<ComparativePeriod> { new ComparativePeriod { Id = 1, Order = 1 }, new ComparativePeriod { Id = 5, Order = 2 } });
                // Period 6 of the same category has no comparatives and must not be reported as
                // changed.
                services.Db.Seed(other, new Period { Id = 6, CreatedByCategoryId = 9 });

                // The arguments are the deleted period's id and the category both seeded periods
                // were created under.
                var result = services.Get<IPeriodService>().DeletePeriodFromComparatives(1, 9);

                // The drop from two comparatives to one is reported as
                // IncompatibleComparativeCount. Item2 lists only the periods whose comparatives
                // changed.
                Assert.Equal(ErrorCodes.IncompatibleComparativeCount, result.Item1.Code);
                Assert.Equal(new[] { 2 }, result.Item2.Select(p => p.Id));
                Assert.Equal(new[] { 5 }, other.ComparativePeriods.Select(c => c.Id));
                // The changed period is also flagged with ComparativeWarning.
                Assert.True(other.ComparativeWarning);
            }
        }
    }
}
