/*
 * Calls BalanceReportService's private FilterCompanyPartialItems through reflection to check how
 * each DisplayType filters worksheet rows by their creditor and debtor balances. The three rows
 * are creditor-only, debtor-only and two-sided. The two-sided row stays in every view.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Domino.CommonResource.Enums;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.ServiceLayer.Tree
{
    public class WorksheetFilterTests
    {
        [Theory]
        [InlineData(DisplayType.All, new[] { 1, 2, 3 })]
        [InlineData(DisplayType.Creditor, new[] { 1, 3 })]
        [InlineData(DisplayType.Debtor, new[] { 2, 3 })]
        public void DisplayTypeKeepsOnlyRowsWithThatBalance(DisplayType displayType, int[] expected)
        {
            var rows = new List<WorksheetNodeModel>
            {
                new WorksheetNodeModel { Id = 1, CreditorBalance = 5 },
                new WorksheetNodeModel { Id = 2, DebtorBalance = 4 },
                new WorksheetNodeModel { Id = 3, CreditorBalance = 1, DebtorBalance = 1 }
            };
            // the worksheet filter is a private rule of the real service; it touches no dependency
            var service = FormatterServices.GetUninitializedObject(typeof(BalanceReportService));
            // GetUninitializedObject skips every constructor, so the instance's fields are left
            // null. The method is found by name and by its exact parameter types, the list and
            // DisplayType.
            var filter = typeof(BalanceReportService).GetMethod("FilterCompanyPartialItems", BindingFlags.Instance | BindingFlags.NonPublic,
                null, new[] { typeof(List<WorksheetNodeModel>), typeof(DisplayType) }, null);
            // Invoke returns object, so the result is cast back to the list type before reading
            // its ids.
            var result = (List<WorksheetNodeModel>)filter.Invoke(service, new object[] { rows, displayType });
            Assert.Equal(expected, result.Select(r => r.Id));
        }
    }
}
