/*
 * Checks domain rules through theories and facts, one object and one call per test. An IpModel
 * turns raw text into an address, a prefix length and a host range. A Tree root takes its value
 * and assignment types from its tree type, and a fiscal NodeValue splits a signed value between
 * creditor and debtor by account type. A new Period is titled by its length and opened, period
 * comparatives are sorted by order, and a consolidated tree setting drops repeated ids. Each test
 * compares all of its outcomes in one assertion, so a failure shows every field at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Xunit;
using ValueType = Domino.CommonResource.Enums.ValueType;

namespace Domino.Tests.Domain
{
    public class DomainRulesTests
    {
        [Theory]
        [InlineData("10.1.2.130/25", "10.1.2.130", 25, "10.1.2.128", "10.1.2.255")]
        [InlineData("172.16.5.9", "172.16.5.9", 0, "172.16.5.9", "172.16.5.9")]
        [InlineData("  ", "", 0, "", "")]
        public void IpModelInterpretsItsRawIpAsARange(string rawIp, string ip, int cidr, string first, string last)
        {
            var model = new IpModel { RawIp = rawIp };
            model.InterpretRawIp();

            // The int CIDR is boxed inside the object array, and Equal still compares each element
            // by value.
            Assert.Equal(new object[] { ip, cidr, first, last }, new object[] { model.Ip, model.CIDRNotation, model.FirstHostIp, model.LastHostIp });
        }

        /// <summary>
        /// Each row pairs a TreeType with the ValueType and AssignmentType that FillRootData must
        /// set; the id and code passed in must come back unchanged.
        /// </summary>
        [Theory]
        [InlineData(TreeType.Balance, ValueType.IndependentNumber, AssignmentType.Detail)]
        [InlineData(TreeType.FiscalFlow, ValueType.IndependentNumber, AssignmentType.Formula)]
        [InlineData(TreeType.ComputationalBasedOnNumericTitles, ValueType.IndependentNumber, AssignmentType.Consolidated)]
        [InlineData(TreeType.PureComputational, ValueType.DeterministicField, AssignmentType.Consolidated)]
        [InlineData(TreeType.PureFormula, ValueType.DeterministicField, AssignmentType.Formula)]
        [InlineData(TreeType.FinancialFlowBasedOnNumericTitle, ValueType.NumericTitle, AssignmentType.Consolidated)]
        public void TreeRootTakesItsValueAndAssignmentTypeFromTheTreeType(TreeType treeType, ValueType valueType, AssignmentType assignmentType)
        {
            var tree = new Tree { TreeType = treeType };
            tree.FillRootData(12, "R-12");

            Assert.Equal((12, "R-12", valueType, assignmentType), (tree.Id, tree.Code, tree.ValueType, tree.AssignmentType));
        }

        /// <summary>
        /// Under FiscalFlow, a Creditor account puts 250 on Creditor and -40 on Debtor as 40. A
        /// Debtor account puts -40 on Creditor as 40. A null value stores "0" with both sides zero,
        /// and the stored text keeps its sign in every row.
        /// </summary>
        [Theory]
        [InlineData(AccountType.Creditor, "250", 250, 0, "250")]
        [InlineData(AccountType.Creditor, "-40", 0, 40, "-40")]
        [InlineData(AccountType.Debtor, "-40", 40, 0, "-40")]
        [InlineData(AccountType.Debtor, null, 0, 0, "0")]
        public void FiscalNodeValuesSplitIntoCreditorAndDebtor(AccountType accountType, string value, int creditor, int debtor, string stored)
        {
            var nodeValue = new NodeValue();
            nodeValue.SetValue(TreeType.FiscalFlow, accountType, value);

            // Creditor and Debtor are cast to int so the tuple compares with the int test data.
            Assert.Equal((creditor, debtor, stored), ((int)nodeValue.Creditor, (int)nodeValue.Debtor, nodeValue.Value));
        }

        /// <summary>
        /// The two rows of about one year expect the financial-year title and the three-month row
        /// expects the month title. The row of about twenty-one months expects the period title.
        /// Each row also gives the text the title must end with.
        /// </summary>
        [Theory]
        [InlineData("2023-03-21", "2024-03-19", "year", "1402-12-29")]
        [InlineData("2024-03-20", "2025-03-20", "year", "1403-12-30")]
        [InlineData("2023-03-21", "2023-06-21", "month", "1402-03-31")]
        [InlineData("2023-03-21", "2024-12-20", "period", "1403-09-30")]
        public void NewPeriodIsTitledByItsLengthAndOpened(string start, string end, string kind, string persianEnd)
        {
            var period = new Period { StartDate = DateTime.Parse(start), TimeEnd = DateTime.Parse(end) };
            period.InitializePeriod();

            // The month title is expected with a space before it, and EndsWith leaves anything
            // before the title free.
            var title = kind == "year" ? Titles.FinancialYear : kind == "month" ? " " + Titles.FinancialMonth : Titles.FinancialPeriod;
            Assert.EndsWith(title + persianEnd, period.Title);
            // A new period must start active, not submitted and not closed.
            Assert.Equal((StateType.Active, SubmitState.NotSubmitted, false), (period.StateType, period.SubmitState, period.Closed));
        }

        [Fact]
        public void PeriodComparativesAreKeptInTheirOrder()
        {
            var period = new Period();
            // Comparatives are passed out of order (Order 2 before Order 1) and must come back
            // sorted by Order, giving ids 7 then 9.
            period.UpdateComparatives(new List<ComparativePeriod> { new ComparativePeriod { Order = 2, Id = 9 }, new ComparativePeriod { Order = 1, Id = 7 } });
            Assert.Equal(new[] { 7, 9 }, period.ComparativePeriods.Select(c => c.Id));

            // An empty list must leave the Comparatives text as an empty string.
            period.UpdateComparatives(new List<ComparativePeriod>());
            Assert.Equal(string.Empty, period.Comparatives);
        }

        [Fact]
        public void ConsolidatedTreeSettingHoldsDistinctCompanies()
        {
            var setting = new TreeSetting { TreeSettingType = TreeSettingType.Consolidated };
            // Id 3 appears twice and must be kept once, with first-seen order giving 3 then 5.
            setting.UpdateConsolidationSetting(new List<int> { 3, 5, 3 });

            Assert.Equal(new[] { 3, 5 }, setting.ConsolidatedSetting);
        }
    }
}
