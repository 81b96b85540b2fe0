/*
 * Checks the string-driven sorting and paging extensions. The sort property may be an alias
 * declared by attribute, or a display property that points by attribute to the real one. It may
 * also be a dotted path through a collection's first item, or empty to use the default-sort
 * property. Direction 0 sorts ascending and 1 descending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.Utility.Extensions;
using Xunit;

namespace Domino.Tests.Utility
{
    public class SortingTests
    {
        // the SortHelper attributes are read by name
        private class AliasSortPropertyAttribute : Attribute { public AliasSortPropertyAttribute(string alias) { } }
        /// <summary>
        /// Only the constructor shapes matter here, and the arguments are not stored.
        /// </summary>
        private class AlternativeSortPropertyAttribute : Attribute { public AlternativeSortPropertyAttribute(string name) { } }
        private class DefaultSortPropertyAttribute : Attribute { public DefaultSortPropertyAttribute(bool descending = false) { } }

        private class Row
        {
            /// <summary>
            /// Marked as the default with descending order, so an empty sort property gives ids 3,
            /// 2, 1.
            /// </summary>
            [DefaultSortProperty(true)]
            public int Id { get; set; }
            [AliasSortProperty("creditorAmount")]
            public decimal Creditor { get; set; }
            /// <summary>
            /// Sorting by this string is redirected to the decimal Creditor, so 10 sorts after 9
            /// instead of before it as text would.
            /// </summary>
            [AlternativeSortProperty("Creditor")]
            public string CreditorToShow => Creditor.ToString();
            public List<Row> Items { get; set; } = new List<Row>();
        }

        private static readonly List<Row> Rows = new List<Row>
        {
            new Row { Id = 1, Creditor = 9 }, new Row { Id = 2, Creditor = 10 }, new Row { Id = 3, Creditor = 1 }
        };

        /// <summary>
        /// Ascending by creditor gives 1, 9, 10, which is ids 3, 1, 2.
        /// </summary>
        [Theory]
        [InlineData("creditorAmount", 0, new[] { 3, 1, 2 })]
        [InlineData("CreditorToShow", 1, new[] { 2, 1, 3 })]
        [InlineData("", 0, new[] { 3, 2, 1 })]
        public void SortsByAliasAlternativeOrDefaultProperty(string sortProperty, int direction, int[] ids)
        {
            Assert.Equal(ids, Rows.OrderBy(sortProperty, direction).Select(r => r.Id));
        }

        [Fact]
        public void SortsByAPathThroughTheFirstItem()
        {
            // Each group wraps one row, so the path sorts the groups by their single row's
            // creditor.
            var groups = Rows.Select(r => new Row { Id = r.Id, Items = { r } }).ToList();

            Assert.Equal(new[] { 3, 1, 2 }, groups.OrderBy("Items.FirstOrDefault().Creditor", 0).Select(r => r.Id));
        }

        /// <summary>
        /// Pages are numbered from 1, and the last page may be short. A page size of 0 returns
        /// everything unpaged.
        /// </summary>
        [Theory]
        [InlineData(1, 2, new[] { 1, 2 })]
        [InlineData(2, 2, new[] { 3 })]
        [InlineData(1, 0, new[] { 1, 2, 3 })]
        public void PagingCountsPagesFromOne(int pageNumber, int pageSize, int[] ids)
        {
            Assert.Equal(ids, Rows.Paging(pageNumber, pageSize).Select(r => r.Id));
        }
    }
}
