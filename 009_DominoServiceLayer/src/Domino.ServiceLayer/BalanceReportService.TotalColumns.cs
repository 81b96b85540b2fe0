/*
 * Filters, scales, sorts, pages and totals lists of balance-report rows, and looks up group
 * balance reports in the shared groupBalanceReports source by period, tree, node and company. Each
 * helper takes a list and either changes its rows in place or returns a filtered or re-sorted
 * list, so callers must use the returned value. The paging helpers compute their totals over the
 * whole list they receive but return only the requested slice. Several methods are overloaded by
 * row type and differ only in which fields they read.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;

namespace Domino.ServiceLayer
{
    public partial class BalanceReportService : IBalanceReportService
    {
        /// <summary>
        /// Works only for ToMillionReal; every other amount type leaves the rows untouched. Rows
        /// are changed in place and each amount is divided by one million and rounded to a whole
        /// number, so a Creditor of 2,400,000 becomes 2.
        /// </summary>
        private void ScaleCompanyPartialAmounts(List<TotalColumnDataModel> list, AmountType amountType)
        {
            if (list.Count <= 0)
                return;
            if (amountType != AmountType.ToMillionReal)
                return;
            foreach (var item in list)
            {
                // A zero amount skips the division and is set straight to 0.
                item.Creditor = item.Creditor != 0 ? Math.Round(item.Creditor / 1000000, 0) : 0;
                item.Debtor = item.Debtor != 0 ? Math.Round(item.Debtor / 1000000, 0) : 0;
            }
        }

        /// <summary>
        /// Creditor mode keeps nodes with a nonzero CreditorBalance and Debtor mode keeps nodes
        /// with a nonzero DebtorBalance. Any other display type, or an empty list, returns the same
        /// list instance unchanged.
        /// </summary>
        private List<WorksheetNodeModel> FilterCompanyPartialItems(List<WorksheetNodeModel> list
            , DisplayType displayType)
        {
            if (list.Count <= 0)
                return list;
            switch (displayType)
            {
                case DisplayType.Creditor:
                    list = list.Where(x => x.CreditorBalance != 0).ToList();
                    break;
                case DisplayType.Debtor:
                    list = list.Where(x => x.DebtorBalance != 0).ToList();
                    break;
            }
            return list;
        }

        /// <summary>
        /// Applies the same display-type rule to partial items, testing their Creditor and Debtor
        /// fields instead of the balance fields.
        /// </summary>
        private List<CompanyPartialWorksheetItem> FilterCompanyPartialItems(List<CompanyPartialWorksheetItem> list
            , DisplayType displayType)
        {
            if (list.Count <= 0)
                return list;
            switch (displayType)
            {
                case DisplayType.Creditor:
                    list = list.Where(x => x.Creditor != 0).ToList();
                    break;
                case DisplayType.Debtor:
                    list = list.Where(x => x.Debtor != 0).ToList();
                    break;
            }
            return list;
        }

        /// <summary>
        /// Rewrites balances in place: a negative balance becomes its absolute value and a zero or
        /// positive one becomes 0, so -150 becomes 150 and 40 becomes 0. The overload with the same
        /// name for CompanyPartialWorksheetItem builds a totals model instead.
        /// </summary>
        private void BuildCompanyPartialWorksheet(List<WorksheetNodeModel> list)
        {
            list.ForEach(x =>
            {
                x.CreditorBalance = x.CreditorBalance < 0 ? Math.Abs(x.CreditorBalance) : 0;
                x.DebtorBalance = x.DebtorBalance < 0 ? Math.Abs(x.DebtorBalance) : 0;
            });
        }

        /// <summary>
        /// Case-insensitive substring match on Code or Title, where a null field counts as no
        /// match. searchKey must not be null because it is upper-cased.
        /// </summary>
        private List<TrialColumnDataModel> FilterTotalColumns(List<TrialColumnDataModel> list, string searchKey)
        {
            return list.Where(x => (x.Code?.ToUpper().Contains(searchKey.ToUpper()) ?? false)
                                   || ((x.Title?.ToUpper().Contains(searchKey.ToUpper()) ?? false)))
                .ToList();
        }

        private List<BalanceData> SearchBalanceData(List<BalanceData> list, string searchKey, string nodeId)
        {
            if (!string.IsNullOrWhiteSpace(searchKey))
            {
                var model = new SearchingModel{SearchKey = searchKey};
                // In pattern mode, Code must equal Item1 exactly and case-sensitively. When Item2
                // has entries, Code must also contain the first of them, ignoring case.
                if (model.IsPatternSearch)
                {
                    var result = SearchHelper.GetRegexSearchParts(model.SearchKey);
                    list = list.Where(x => x.Code.Equals(result.Item1)).ToList();
                    if (result.Item2.Any())
                    {
                        list = list.Where(x => x.Code.ToUpper().Contains(result.Item2[0].ToUpper())).ToList();
                    }
                }
                else
                {
                    // In plain mode, the match is case-insensitive on Code or Title, as in
                    // FilterTotalColumns.
                    list = list.Where(x => (x.Code?.ToUpper().Contains(model.SearchKey.ToUpper()) ?? false)
                                        || (x.Title?.ToUpper().Contains(model.SearchKey.ToUpper()) ?? false))
                        .ToList();
                }
            }
            // Runs after the search, so both filters apply together. It keeps only codes that
            // begin with nodeId, case-sensitively.
            if (!string.IsNullOrWhiteSpace(nodeId))
            {
                list = list.Where(x => x.Code.StartsWith(nodeId)).ToList();
            }
            return list;
        }

        /// <summary>
        /// Matches on CompanyTitle or Title rather than Code, again ignoring case and skipping null
        /// fields.
        /// </summary>
        private List<TotalColumnDataModel> FilterTotalColumns(List<TotalColumnDataModel> list, string searchKey)
        {
            return list.Where(x => (x.CompanyTitle?.ToUpper().Contains(searchKey.ToUpper()) ?? false)
                                   || (x.Title?.ToUpper().Contains(searchKey.ToUpper()) ?? false))
                .ToList();
        }

        private List<WorksheetNodeModel> SortTotalColumns(List<WorksheetNodeModel> list
            , string fieldName, SortDirection sortOrder)
        {
            // The second OrderBy re-sorts the whole list by Level. Because LINQ's OrderBy is
            // stable, Level becomes the main key and the requested field only orders rows within
            // the same Level.
            var ret = list.OrderBy(fieldName, (int) sortOrder).OrderBy(x => x.Level).ToList();
            return ret;
        }

        private List<TrialColumnDataModel> SortTotalColumns(List<TrialColumnDataModel> list
            , string fieldName, SortDirection sortOrder)
        {
            var ret = list.OrderBy(fieldName, (int) sortOrder).ToList();
            return ret;
        }

        private List<TotalColumnDataModel> SortTotalColumns(List<TotalColumnDataModel> list
            , string fieldName, SortDirection sortOrder)
        {
            var ret = list.OrderBy(fieldName, (int) sortOrder).ToList();
            return ret;
        }

        /// <summary>
        /// A null list yields an empty model. With startIndex 0 the whole list is returned and
        /// length is ignored. Otherwise Paging picks the slice. Total and every sum always cover
        /// the full list, so with 25 rows Total stays 25 whatever page is shown.
        /// </summary>
        private WorksheetPageModel PageTotalColumns(List<WorksheetNodeModel> list
            , int startIndex, int length)
        {
            var retModel = new WorksheetPageModel();
            if (list == null)
                return retModel;
            var pagedData = startIndex != 0 ? list.Paging(startIndex, length).ToList() : list;
            retModel.Total = list.Count;
            retModel.TotalCreditor = list.Sum(x => x.CreditorBalance);
            retModel.TotalDebtor = list.Sum(x => x.DebtorBalance);
            retModel.TotalCreditorFlow = list.Sum(x => x.CreditorFlow);
            retModel.TotalDebtorFlow = list.Sum(x => x.DebtorFlow);
            // Holds the same sums as TotalCreditor and TotalDebtor, since both read
            // CreditorBalance and DebtorBalance.
            retModel.TotalCreditorBalance = list.Sum(x => x.CreditorBalance);
            retModel.TotalDebtorBalance = list.Sum(x => x.DebtorBalance);
            retModel.List = pagedData;
            return retModel;
        }

        /// <summary>
        /// Totals the items without paging. List is set to the list that was passed in, not a copy.
        /// </summary>
        private CompanyPartialWorksheet BuildCompanyPartialWorksheet(List<CompanyPartialWorksheetItem> list)
        {
            var retModel = new CompanyPartialWorksheet();
            if (list == null)
                return retModel;
            retModel.Total = list.Count;
            retModel.TotalCreditor = list.Sum(x => x.Creditor);
            retModel.TotalDebtor = list.Sum(x => x.Debtor);
            retModel.TotalCreditorFlow = list.Sum(x => x.CreditorFlow);
            retModel.TotalDebtorFlow = list.Sum(x => x.DebtorFlow);
            retModel.List = list;
            return retModel;
        }

        /// <summary>
        /// Uses the same totals and paging rule as the worksheet overload, but adds the page to the
        /// model's existing List through AddRange.
        /// </summary>
        private TrialColumnPageModel PageTotalColumns(List<TrialColumnDataModel> list
            , int startIndex, int length)
        {
            var retModel = new TrialColumnPageModel();
            if (list == null)
                return retModel;
            var pagedData = startIndex != 0 ? list.Paging(startIndex, length).ToList() : list;
            retModel.Total = list.Count;
            retModel.TotalCreditor = list.Sum(x => x.Creditor);
            retModel.TotalDebtor = list.Sum(x => x.Debtor);
            retModel.List.AddRange(pagedData);
            return retModel;
        }

        /// <summary>
        /// Matches the trial-column overload and sums Creditor and Debtor over the full list.
        /// </summary>
        private TotalColumnPageModel PageTotalColumns(List<TotalColumnDataModel> list
            , int startIndex, int length)
        {
            var retModel = new TotalColumnPageModel();
            if (list == null)
                return retModel;
            var pagedData = startIndex != 0 ? list.Paging(startIndex, length).ToList() : list;
            retModel.Total = list.Count;
            retModel.TotalCreditor = list.Sum(x => x.Creditor);
            retModel.TotalDebtor = list.Sum(x => x.Debtor);
            retModel.List.AddRange(pagedData);
            return retModel;
        }

        /// <summary>
        /// Returns every report for the given period, tree and node, across all companies.
        /// </summary>
        private List<GroupBalanceReport> FindBalanceReports(int periodId, int treeId, int nodeId)
        {
            return groupBalanceReports.Where(b =>
                    b.PeriodId.Equals(periodId) && b.TreeId.Equals(treeId) && b.NodeId.Equals(nodeId))
                .ToList();
        }

        /// <summary>
        /// Narrows the previous lookup to a single company, so duplicates appear only if the source
        /// holds them.
        /// </summary>
        private List<GroupBalanceReport> FindBalanceReportsByCompany(int periodId, int treeId, int nodeId, int companyId)
        {
            return groupBalanceReports.Where(b =>
                    b.PeriodId.Equals(periodId) && b.TreeId.Equals(treeId) && b.NodeId.Equals(nodeId) &&
                    b.CompanyId.Equals(companyId))
                .ToList();
        }

        /// <summary>
        /// The ToList before the node test means that period and tree filter first. The nodeIds
        /// membership check then runs in memory over all those reports.
        /// </summary>
        private List<GroupBalanceReport> FindBalanceReportsByNodes(int periodId, int treeId, List<int> nodeIds)
        {
            return groupBalanceReports
                .Where(b => b.PeriodId.Equals(periodId) && b.TreeId.Equals(treeId))
                .ToList()
                .Where(x => nodeIds.Contains(x.NodeId))
                .ToList();
        }
    }
}
