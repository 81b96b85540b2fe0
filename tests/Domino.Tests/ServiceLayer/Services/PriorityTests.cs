/*
 * Checks how ITableTemplateService shifts ReportTemplate priorities within one period when a
 * template is inserted, deleted or moved. The constructor seeds period 1 with A to D at priorities
 * 1 to 4, plus one template in period 2. Order renders period 1 as title followed by priority, in
 * priority order, for example A1B2C3D4, so each expectation is one short string.
 */
using System;
using System.Linq;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Xunit;

namespace Domino.Tests.ServiceLayer.Services
{
    /// <summary>Priority shifts of BaseService / BaseSqlStoredService, through TableTemplateService.</summary>
    [Collection("TestSite")]
    public class PriorityTests : IDisposable
    {
        private readonly AppServices app = new AppServices();
        private readonly ITableTemplateService templates;

        public PriorityTests()
        {
            templates = app.Get<ITableTemplateService>();
            // period 1 has A..D at priorities 1..4; another period's template must never move
            app.Db.Seed("ABCD".Select((c, i) => new ReportTemplate { Id = i + 1, Title = c.ToString(), Priority = i + 1, PeriodId = 1 }).ToArray());
            app.Db.Seed(new ReportTemplate { Id = 9, Title = "X", Priority = 2, PeriodId = 2 });
        }

        public void Dispose() => app.Dispose();

        private string Order() => string.Concat(app.Db.Set<ReportTemplate>().Where(t => t.PeriodId == 1).OrderBy(t => t.Priority).Select(t => t.Title + t.Priority));

        [Fact]
        public void InsertingAtATakenPriorityPushesTheRestDown()
        {
            // Making room at priority 2 moves B, C and D down one step and returns those three. A
            // keeps priority 1, and slot 2 is left free for the new record.
            var moved = templates.RearrangePrioritiesBeforeCreate(1, 2);

            Assert.Equal("A1B3C4D5", Order());
            Assert.Equal(3, moved.Count);
            // Period 2's template still has priority 2, so the shift stays within period 1.
            Assert.Equal(2, app.Db.Set<ReportTemplate>().Single(t => t.Id == 9).Priority);
        }

        [Fact]
        public void DeletingClosesTheGap()
        {
            // B is removed directly, leaving the gap at priority 2 that the service must close.
            app.Db.Set<ReportTemplate>().Remove(app.Db.Set<ReportTemplate>().Single(t => t.Title == "B"));

            templates.RearrangePrioritiesAfterDelete(1, 2);

            Assert.Equal("A1C2D3", Order());
            // Commits counts saves on the in-memory unit of work; the rearrangement must save
            // exactly once.
            Assert.Equal(1, app.Db.Commits);
        }

        /// <summary>
        /// Example moves: from 4 to 1, A, B and C each drop one place to 2, 3 and 4, and D takes 1.
        /// From 1 to 3, B and C rise to 1 and 2, A takes 3, and D stays at 4.
        /// </summary>
        [Theory]
        [InlineData(4, 1, "D1A2B3C4")]
        [InlineData(1, 3, "B1C2A3D4")]
        public void MovingShiftsTheRecordsBetween(int from, int to, string expected)
        {
            // The service shifts only the records between the old and the new priority. The test
            // then sets the moved record itself, as a caller's update would.
            templates.RearrangePrioritiesBeforeUpdate(1, from, to);
            // "ABCD"[from - 1] picks the title seeded at the old priority; for example, from = 4
            // gives D.
            app.Db.Set<ReportTemplate>().Single(t => t.PeriodId == 1 && t.Title == "ABCD"[from - 1].ToString()).Priority = to;

            Assert.Equal(expected, Order());
        }
    }
}
