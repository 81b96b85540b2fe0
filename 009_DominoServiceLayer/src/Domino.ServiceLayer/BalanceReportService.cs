/*
 * Serves balance-sheet worksheet, trial-column, total-in-group and single-leaf balance queries
 * over a tree of account nodes in one period, and routes worksheet Excel exports by type. FilterBy
 * runs a fixed pipeline: nodes come from a stored procedure, get their display paths built level
 * by level, then have their company-partial amounts scaled and filtered, and are sorted,
 * optionally turned into branches, paged, and finally built into the partial worksheet. The
 * balance helpers read company-level BalanceReport rows or group-level GroupBalanceReport rows,
 * depending on company type. They write summed totals and a creditor/debtor balance split onto the
 * node models. Entity sets are taken once from the shared unit of work in the constructor and
 * reused by every query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using AutoMapper;
using Dm = Domino.DomainClasses;
using Domino.DataLayer.Contracts;
using Domino.FileIO.Excel;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Vm = Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Patterns;

namespace Domino.ServiceLayer
{
    public partial class BalanceReportService : IBalanceReportService
    {

        #region Properties

        private readonly IMapper            mapper;
        private readonly IUnitOfWork        unitOfWork;
        /// <summary>
        /// Entity sets resolved from the unit of work in the constructor, so all queries through
        /// them share that unit of work.
        /// </summary>
        private readonly IDbSet<Dm.BalanceReport>               BalanceReports;
        private readonly IDbSet<Dm.GroupBalanceReport>          groupBalanceReports;
        private readonly IDbSet<Dm.BalanceData>                 balanceDataSet;
        private readonly IDbSet<Dm.ConsolidatedPeriod>          ConsolidatedPeriods;
        private readonly ITreeService              treeService;
        private readonly IMappingService           mappingService;
        private readonly IPeriodService            periodService;
        private readonly ICompanyService           companyService;
        private readonly IExcelWriter              excelWriter;

        #endregion

        #region constructor

        public BalanceReportService(IMapper mapper, IUnitOfWork uow, IMappingService mappingService, ITreeService treeService, IPeriodService periodService, IExcelWriter excelWriter, ICompanyService companyService)
        {
            this.unitOfWork             = uow;
            this.mapper                 = mapper;
            this.BalanceReports         = unitOfWork.Set<Dm.BalanceReport>();
            this.groupBalanceReports    = unitOfWork.Set<Dm.GroupBalanceReport>();
            this.balanceDataSet         = unitOfWork.Set<Dm.BalanceData>();
            this.ConsolidatedPeriods    = unitOfWork.Set<Dm.ConsolidatedPeriod>();
            this.treeService            = treeService;
            this.mappingService         = mappingService;
            this.periodService          = periodService;
            this.excelWriter            = excelWriter;
            this.companyService         = companyService;
        }
        #endregion

        #region Balance Sheet

        /// <summary>
        /// Each step works on the list returned by the step before it. Paging comes after sorting
        /// and branch generation, so page boundaries follow the final order.
        /// BuildCompanyPartialWorksheet runs only on the rows of the returned page.
        /// </summary>
        public Vm.WorksheetPageModel FilterBy(Vm.BalanceReportFilterModel model)
        {
            var balanceReportList = FetchNavigatedNodes(model);

            ScaleCompanyPartialAmounts(balanceReportList, model.AmountType);

            balanceReportList = FilterCompanyPartialItems(balanceReportList, model.DisplayType);

            balanceReportList = SortTotalColumns(balanceReportList, model.SortProperty, model.SortDirection);

            // Branches are generated only for the Normal view; other views are paged as a flat
            // sorted list.
            if (model.WorksheetView == WorksheetView.Normal)
                balanceReportList = balanceReportList.GenerateBranches();

            var balanceReportPageModel = PageTotalColumns(balanceReportList, model.PageNumber, model.PageSize);

            BuildCompanyPartialWorksheet(balanceReportPageModel.List);

            return balanceReportPageModel;
        }

        public Vm.ReturnModel<string> GetWorksheetExcel(Vm.ExcelGenerateModel model)
        {
            // Both complete-worksheet exports share ForWorksheetCompleteReport, and all three
            // trial-column exports share ForWorksheetTrialColumnReport. Any unlisted type gets an
            // empty ReturnModel rather than an exception.
            switch (model.ForWorksheetType().Type)
            {
                case WorksheetExcelType.Worksheet:
                    return ExportWorksheetExcel(model.ForWorksheetCompleteReport());
                case WorksheetExcelType.WorksheetSubComp:
                    return ExportComplexWorksheetExcel(model.ForWorksheetCompleteReport());
                case WorksheetExcelType.TrialColumn:
                    return ExportTrialColumnExcel(model.ForWorksheetTrialColumnReport());
                case WorksheetExcelType.TotalColumn:
                    return ExportTotalColumnsExcel(model.ForWorksheetTotalColumnReport());
                case WorksheetExcelType.TrialColumnDetail:
                    return ExportTrialColumnsExcel(model.ForWorksheetTrialColumnReport());
                case WorksheetExcelType.TrialColumnDetailSubComp:
                    return ExportSortedTrialColumnsExcel(model.ForWorksheetTrialColumnReport());
                default:
                    return new Vm.ReturnModel<string>();
            }
        }
        #endregion

        #region Trial Column

        public Vm.TrialColumnPageModel TrialColumn(Vm.TrialColumnFilterModel model)
        {
            var trialColumnPageModel = new Vm.TrialColumnPageModel();

            // DifferentComp reads trial columns through the group-report path; every other company
            // type uses GetTrialColumnData.
            var trialColumnList = model.CompanyType == CompanyType.DifferentComp ? GetTrialColumnsByGroupReports(model) : GetTrialColumnData(model);

            // A null or empty result returns an empty page model without sorting or paging.
            if (trialColumnList == null || !trialColumnList.Any())
                return trialColumnPageModel;

            trialColumnList = SortTotalColumns(trialColumnList, model.SortProperty, model.SortDirection);

            trialColumnPageModel = PageTotalColumns(trialColumnList, model.PageNumber, model.PageSize);

            return trialColumnPageModel;
        }

        public Vm.TrialColumnPageModel FindMappedNodesToSelectedNode(Vm.TrialColumnFilterModel model)
        {
            // Unlike TrialColumn, the mapped-node list is paged in the order BuildTrialColumns
            // returns it, with no sorting step.
            var trialColumnList = BuildTrialColumns(model);

            var trialColumnPageModel = PageTotalColumns(trialColumnList, model.PageNumber, model.PageSize);

            return trialColumnPageModel;
        }
        #endregion

        #region Total in group

        public Vm.TotalColumnPageModel TotalColumnForGroup(Vm.TotalColumnFilterModel model)
        {
            var totalInGroupList = GetTotalColumns(model);

            // An empty result returns a fresh model, so NodeName stays unset and treeService is
            // not called.
            if (!totalInGroupList.Any())
                return new Vm.TotalColumnPageModel();

            totalInGroupList = SortTotalColumns(totalInGroupList, model.SortProperty, model.SortDirection);

            var balanceReportPageModel = PageTotalColumns(totalInGroupList, model.PageNumber, model.PageSize);

            // The node name is looked up only after paging and is dereferenced directly, so
            // GetNode must find the node for this period.
            balanceReportPageModel.NodeName = treeService.GetNode(model.NodeId, model.PeriodId).Name;
            return balanceReportPageModel;
        }
        #endregion

        #region Leaf BalanceReport Result
        public Vm.LeafMappingDataModel BalanceResultForLeaf(Vm.LeafMappingFilterModel model)
        {
            var node = treeService.GetNode(model.NodeId, model.PeriodId);
            var nodeModel = mapper.Map<Vm.LeafMappingDataModel>(node);
            decimal balance = default(decimal);
            var balanceReportList = GetLeafBalanceReports(model);

            // Debtor accounts take total debtors minus total creditors; other account types take
            // the reverse. For example, debtors 500 and creditors 200 give 300 on a debtor node
            // and -300 on a creditor node. With no reports, the balance stays 0.
            if (balanceReportList.Any())
                balance = node.AccountType == AccountType.Debtor
                    ? (balanceReportList.Sum(b => b.Debtors()) - balanceReportList.Sum(b => b.Creditors()))
                    : (balanceReportList.Sum(b => b.Creditors()) - balanceReportList.Sum(b => b.Debtors()));

            nodeModel.Balance = balance.DecimalToShowFormat().ToString();
            return nodeModel;
        }



        #endregion


        #region Private methods

        /// <summary>
        /// With no navigation direction, a non-zero NodeId fetches one level below that node, and
        /// otherwise the requested level is fetched from the tree. With a direction and a non-zero
        /// NodeId, Up fetches one level below NodeId and any other direction goes through
        /// GetWorksheetListFilterByParentNodeId. A zero NodeId always falls back to the
        /// tree-and-level fetch.
        /// </summary>
        private List<Vm.WorksheetNodeModel> FetchNavigatedNodes(Vm.BalanceReportFilterModel filterModel)
        {
            var worksheetList = new List<Vm.WorksheetNodeModel>();

            if (filterModel.NavigationDirection == ChangePriorityDirection.NoDirection)
                worksheetList = filterModel.NodeId != Constants.ZeroEntityId ? FetchWorksheetNodes(filterModel, 1, filterModel.NodeId) : FetchWorksheetNodes(filterModel, filterModel.Level, filterModel.TreeId);

            else
                worksheetList = filterModel.NodeId != Constants.ZeroEntityId ? filterModel.NavigationDirection == ChangePriorityDirection.Up ? FetchWorksheetNodes(filterModel, 1, filterModel.NodeId) : GetWorksheetListFilterByParentNodeId(filterModel) : FetchWorksheetNodes(filterModel, filterModel.Level, filterModel.TreeId);

            return worksheetList;

        }

        /// <summary>
        /// The third argument is sent as MasterNodeId, while TreeId always comes from the filter,
        /// so callers pass either the tree id or a node id here.
        /// </summary>
        private List<Vm.WorksheetNodeModel> FetchWorksheetNodes(Vm.BalanceReportFilterModel filterModel, int level, int treeId)
        {

            Vm.SearchingModel tableSearch = BuildSearchModel(filterModel);
            Vm.SearchingModel sheetSearch = new Vm.SearchingModel() { SearchKey = filterModel.SheetSearchKey ?? string.Empty };

            // For a group, the procedure's CompanyId is the group and the chosen company becomes
            // the sheet filter; for any other type, the company itself is queried and the sheet
            // company filter is zero.
            var companyId = filterModel.CompanyType == CompanyType.Group ? filterModel.GroupId : filterModel.CompanyId;
            var sheetCompanyId = filterModel.CompanyType == CompanyType.Group ? filterModel.CompanyId : Constants.ZeroEntityId;

            // Pattern searches send the LIKE pattern, and plain searches send the simple key.
            // SearchCodeOnly and SearchNameOnly are always opposites: a pattern or an
            // integer-looking key searches codes, and anything else searches names.
            var inputModel = new SpGetWorksheetNodesInput
            {
                TreeId = filterModel.TreeId,
                PeriodId = filterModel.PeriodId,
                MasterNodeId = treeId,
                Level = level,
                CompanyId = companyId,
                CompanyType = filterModel.CompanyType,
                SearchKey = tableSearch.IsPatternSearch ? tableSearch.LikePattern : tableSearch.SimpleSearchKey,
                FilterFileId = filterModel.BalanceSheetId,
                FilterCompanyId = sheetCompanyId,
                JustConfirmed = filterModel.JustConfirmed,
                NodeIdList = filterModel.NodeIdList.Select(ni => new DbIdListModel { Id = ni }).ToList(),
                PatternSearch = tableSearch.IsPatternSearch,
                SearchCodeOnly = tableSearch.IsPatternSearch || RegexHandler.IsMatch(tableSearch.SimpleSearchKey, GeneralPatterns.IntNumberPattern, false),
                SearchNameOnly = !tableSearch.IsPatternSearch && !RegexHandler.IsMatch(tableSearch.SimpleSearchKey, GeneralPatterns.IntNumberPattern, false),
                SheetSearchKey = sheetSearch.IsPatternSearch ? sheetSearch.LikePattern : sheetSearch.SimpleSearchKey,
                SheetPatternSearch = sheetSearch.IsPatternSearch,
                ViewType = filterModel.WorksheetView
            };

            // The procedure result is materialized before paths are set, because SetNodePaths
            // edits these same objects in place.
            var worksheetList = unitOfWork.CallProcedure<Vm.WorksheetNodeModel>(Domino.DataLayer.Constants.SqlStoreProcedures.SpGetWorksheetNodes, inputModel).ToList();

            // Paths are built only for a non-empty list, since SetNodePaths calls Min and Max over
            // the levels, which throw on an empty sequence.
            if (worksheetList.Any())
                SetNodePaths(worksheetList, filterModel.PeriodId);

            return worksheetList;
        }



        /// <summary>
        /// Level 0 with an explicit node id list disables the table search and also clears
        /// TableSearchKey on the caller's filter model as a side effect.
        /// </summary>
        private Vm.SearchingModel BuildSearchModel(Vm.BalanceReportFilterModel filterModel)
        {
            var tableSearch = new Vm.SearchingModel();
            if (filterModel.Level == 0 && filterModel.NodeIdList.Any())
            {
                filterModel.TableSearchKey = string.Empty;
                return tableSearch;
            }

            // && binds tighter than ||, so this reads as (NodeId is zero and TableSearchKey is
            // non-blank) or SearchKey is non-blank. TableSearchKey wins whenever it is non-null,
            // and SearchKey is used only when TableSearchKey is null.
            if (filterModel.NodeId == 0 && !string.IsNullOrWhiteSpace(filterModel.TableSearchKey) || !string.IsNullOrWhiteSpace(filterModel.SearchKey))
                tableSearch.SearchKey = filterModel.TableSearchKey ?? filterModel.SearchKey;
            return tableSearch;
        }


        /// <summary>
        /// Fetched nodes whose parent is not in the list act as roots and get their full path from
        /// treeService. All other nodes extend their parent's path, processed from the lowest level
        /// upward so each parent's path is set before its children read it.
        /// </summary>
        private void SetNodePaths(List<Vm.WorksheetNodeModel> worksheetList, int periodId)
        {
            // get parent nodes
            var parentNodeIdList = worksheetList.Select(p => p.Id).ToList();

            // A null ParentId is compared as 0, so top-level nodes count as roots unless some
            // fetched node has Id 0.
            var nodeAccounts = worksheetList.Where(n => !parentNodeIdList.Contains(n.ParentId ?? 0)).ToList();


            var nodeIds = nodeAccounts.Select(m => m.Id).ToList();
            var treeStructureInfo = treeService.GetPathOfNodes(nodeIds, false, periodId);


            nodeAccounts.ForEach(account =>
            {
                // Uses the service's Path, falling back to Name. If treeService returns no entry
                // for the node, the path stays null here.
                account.Path = treeStructureInfo.Where(tm => tm.Id == account.Id)
                                         .Select(ma => ma.Path ?? ma.Name)
                                         .FirstOrDefault();
            });

            var minLevel = worksheetList.Min(l => l.Level);
            var maxLevel = worksheetList.Max(l => l.Level);

            //Loop for levels
            for (int level = minLevel; level <= maxLevel; level++)
            {
                //Loop for nodes in every level
                foreach (var node in worksheetList.Where(m => m.Level == level).ToList())
                {
                    var parentNode = worksheetList.FirstOrDefault(p => p.Id == node.ParentId);
                    // For example, a parent path "A" gives the child path "A" + PathSplitter +
                    // "B". A root keeps its service path, or becomes PathSplitter + its own name
                    // if it has none, and its PathParent is empty.
                    node.Path = parentNode != null ? parentNode.Path + Constants.PathSplitter + node.Name : node.Path ?? Constants.PathSplitter + node.Name;
                    node.PathParent = parentNode?.Path ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// DifferentComp reads per-file company balance reports; every other company type reads
        /// group balance reports.
        /// </summary>
        private void AssignBalancesByCompanyType(Vm.WorksheetNodeModel parent, List<Vm.WorksheetNodeModel> children, Vm.BalanceReportFilterModel model)
        {
            if (model.CompanyType == CompanyType.DifferentComp)
                AssignCompanyBalances(parent, children, model);
            else
                AssignGroupBalances(parent, children, model);
        }

        /// <summary>
        /// A CompanyId of -1 reads reports for all companies; any other value restricts them to
        /// that company. With no children, only the parent's reports are loaded; otherwise, one
        /// query covers the parent and all children.
        /// </summary>
        private void AssignGroupBalances(Vm.WorksheetNodeModel parent, List<Vm.WorksheetNodeModel> children, Vm.BalanceReportFilterModel model)
        {
            var balanceReportList = new List<Dm.GroupBalanceReport>();
            if (!children.Any())
            {
                balanceReportList = model.CompanyId == -1 ? FindBalanceReports(model.PeriodId, model.TreeId, parent.Id).ToList()
                                     : FindBalanceReportsByCompany(model.PeriodId, model.TreeId, parent.Id, model.CompanyId).ToList();
            }
            else
            {
                var nodeIdlist = new List<int>() { parent.Id };
                nodeIdlist.AddRange(children.Select(c => c.Id));

                balanceReportList = model.CompanyId == -1
                                             ? FindBalanceReportsByNodes(model.PeriodId, model.TreeId, nodeIdlist.ToList()).ToList()
                                             : GetBalanceReportDataForSpecificCompany(model.PeriodId, model.TreeId, model.CompanyId, nodeIdlist.ToList()).ToList();
            }

            if (balanceReportList.Count < default(int))
                return;

            // Each node gets only the sums of rows whose NodeId equals its own Id; children's
            // amounts are not added into the parent here.
            SetGroupBalanceTotals(parent, balanceReportList, model.JustConfirmed);

            children.ForEach(nodeChild =>
            {
                SetGroupBalanceTotals(nodeChild, balanceReportList, model.JustConfirmed);
            });
        }

        /// <summary>
        /// TotalCreditor and TotalDebtor always use the unconfirmed totals, while flows and the
        /// balance switch to their confirmed columns when justConfirmed is set. For example,
        /// creditor flow 100 and debtor flow 250 give a balance of -150, so DebtorBalance is 150
        /// and CreditorBalance is 0.
        /// </summary>
        private void SetGroupBalanceTotals(Vm.WorksheetNodeModel parent, List<Dm.GroupBalanceReport> balanceReportList, bool justConfirmed)
        {
            var listOfChildren = balanceReportList.Where(n => n.NodeId == parent.Id).ToList();
            parent.TotalCreditor = listOfChildren.Sum(c => c.TotalCreditor);
            parent.TotalDebtor = listOfChildren.Sum(d => d.TotalDebtor);
            parent.CreditorFlow = justConfirmed ? listOfChildren.Sum(c => c.ConfirmedCreditorFlow) : listOfChildren.Sum(c => c.CreditorFlow);
            parent.DebtorFlow = justConfirmed ? listOfChildren.Sum(c => c.ConfirmedDebtorFlow) : listOfChildren.Sum(c => c.DebtorFlow);
            decimal balance = justConfirmed ? (listOfChildren.Sum(c => c.ConfirmedCreditorFlow) - listOfChildren.Sum(c => c.ConfirmedDebtorFlow)) : (listOfChildren.Sum(c => c.CreditorFlow) - listOfChildren.Sum(c => c.DebtorFlow));

            parent.CreditorBalance = balance > 0 ? balance : 0;
            parent.DebtorBalance = balance < 0 ? Math.Abs(balance) : 0;
        }



        /// <summary>
        /// The file list always contains -1. It adds the selected balance sheet, or, when no sheet
        /// is selected (-1), every file mapped to the tree in this period.
        /// </summary>
        private void AssignCompanyBalances(Vm.WorksheetNodeModel parent, List<Vm.WorksheetNodeModel> children, Vm.BalanceReportFilterModel model)
        {
            var effectedFile = new List<int>() { -1 };

            if (model.BalanceSheetId != -1)
                effectedFile.Add(model.BalanceSheetId);
            else
            {
                var files = mappingService.GetEffectedFilesForTree(model.TreeId, model.PeriodId);
                if (files.Any())
                    effectedFile.AddRange(files);
            }

            var balanceReportList = new List<Dm.BalanceReport>();
            if (!children.Any())
            {
                balanceReportList = GetBalanceSheetDetail(model.PeriodId, model.TreeId, parent.Id, effectedFile).ToList();
            }
            else
            {
                var nodeIdlist = new List<int>() { parent.Id };
                nodeIdlist.AddRange(children.Select(c => c.Id));

                balanceReportList = GetBalanceSheetDetailForList(model.PeriodId, model.TreeId, nodeIdlist.ToList(), effectedFile).ToList();
            }

            if (balanceReportList.Count < default(int))
                return;

            SetBalanceTotals(parent, balanceReportList);
            children.ForEach(nodeChild =>
            {
                SetBalanceTotals(nodeChild, balanceReportList);
            });
        }

        /// <summary>
        /// The balance comes from the Creditors() and Debtors() values of the matching rows rather
        /// than from the flow columns. A positive balance goes to CreditorBalance, a negative one
        /// goes to DebtorBalance as its absolute value, and zero leaves both at 0.
        /// </summary>
        private void SetBalanceTotals(Vm.WorksheetNodeModel parent, List<Dm.BalanceReport> trialBalanceGroup)
        {
            var listOfChildren = trialBalanceGroup.Where(n => n.NodeId == parent.Id).ToList();
            parent.TotalCreditor = listOfChildren.Sum(c => c.TotalCreditor);
            parent.TotalDebtor = listOfChildren.Sum(d => d.TotalDebtor);
            parent.CreditorFlow = listOfChildren.Sum(c => c.CreditorFlow);
            parent.DebtorFlow = listOfChildren.Sum(d => d.DebtorFlow);
            var balance = listOfChildren.Sum(c => c.Creditors()) - listOfChildren.Sum(d => d.Debtors());

            parent.CreditorBalance = balance > 0 ? balance : 0;
            parent.DebtorBalance = balance < 0 ? Math.Abs(balance) : 0;
        }
        #endregion
    }
}
