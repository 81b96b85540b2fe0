/*
 * Builds the trial-balance and group-total rows behind a balance worksheet and writes them to
 * Excel. BuildTrialColumns finds the consolidated period and company type. It then either searches
 * balance data by a sheet key or gathers the balance reports of nodes mapped under the selected
 * node, and finally filters, sorts and scales the rows. The export methods reuse these builders,
 * take a sum row from PageTotalColumns, pick an Excel profile and pass an ExcelRequestModel to
 * excelWriter. Several methods write back into the filter they receive, so later reads of that
 * filter in the same call see the changed values.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.ChartHandler;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.DomainClasses.BaseModels;
using Domino.FileIO.Excel;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.Security;
using Domino.Utility;
using Domino.ViewModels;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;

namespace Domino.ServiceLayer
{
    public partial class BalanceReportService : IBalanceReportService
    {
        /// <summary>
        /// Returns an empty list, leaving filter.AmountType untouched, when the company has no
        /// consolidated period (id 0) or no company type. A non-blank SheetSearchKey selects the
        /// search path; otherwise rows come from the nodes mapped under filter.NodeId. Either way
        /// the rows are then filtered by SimpleSearchKey, sorted, and scaled with the amount type
        /// resolved for the tree and period.
        /// </summary>
        private List<TrialColumnDataModel> BuildTrialColumns(TrialColumnFilterModel filter)
        {
            var result = new List<TrialColumnDataModel>();

            int generalPeriodId = GetConsolidatedCompanyPeriodId(filter.PeriodId, filter.CompanyId);
            CompanyType? companyType = GetCompanyType(filter.CompanyId);
            if (generalPeriodId == 0 || !companyType.HasValue) return result;

            TrialColumnFilterModel trialColumnFilterModel;
            if (!string.IsNullOrWhiteSpace(filter.SheetSearchKey))
            {
                // A holding company keeps the requested period; every other company type is
                // searched in the consolidated period found above.
                trialColumnFilterModel = new TrialColumnFilterModel
                {
                    PeriodId = companyType == CompanyType.Holding ? filter.PeriodId : generalPeriodId,
                    TreeId = filter.TreeId,
                    NodeId = filter.NodeId,
                    CompanyId = filter.CompanyId,
                    CompanyType = companyType.Value,
                    SheetSearchKey = filter.SheetSearchKey,
                    InfoType = filter.InfoType,
                };


                result = GetTrialColumns(trialColumnFilterModel);

            }
            else
            {
                // The node is read in the requested period, not the consolidated one, and its type
                // decides how far the mapping lookup reaches.
                var includeMappingNodes = treeService.GetNode(filter.NodeId, filter.PeriodId);
                List<int> nodeChildrenIds = new List<int>();
                if (includeMappingNodes.NodeType == NodeType.main)
                {
                    nodeChildrenIds = treeService.GetNodeDescendentIdList(filter.NodeId, filter.PeriodId, true);
                }

                // Child nodes pass null, main nodes pass their descendant ids, and any other node
                // type passes the empty list created above. The mapping itself is then resolved in
                // the consolidated period.
                var mappedNodeViewModels = GetMappedNodes(generalPeriodId, filter.TreeId, filter.CompanyId, filter.NodeId, includeMappingNodes.NodeType == NodeType.child ? null : nodeChildrenIds);

                result = this.BuildTrialColumnsForNodes(generalPeriodId, filter.TreeId, companyType.Value, mappedNodeViewModels);
            }
            result = FilterTotalColumns(result, filter.SimpleSearchKey);
            result = SortTotalColumns(result, filter.SortProperty, filter.SortDirection);

            // The resolved type is stored in the caller's filter before scaling, so the caller can
            // read which unit the amounts ended in.
            filter.AmountType = ResolveAmountType(filter.TreeId, filter.PeriodId, filter.AmountType);

            ScaleCompanyPartialAmounts(result, filter.AmountType);

            return result;
        }

        /// <summary>
        /// Asks the mapping service for node ids mapped under the destination node, loads those
        /// nodes in the destination period, and drops every node whose CreatedByCategoryId is -1.
        /// The trial builders iterate this list, so dropped nodes get no row.
        /// </summary>
        private List<NodeViewModel> GetMappedNodes(int destinationPeriodId, int destinationTreeId, int sourceCompanyId, int sourceNodeId, List<int> nodeDescendant)
        {
            var nodeIds = mappingService.GetMappedNodesUnderDestinationNode(destinationPeriodId, destinationTreeId, sourceCompanyId, sourceNodeId, nodeDescendant);

            var mappedNodeViewModels = treeService.GetNodesByIdList
                (nodeIds, destinationPeriodId, false, true);

            mappedNodeViewModels.RemoveAll(x => x.CreatedByCategoryId == -1);
            return mappedNodeViewModels;
        }

        private List<TrialColumnDataModel> BuildTrialColumnsForNodes(int periodId, int treeId, CompanyType companyType,
            List<NodeViewModel> mappedNodeViewModels)
        {
            var result = new List<TrialColumnDataModel>();
            var nodeIds = mappedNodeViewModels.Select(x => x.Id).ToList();
            // Reports for all nodes come from one query and are split per node below. GroupAffairs
            // companies use FindBalanceReportsByNodes; other types use GetBalanceReportsByNodes
            // for the single period. Every mapped node yields one row, even when its report list
            // is empty.
            var balanceReportBase = companyType == CompanyType.GroupAffairs ? FindBalanceReportsByNodes(periodId, treeId, nodeIds).Cast<BalanceReportBase>().ToList() : GetBalanceReportsByNodes(treeId, nodeIds, new List<int> { periodId }).Cast<BalanceReportBase>().ToList();

            foreach (var nodeViewModel in mappedNodeViewModels)
            {
                var nodeBalanceReports = balanceReportBase.Where(x => x.NodeId == nodeViewModel.Id).ToList();
                TrialColumnDataModel trialColumnDataModel = BuildTrialColumnFromBase(nodeViewModel, nodeBalanceReports);
                result.Add(trialColumnDataModel);
            }

            return result;
        }

        /// <summary>
        /// Non-GroupAffairs companies go to GetTrialColumnsByProcedure with the whole filter.
        /// GroupAffairs companies go to SearchTrialColumns, which reads only period, tree, company,
        /// node and search key, so InfoType has no effect there.
        /// </summary>
        private List<TrialColumnDataModel> GetTrialColumns(TrialColumnFilterModel filter)
        {
            if (filter.CompanyType != CompanyType.GroupAffairs)
            {
                return GetTrialColumnsByProcedure(filter);
            }

            return SearchTrialColumns(filter.PeriodId, filter.TreeId, filter.CompanyId, filter.NodeId, filter.SheetSearchKey);
        }

        /// <summary>
        /// Mapped nodes here are not limited to descendants (null is passed). The mapping codes of
        /// all those nodes give balance-data ids, and the matching entries are taken from
        /// balanceDataSet and narrowed by the search key. Each node then keeps only those of its
        /// own codes whose balance data survived the search. Nodes with no surviving code are
        /// skipped, so the result can be shorter than the mapped node list.
        /// </summary>
        private List<TrialColumnDataModel> SearchTrialColumns(int periodId, int treeId, int companyId, int nodeId, string searchKey)
        {
            var result = new List<TrialColumnDataModel>();
            var mappedNodeViewModels = GetMappedNodes(periodId, treeId, companyId, nodeId, null);
            var nodeIds = mappedNodeViewModels.Select(x => x.Id).ToList();

            var allMappings = mappingService.GetAllMappingsOnNodes(treeId, periodId, -1, nodeIds);

            // Despite its name, this list holds BalanceDataId values, which are matched against
            // BalanceData.Id below.
            List<int> mappingCodes = allMappings.SelectMany(x => x.MappingCodes).Select(x => x.BalanceDataId).ToList();
            TrialColumnDataModel trialColumnDataModel;
            List<BalanceData> balanceDataOfPeriodWithMappingCodes = balanceDataSet.Where(item => mappingCodes.Contains(item.Id)).ToList();

            balanceDataOfPeriodWithMappingCodes = SearchBalanceData(balanceDataOfPeriodWithMappingCodes, searchKey, string.Empty);
            // BuildTrialColumn matches each mapping code's BalanceDataCode against these codes of
            // the searched entries, then picks balance data by id.
            List<string> businessTitleCodeAccounts = balanceDataOfPeriodWithMappingCodes.Select(x => x.Code).ToList();
            foreach (var arrangedNodeViewModel in mappedNodeViewModels)
            {
                trialColumnDataModel = BuildTrialColumn(arrangedNodeViewModel, allMappings, businessTitleCodeAccounts, balanceDataOfPeriodWithMappingCodes);

                if (trialColumnDataModel != null)
                {
                    result.Add(trialColumnDataModel);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the node has no mapping code whose BalanceDataCode is in
        /// balanceDataCodes, and the caller relies on that null to skip the node. For example, a
        /// node mapped to codes A and B, where only A survived the search, builds its row from A's
        /// balance data alone.
        /// </summary>
        private TrialColumnDataModel BuildTrialColumn(NodeViewModel node, List<Mapping> mappings, List<string> balanceDataCodes, List<BalanceData> balanceData)
        {
            var nodeMappingCodes = mappings.Where(x => x.NodeId == node.Id).ToList()
                .SelectMany(x => x.MappingCodes).ToList()
                .Where(x => balanceDataCodes.Contains(x.BalanceDataCode)).ToList();

            if (!CollectionHelpers.HasItems(nodeMappingCodes))
            {
                return null;
            }

            var balanceDataIds = nodeMappingCodes.Select(x => x.BalanceDataId).ToList();
            var nodeBalanceData = balanceData.Where(x => balanceDataIds.Contains(x.Id)).ToList();

            return BuildTrialColumnFromBase(node, nodeBalanceData);
        }

        /// <summary>
        /// Rows come from BuildTrialColumns, so the sheet gets the same filtering, sorting and
        /// scaling as that list, and that call also overwrites filter.AmountType. The company name
        /// is read for ReferencePeriodId while the rows use PeriodId.
        /// </summary>
        private ReturnModel<string> ExportTrialColumnsExcel(TrialColumnFilterModel filter)
        {
            NodeViewModel currentNode = treeService.GetNode(filter.NodeId, filter.PeriodId);
            var referencePeriodTitle = GetCompanyName(filter.CompanyId, filter.ReferencePeriodId);
            var result = BuildTrialColumns(filter);

            // The page object supplies only the totals for the sum row; the rows themselves are
            // written from the full result list.
            var trialColumnPage = PageTotalColumns(result, startIndex: 0, length: 0);

            // Rows and page are switched to separator formatting before CreateReportRows and
            // CreateTotalSumRow read them.
            result.ForEach(x => x.DecimalWithSeparator = true);
            trialColumnPage.DecimalWithSeparator = true;

            var sheetName = BuildSheetName(filter, WorksheetExcelType.TrialBalance, $"{currentNode.Code}-{referencePeriodTitle}");

            WorksheetCompanyTrialExcelProfile worksheetProfile = new WorksheetCompanyTrialExcelProfile();
            ExcelRequestModel excelRequestModel = new ExcelRequestModel
            {
                ExcelType = worksheetProfile.ReportEntity,
                SheetName = sheetName,
                ReportColumns = worksheetProfile.ReportColumns,
                ReportRows = result.CreateReportRows(worksheetProfile.ReportColumns),
                TotalSumRow = trialColumnPage.CreateTotalSumRow(worksheetProfile.ReportColumns),
            };

            return excelWriter.GenerateExcel(excelRequestModel);
        }

        /// <summary>
        /// Rows come from GetTrialColumnsForFilter, which neither applies SimpleSearchKey nor
        /// scales amounts. Sorting happens only when a sort property is given.
        /// </summary>
        private ReturnModel<string> ExportSortedTrialColumnsExcel(TrialColumnFilterModel filter)
        {
            List<TrialColumnDataModel> result = GetTrialColumnsForFilter(filter);

            if (!string.IsNullOrEmpty(filter.SortProperty))
            {
                result = SortTotalColumns(result, filter.SortProperty, filter.SortDirection);
            }
            var trialColumnPage = PageTotalColumns(result, startIndex: 0, length: 0);

            result.ForEach(x => x.DecimalWithSeparator = true);
            trialColumnPage.DecimalWithSeparator = true;
            // This lookup runs after GetTrialColumnsForFilter. For GroupAffairs that call has
            // already replaced filter.NodeId with MappedNodeId and filter.PeriodId with the
            // consolidated period, so the sheet name uses the mapped node in that period.
            var currentNode = treeService.GetNode(filter.NodeId, filter.PeriodId);
            var referencePeriodTitle = GetCompanyName(filter.CompanyId, filter.ReferencePeriodId);
            var sheetName = BuildSheetName(filter, WorksheetExcelType.GroupingAffairsTrialBalance, $"{currentNode.Code}-{referencePeriodTitle}");

            WorksheetCompanyTrialExcelProfile worksheetProfile = new WorksheetCompanyTrialExcelProfile();
            ExcelRequestModel excelRequestModel = new ExcelRequestModel
            {
                ExcelType = worksheetProfile.ReportEntity,
                SheetName = sheetName,
                ReportColumns = worksheetProfile.ReportColumns,
                ReportRows = result.CreateReportRows(worksheetProfile.ReportColumns),
                TotalSumRow = trialColumnPage.CreateTotalSumRow(worksheetProfile.ReportColumns),
            };

            return excelWriter.GenerateExcel(excelRequestModel);
        }

        /// <summary>
        /// Changes the filter it receives. For GroupAffairs companies it moves the request to the
        /// consolidated period and to MappedNodeId, sets BalanceSheetId to -1 and reads group
        /// reports. For other companies it forces InfoType to WorksheetTrialBalance and takes the
        /// procedure path. The consolidated period id is looked up in both branches but used only
        /// by the first.
        /// </summary>
        private List<TrialColumnDataModel> GetTrialColumnsForFilter(TrialColumnFilterModel filter)
        {
            var result = new List<TrialColumnDataModel>();
            int generalPeriodId = GetConsolidatedCompanyPeriodId(filter.PeriodId, filter.CompanyId);
            if (GetCompanyType(filter.CompanyId) == CompanyType.GroupAffairs)
            {
                filter.PeriodId = generalPeriodId;
                filter.CompanyType = CompanyType.GroupAffairs;
                filter.BalanceSheetId = -1;
                filter.NodeId = filter.MappedNodeId;
                result = GetTrialColumnsByGroupReports(filter);
            }
            else
            {
                filter.InfoType = WorksheetTrialInfoType.WorksheetTrialBalance;
                result = GetTrialColumnsByProcedure(filter);
            }

            return result;
        }

        /// <summary>
        /// GetTotalColumns must run before the sheet name is built, because it fills
        /// filter.NodeName from the current node. When no balance report exists it returns before
        /// that, and NodeName keeps whatever the caller sent.
        /// </summary>
        private ReturnModel<string> ExportTotalColumnsExcel(TotalColumnFilterModel filter)
        {
            List<TotalColumnDataModel> result = GetTotalColumns(filter);
            result = SortTotalColumns(result, filter.SortProperty, filter.SortDirection);

            var worksheetPage = PageTotalColumns(result, startIndex: 0, length: 0);

            worksheetPage.NodeName = filter.NodeName;
            WorksheetGroupTotalExcelProfile worksheetProfile = new WorksheetGroupTotalExcelProfile();
            ExcelRequestModel excelRequestModel = new ExcelRequestModel
            {
                ExcelType = worksheetProfile.ReportEntity,
                ReportColumns = worksheetProfile.ReportColumns,
                SheetName = BuildSheetName(filter, WorksheetExcelType.WorksheetGroupTotal, filter.NodeName),
                ReportRows = result.CreateReportRows(worksheetProfile.ReportColumns),
                TotalSumRow = worksheetPage.CreateTotalSumRow(worksheetProfile.ReportColumns),
            };

            return excelWriter.GenerateExcel(excelRequestModel);
        }

        private List<TotalColumnDataModel> GetTotalColumns(TotalColumnFilterModel filter)
        {
            List<TotalColumnDataModel> result = new List<TotalColumnDataModel>();
            // A CompanyId of -1 reads reports for every company under the node; any other value
            // limits them to that company.
            var balanceReport = filter.CompanyId == -1 ? FindBalanceReports(filter.PeriodId, filter.TreeId, filter.NodeId) : FindBalanceReportsByCompany(filter.PeriodId, filter.TreeId, filter.NodeId, filter.CompanyId);

            if (!CollectionHelpers.HasItems(balanceReport))
            { return result; }

            // Each company returned by companyService for ReferencePeriodId gets at most one row.
            // That row is built from the company's reports with the node's AccountType and
            // JustConfirmed, and null rows are dropped.
            var childrenIds = balanceReport.Select(x => x.CompanyId).ToList();
            var children = companyService.GetByIdList<CompanyWithTypeSelectItem>(childrenIds, filter.ReferencePeriodId);

            var currentNode = treeService.GetNode(filter.NodeId, filter.PeriodId);
            filter.NodeName = currentNode.Name;
            foreach (var child in children)
            {
                // Value carries the company id and is matched against each report's CompanyId;
                // companies without a matching report are skipped.
                var balanceReportChild = balanceReport.Where(x => x.CompanyId == child.Value).ToList();

                if (CollectionHelpers.HasItems(balanceReportChild))
                {
                    var worksheetNodeModel = BuildTotalColumn(child, currentNode.AccountType, balanceReportChild, filter.JustConfirmed);
                    if (worksheetNodeModel != null)
                    {
                        result.Add(worksheetNodeModel);
                    }
                }
            }
            // The search filter runs only when a key is given, whereas BuildTrialColumns always
            // calls FilterTotalColumns.
            if (!string.IsNullOrEmpty(filter.SimpleSearchKey))
            {
                result = FilterTotalColumns(result, filter.SimpleSearchKey);
            }
            filter.AmountType = ResolveAmountType(filter.TreeId, filter.PeriodId, filter.AmountType);
            ScaleCompanyPartialAmounts(result, filter.AmountType);

            return result;
        }
        /// <summary>
        /// Scales to millions only when amountType is Milion and no row has AccountType Accounting,
        /// so a single Accounting row leaves the whole list in its original units. Math.Round
        /// without a MidpointRounding argument rounds halves to even: 2,500,000 becomes 2 and
        /// 3,500,000 becomes 4. Values change in place.
        /// </summary>
        private void ScaleCompanyPartialAmounts(List<WorksheetNodeModel> result, AmountType amountType)
        {
            if (result.Count > 0)
            {
                if (amountType == AmountType.Milion && !result.Any(x => x.AccountType == AccountType.Accounting))
                {
                    foreach (var item in result)
                    {
                        item.TotalCreditor = (item.TotalCreditor != 0) ? Math.Round((item.TotalCreditor / 1000000)) : 0;
                        item.TotalDebtor = (item.TotalDebtor != 0) ? Math.Round((item.TotalDebtor / 1000000)) : 0;
                        item.CreditorFlow = (item.CreditorFlow != 0) ? Math.Round((item.CreditorFlow / 1000000)) : 0;
                        item.DebtorFlow = (item.DebtorFlow != 0) ? Math.Round((item.DebtorFlow / 1000000)) : 0;
                        item.CreditorBalance = (item.CreditorBalance != 0) ? Math.Round((item.CreditorBalance / 1000000)) : 0;
                        item.DebtorBalance = (item.DebtorBalance != 0) ? Math.Round((item.DebtorBalance / 1000000)) : 0;
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the other overloads, any amount type except Rial triggers the division by
        /// 1,000,000, and four fields are scaled; a Creditor of 12,400,000 becomes 12.
        /// </summary>
        private void ScaleCompanyPartialAmounts(List<CompanyPartialWorksheetItem> result, AmountType amountType)
        {
            if (result.Count > 0)
            {
                if (amountType != AmountType.Rial)
                {
                    foreach (var item in result)
                    {
                        item.Creditor = (item.Creditor != 0) ? Math.Round((item.Creditor / 1000000)) : 0;
                        item.Debtor = (item.Debtor != 0) ? Math.Round((item.Debtor / 1000000)) : 0;
                        item.CreditorFlow = (item.CreditorFlow != 0) ? Math.Round((item.CreditorFlow / 1000000)) : 0;
                        item.DebtorFlow = (item.DebtorFlow != 0) ? Math.Round((item.DebtorFlow / 1000000)) : 0;
                    }
                }
            }
        }


        /// <summary>
        /// Only Milion scales, and only Creditor and Debtor change; a Debtor of 7,600,000 becomes
        /// 8. Empty lists and other amount types leave the rows as they are.
        /// </summary>
        private void ScaleCompanyPartialAmounts(List<TrialColumnDataModel> result, AmountType amountType)
        {
            if (result.Count > 0)
            {
                if (amountType == AmountType.Milion)
                {
                    foreach (var item in result)
                    {
                        item.Creditor = (item.Creditor != 0) ? Math.Round((item.Creditor / 1000000)) : 0;
                        item.Debtor = (item.Debtor != 0) ? Math.Round((item.Debtor / 1000000)) : 0;
                    }
                }
            }
        }
    }
}
