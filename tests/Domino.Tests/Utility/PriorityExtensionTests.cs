/*
 * Checks the priority helpers on rows whose priorities equal their ids. Moving a row swaps its
 * priority with its neighbour's. The renumbering helpers assign consecutive numbers from a start
 * value in list order.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Xunit;

namespace Domino.Tests.Utility
{
    public class PriorityExtensionTests
    {
        private class Row : IPriorityHolder, IIntegralIdHolder
        {
            public int Id { get; set; }
            public int Priority { get; set; }
        }

        /// <summary>
        /// Builds a fresh list on each call, so one test's changes to priorities never leak into
        /// another.
        /// </summary>
        private static List<Row> Rows() => Enumerable.Range(1, 4).Select(i => new Row { Id = i, Priority = i }).ToList();

        /// <summary>
        /// Row 2 moves to 3 under Increase and to 1 under Up, and the one other row returned takes
        /// priority 2.
        /// </summary>
        [Theory]
        [InlineData(ChangePriorityDirection.Increase, 3)]
        [InlineData(ChangePriorityDirection.Up, 1)]
        public void RaisingOrLoweringSwapsWithTheNeighbour(ChangePriorityDirection direction, int newPriority)
        {
            var rows = Rows();
            var target = rows[1];

            var changed = target.IncreaseOrDecreasePriority(direction, rows.AsQueryable());

            Assert.Equal(newPriority, target.Priority);
            Assert.Equal(2, changed.Single(r => r.Id != target.Id).Priority);
        }

        [Fact]
        public void ReorderingRenumbersFromTheStart()
        {
            var rows = new List<Row> { new Row { Id = 1, Priority = 9 }, new Row { Id = 2, Priority = 4 } };

            // Both helpers renumber in list order and ignore the old values 9 and 4.
            // DecreasePriority starts one above the start value, and IncreasePriority starts at
            // it.
            Assert.Equal(new[] { 5, 6 }, rows.DecreasePriority(4).Select(r => r.Priority));
            Assert.Equal(new[] { 4, 5 }, rows.IncreasePriority(4).Select(r => r.Priority));
        }

        [Fact]
        public void RepeatedPriorityIgnoresTheRowItself()
        {
            var rows = Rows().AsQueryable();

            // A priority held only by the row being checked does not count as a repeat.
            Assert.False(rows.IsPriorityRepetitive(2, 2));
            Assert.True(rows.IsPriorityRepetitive(2, 3));
            // GetPriority(2) is 2 because ids equal priorities here, and GetLastPriority returns
            // the highest, 4.
            Assert.Equal(2, rows.GetPriority(2));
            Assert.Equal(4, rows.GetLastPriority());
        }
    }
}
