/*
 * Builds the Excel exports for the balance report's worksheet and trial-column views, and the
 * data-gathering helpers behind them. Each export first settles the amount type from the tree's
 * currency setting, then collects rows, scales amounts, filters and sorts them, names the sheet
 * and hands a model to excelWriter. The complex export reuses the node ids of the integrated
 * worksheet as the row order for every per-company sheet and for the group sheet, so all sheets
 * line up. Trial-column data comes either from a stored procedure, when a sheet search key is
 * given, or from group balance reports per company.
 */
using AutoMapper;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.FileIO.Excel;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.Security;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels.BalanceReport;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Domino.Utility.Extensions;

namespace Domino.ServiceLayer
{
    public partial class BalanceReportService : IBalanceReportService
    {
        /// <summary>
        /// Single-sheet worksheet export. The amount type is resolved before data is built because
        /// BuildWorksheetPage scales amounts with filter.AmountType. An empty report returns the
        /// shared empty-file error instead of a workbook.
        /// </summary>
        private Domino.ViewModels.ReturnModel<string> ExportWorksheetExcel(BalanceReportFilterModel filter)
        {
            // AmountType 

            filter.AmountType = ResolveAmountType(filter.TreeId, filter.PeriodId, filter.AmountType);

            // Get Data

            WorksheetPageModel reportsData = BuildWorksheetPage(filter);

            // Generate Excel

            if (reportsData == null)
                return CreateEmptyFileErrorResult();

            // Sheet name

            String sheetName = BuildSheetName(filter,
                                              WorksheetExcelType.WorksheetReport,
                                              filter.Level.ToString());

            // The file name from BuildSheetName is passed as the sheet name argument, so it
            // carries the random suffix and the .xlsx extension.
            return excelWriter.GenerateWorksheetExcel(reportsData, sheetName);
        }

        /// <summary>
        /// Multi-sheet export that combines the integrated worksheet, one partial sheet per
        /// consolidated company and a group sheet into one CategorizedWorksheetModel.
        /// </summary>
        private Domino.ViewModels.ReturnModel<string> ExportComplexWorksheetExcel(BalanceReportFilterModel filter)
        {
            // AmountType 

            filter.AmountType = ResolveAmountType(filter.TreeId, filter.PeriodId, filter.AmountType);

            // Get Data

            WorksheetPageModel reportIntegrated = BuildWorksheetPage(filter);

            // Generate Excel

            if (reportIntegrated == null)
                return CreateEmptyFileErrorResult();

            // These ids, in the sorted order of the integrated page, become the row order for the
            // company and group sheets, which rebuild their rows node by node in this order.
            List<int> involvedNodesId = reportIntegrated.List.Select(wn => wn.Id).ToList();

            // Companies with no values for these nodes are dropped, so this list can hold fewer
            // entries than the consolidated companies, or none.
            List<CompanyPartialWorksheet> reportsForCompanies = BuildCompanyPartialWorksheets(filter, involvedNodesId);

            CategorizedWorksheetModel reportsData = new CategorizedWorksheetModel
            {
                IntegratedBalanceReport = reportIntegrated,
                CompaniesBalanceReports = reportsForCompanies,
                GroupBalanceReport = BuildGroupBalanceReport(filter, involvedNodesId)
            };

            // Sheet name

            String sheetName = BuildSheetName(filter,
                                              WorksheetExcelType.ComplexWorksheetReport,
                                              filter.Level.ToString());

            // Unlike the company sheets, the group sheet is built even when it has no values; its
            // rows then hold zero amounts.
            return excelWriter.GenerateComplexWorksheetExcel(reportsData, sheetName);
        }

        /// <summary>
        /// Shared pipeline for the worksheet page: fetch nodes, scale amounts, filter by display
        /// type, sort, then page. The caller must already have resolved filter.AmountType.
        /// </summary>
        private Domino.ViewModels.WorksheetPageModel BuildWorksheetPage(BalanceReportFilterModel filter)
        {
            //
            //  return 'Null' when report is not available for company 
            //

            // Get Values

            List<WorksheetNodeModel> reportNodes = FetchNavigatedNodes(filter);

            // An empty or missing node list ends the pipeline with null, which both export methods
            // turn into the empty-file error.
            if (!CollectionHelpers.HasItems(reportNodes))
                return null;

            // Extra data

            ScaleCompanyPartialAmounts(reportNodes, filter.AmountType);

            // Filtering runs after scaling here, while the partial-sheet builders below filter
            // first and scale second.
            reportNodes = FilterCompanyPartialItems(reportNodes, filter.DisplayType);

            // Data Sort

            reportNodes = SortTotalColumns(reportNodes, filter.SortProperty, filter.SortDirection);

            // Pagination

            return PageTotalColumns(reportNodes, 0, 0);
        }

        /// <summary>
        /// Builds the output name from a fixed prefix per report kind plus the account level or
        /// node code. An unlisted worksheet type falls through the switch and returns an empty
        /// string.
        /// </summary>
        private String BuildSheetName(BalanceReportBaseFilter filter,
                                      WorksheetExcelType worksheetType,
                                      String accountLevel)
        {
            // Stays empty when no case below matches.
            String sheetName = String.Empty;

            // Only the first two cases add a random number and the .xlsx extension; the
            // trial-column cases return a bare name.
            switch (worksheetType)
            {
                // For example, with accountLevel "2" the result is the prefix, "-2", a random
                // number and ".xlsx".
                case WorksheetExcelType.WorksheetReport:
                    sheetName = "سربرگ-" + accountLevel;

                    // A company name is appended only for a single company; CompanyId -1 is the
                    // value that, elsewhere in this class, selects the all-companies path.
                    if (filter.CompanyType == CompanyType.Company &&
                        filter.CompanyId != -1)
                    {
                        // Looked up against the reference period, so the name shown is the one
                        // valid in that period.
                        string companyShortName = GetCompanyName(filter.CompanyId, filter.ReferencePeriodId);
                        sheetName = "سربرگ-" + accountLevel + "-" + companyShortName;
                    }

                    sheetName = sheetName.AddRandomNumberAtEnd() + ".xlsx";

                    break;

                // The complex export never adds a company name, because it covers every
                // consolidated company at once.
                case WorksheetExcelType.ComplexWorksheetReport:
                    sheetName = "سربرگ_چند_گانه-" + accountLevel;
                    sheetName = sheetName.AddRandomNumberAtEnd() + ".xlsx";
                    break;

                // The prefix chosen depends on CompanyType; only the Group branch appends
                // accountLevel.
                case WorksheetExcelType.WorkingSheetReport:
                    sheetName = (filter.CompanyType == CompanyType.Group)
                               ? "برگه_کاربرگ-" + accountLevel
                               : "برگه_کاربرگ_گروه";
                    break;

                case WorksheetExcelType.WorkingSheet_Columns_Report:
                    sheetName = "برگه_کاربرگ_ستون_ها-" + accountLevel;
                    break;

                case WorksheetExcelType.WorkingSheet_Subsidiary:
                    sheetName = "برگه_کاربرگ_زیر-مجموعه_ها-" + accountLevel;
                    break;

                case WorksheetExcelType.WorkingSheet_BalanceOnCard:
                    sheetName = "برگه_کاربرگ-" + accountLevel;
                    break;
            }
            return sheetName;
        }

        /// <summary>
        /// Forces AmountType.Total when the tree uses a single currency; otherwise keeps the
        /// requested type. Each caller writes the result back into its filter before scaling
        /// amounts.
        /// </summary>
        private AmountType ResolveAmountType(int treeId, int periodId, AmountType amountType)
        {
            // One tree lookup per call, so every export pays this round trip before any report
            // data is read.
            TreeViewModel tree = treeService.GetTree<TreeViewModel>(treeId, periodId);

            return (tree.CurrencyType != CurrencyType.OneCurrency) ? amountType : AmountType.Total;
        }

        /// <summary>
        /// Fetches balance values for all consolidated companies in one GetWorksheet call, then
        /// splits them by CompanyId and builds one partial sheet per company.
        /// </summary>
        private List<CompanyPartialWorksheet> BuildCompanyPartialWorksheets(BalanceReportFilterModel filter,
                                                                            List<int> involvedNodesId)
        {
            List<CompanyPartialWorksheet> reportsForCompanies = new List<CompanyPartialWorksheet>();

            // Get companies which are subjects for worksheet

            List<WorksheetPartialRequirement> companiesNeededParameters = GetPartialRequirements(filter.PeriodId, filter.ReferencePeriodId);

            // Get values

            List<int> companyIds = companiesNeededParameters.Select(c => c.CompanyId).ToList();

            // A single query covers every company and involved node, avoiding one call per
            // company.
            List<BalanceReportBasic> reportValues =
                GetWorksheet(filter.TreeId,
                             filter.PeriodId, 
                             involvedNodesId,
                             companyIds);

            // No values at all yields an empty list rather than null, so the categorized model
            // always has a list.
            if (!CollectionHelpers.HasItems(reportValues))
                return reportsForCompanies;

            // Build worksheet for every company

            foreach (var companyRequirement in companiesNeededParameters)
            {
                // Writes this company's slice onto the requirement object, which
                // BuildCompanyPartialWorksheet reads next.
                companyRequirement.BalanceReportValues =
                    reportValues.Where(rv => rv.CompanyId == companyRequirement.CompanyId)
                                .ToList();

                // Returns null when the slice is empty; those companies are skipped just below.
                CompanyPartialWorksheet complexWorksheetItem =
                    BuildCompanyPartialWorksheet(companyRequirement,
                                                 involvedNodesId,
                                                 filter.AmountType,
                                                 filter.DisplayType);

                if (complexWorksheetItem != null)
                    reportsForCompanies.Add(complexWorksheetItem);
            }

            return reportsForCompanies;
        }

        /// <summary>
        /// Builds the group's own sheet by querying GetWorksheet with the group id in place of a
        /// company id list.
        /// </summary>
        private CompanyPartialWorksheet BuildGroupBalanceReport(BalanceReportFilterModel filter,
                                                                List<int> involvedNodesId)
        {
            // Get values

            List<int> grouprIdList = new List<int> { filter.GroupId };
            // Node ids come from the integrated page, so group rows follow the same order as the
            // other sheets.
            List<BalanceReportBasic> balanceValues =
                GetWorksheet(filter.TreeId,
                             filter.PeriodId,
                             involvedNodesId,
                             grouprIdList);

            // considerSum is true here, so group rows carry only debit and credit flows; Creditor
            // and Debtor stay zero.
            List<CompanyPartialWorksheetItem> companyPartialWorksheetItem = BuildPartialWorksheetItems(balanceValues, involvedNodesId, true);

            // Filtering precedes scaling here, the reverse of BuildWorksheetPage.
            companyPartialWorksheetItem = FilterCompanyPartialItems(companyPartialWorksheetItem, filter.DisplayType);

            ScaleCompanyPartialAmounts(companyPartialWorksheetItem, filter.AmountType);

            // No empty check is done on the group values, so a group with no data still produces a
            // sheet of zero rows.
            CompanyPartialWorksheet complexWorksheetItem = BuildCompanyPartialWorksheet(companyPartialWorksheetItem);

            // The group id is resolved through the same company-name lookup used for single
            // companies.
            complexWorksheetItem.CompanyName = GetCompanyName(filter.GroupId, filter.ReferencePeriodId);

            return complexWorksheetItem;
        }

        /// <summary>
        /// Lists the companies consolidated into the period, with their company period id, company
        /// id, name and type, as input for the per-company sheets.
        /// </summary>
        private List<WorksheetPartialRequirement> GetPartialRequirements(Int32 periodId, Int32 referencePeriodId)
        {
            // Each consolidated period links a company to its own company period.
            var consolidatedPeriods = periodService.GetConsolidatedPeriods(periodId);

            List<int> companyPeriodIdList = consolidatedPeriods.Select(x => x.CompanyPeriodId)
                                                                .ToList();

            // Names and types are fetched in one batch call, then matched per company in the loop.
            List<CompanyWithTypeSelectItem> companies =
                companyService.GetByIdList<CompanyWithTypeSelectItem>(companyPeriodIdList,
                                                                      referencePeriodId);

            List<WorksheetPartialRequirement> prerequisites = new List<WorksheetPartialRequirement>();

            foreach (var companyPeriod in consolidatedPeriods)
            {
                // A company missing from the lookup still gets an entry, with a null CompanyName
                // and the default CompanyType.
                prerequisites.Add(
                    new WorksheetPartialRequirement
                    {
                        PeriodId = companyPeriod.CompanyPeriodId,
                        CompanyId = companyPeriod.CompanyId,
                        CompanyName = companies.FirstOrDefault((cwt) => cwt.Value == companyPeriod.CompanyId)?.Text,
                        CompanyType = companies.FirstOrDefault((cwt) => cwt.Value == companyPeriod.CompanyId)?.CompanyType ?? default(CompanyType)
                    });

            }

            return prerequisites;
        }

        /// <summary>
        /// Turns one company's balance values into a named partial sheet, or null when it has no
        /// values, so the caller can skip it.
        /// </summary>
        private CompanyPartialWorksheet BuildCompanyPartialWorksheet(WorksheetPartialRequirement companyParameters,
                                                                     List<int> balanceSheetNodesOrder,
                                                                     AmountType amountType,
                                                                     DisplayType displayType)
        {
            if (!CollectionHelpers.HasItems(companyParameters.BalanceReportValues))
                return null;

            // considerSum is false, so each row also gets a net Creditor or Debtor balance
            // alongside its flows.
            var data = BuildPartialWorksheetItems(companyParameters.BalanceReportValues, balanceSheetNodesOrder, false);
            data = FilterCompanyPartialItems(data, displayType);
            ScaleCompanyPartialAmounts(data, amountType);

            var complexWorksheetItem = BuildCompanyPartialWorksheet(data);
            complexWorksheetItem.CompanyName = companyParameters.CompanyName;
            return complexWorksheetItem;
        }

        /// <summary>
        /// Produces exactly one row per id in balanceSheetNodesOrder, in that order, summing all
        /// matching values; a node with no values gets a row of zeros.
        /// </summary>
        private List<CompanyPartialWorksheetItem> BuildPartialWorksheetItems(List<BalanceReportBasic> balanceValues,
                                                                             List<int> balanceSheetNodesOrder,
                                                                             Boolean considerSum = false)
        {
            List<CompanyPartialWorksheetItem> partialWorksheetItemList = new List<CompanyPartialWorksheetItem>();

            foreach (var nodeId in balanceSheetNodesOrder)
            {
                // Linear scan of all values for each node, so the cost grows with nodes times
                // values.
                List<BalanceReportBasic> sectionValues = balanceValues.Where(bv => bv.NodeId == nodeId).ToList();

                CompanyPartialWorksheetItem complexWorksheetItem = new CompanyPartialWorksheetItem
                {
                    Id = nodeId,
                    Creditor = 0,
                    Debtor = 0,
                    CreditorFlow = sectionValues.Sum(s => s.Creditors()),
                    DebtorFlow = sectionValues.Sum(s => s.Debtors())
                };

                // With considerSum true only flows are filled and both balances stay zero.
                if (!considerSum)
                {
                    // Net balance is credits minus debits. Example: credits 500 and debits 200
                    // give 300, so Creditor is 300 and Debtor 0; credits 100 and debits 400 give
                    // -300, so Creditor is 0 and Debtor 300. A zero balance leaves both at 0.
                    decimal balance = sectionValues.Sum(s => s.Creditors()) - sectionValues.Sum(s => s.Debtors());
                    complexWorksheetItem.Creditor = balance > 0 ? balance : 0;
                    complexWorksheetItem.Debtor = balance < 0 ? Math.Abs(balance) : 0;
                }

                partialWorksheetItemList.Add(complexWorksheetItem);
            }

            return partialWorksheetItemList;
        }

        /// <summary>
        /// Collects the balance data rows mapped to a node. A balance sheet node uses only its own
        /// mappings; any other node uses mappings on itself and all its descendants.
        /// </summary>
        private List<DomainClasses.BalanceData> GetBalanceDataList(TrialColumnFilterModel filter)
        {
            // Node

            NodeViewModel node = treeService.GetNode(filter.NodeId, filter.PeriodId);

            // Mapping Code

            List<Mapping> mappings = new List<Mapping>();
            // Ids of balance data rows reached through the mappings' codes; duplicates are
            // harmless because they are only used in a Contains test.
            List<int> mappingCode = new List<int>();

            if (node.NodeType == NodeType.BalanceSheetNode)
            {
                mappings = mappingService.GetMappingsOnNode(filter.TreeId,
                                                            filter.BalanceSheetId,
                                                            filter.PeriodId,
                                                            filter.NodeId);
                // Returns null, not an empty list, when a balance sheet node has no mappings;
                // callers must handle both results.
                if (mappings.Count <= 0)
                    return null;

                mappingCode = mappings.SelectMany(m => m.MappingCodes).Select(mc => mc.BalanceDataId).ToList();
            }
            else
            {
                // The node itself is added, so mappings placed directly on a parent node are
                // included too.
                var nodeIdList = treeService.GetNodeDescendentIdList(filter.NodeId, filter.PeriodId, true);
                nodeIdList.Add(filter.NodeId);

                mappings = mappingService.GetAllMappingsOnNodes(filter.TreeId,
                                                                filter.PeriodId,
                                                                filter.BalanceSheetId,
                                                                nodeIdList);

                // Mappings are filtered again by node id, keeping only those on the node or its
                // descendants.
                mappingCode = mappings
                    .Where(m => nodeIdList.Contains(m.NodeId))
                    .SelectMany(m => m.MappingCodes).Select(mc => mc.BalanceDataId).ToList();
            }

            // Get Values

            var balanceData = balanceDataSet.Where((bd) => mappingCode.Contains(bd.Id)).ToList();

            // An empty mapping code list yields an empty result here, not null.
            return balanceData;
        }

        /// <summary>
        /// Chooses the source by search key, applies the simple search, then resolves the amount
        /// type and scales amounts.
        /// </summary>
        private List<TrialColumnDataModel> GetTrialColumnData(TrialColumnFilterModel filter)
        {
            // A whitespace-only sheet search key counts as absent and falls back to the group
            // reports.
            List<TrialColumnDataModel> filteredList = (!String.IsNullOrWhiteSpace(filter.SheetSearchKey))
                ? GetTrialColumnsByProcedure(filter)
                : GetTrialColumnsByGroupReports(filter);

            // Simple search

            if(!String.IsNullOrEmpty(filter.SimpleSearchKey))
                 filteredList = FilterTotalColumns(filteredList, filter.SimpleSearchKey);

            // Currency Type

            filter.AmountType = ResolveAmountType(filter.TreeId, filter.PeriodId, filter.AmountType);

            // Scaling runs last, after search filtering, so matching uses the unscaled values.
            ScaleCompanyPartialAmounts(filteredList, filter.AmountType);
            return filteredList;
        }

        /// <summary>
        /// Runs the worksheet-node filter procedure with the search converted by SearchingModel
        /// into either a LIKE pattern or a plain key.
        /// </summary>
        private List<TrialColumnDataModel> GetTrialColumnsByProcedure(TrialColumnFilterModel filter)
        {
            var searchingModel = new SearchingModel { SearchKey = filter.SheetSearchKey };
            // Any company type other than Company passes 0, which disables the company filter in
            // the procedure input.
            var companyId = filter.CompanyType == CompanyType.Company ? filter.CompanyId : 0;

            // The procedure returns the trial columns directly; no further per-company assembly is
            // done here.
            return unitOfWork.CallProcedure<TrialColumnDataModel>(
                                    Domino.DataLayer.Constants.SqlStoreProcedures.SpFilterWorksheetNodes,
                                    new SpFilterWorksheetNodesInput
                                    {
                                        TreeId = filter.TreeId,
                                        NodeId = filter.NodeId,
                                        PeriodId = filter.PeriodId,
                                        FilterCompanyId = companyId,
                                        SheetSearchKey = (searchingModel.IsPatternSearch) ? searchingModel.LikePattern : searchingModel.SimpleSearchKey,
                                        SheetPatternSearch = searchingModel.IsPatternSearch,
                                        MappedNodeId = filter.MappedNodeId,
                                        OutputType = filter.InfoType
                                    }).ToList();
        }

        /// <summary>
        /// Builds one trial column per company from group balance reports, optionally dropping
        /// companies with no activity on the node.
        /// </summary>
        private List<TrialColumnDataModel> GetTrialColumnsByGroupReports(TrialColumnFilterModel filter)
        {
            // Returned empty when no reports are found.
            List<TrialColumnDataModel> filteredList = new List<TrialColumnDataModel>();

            // CompanyId -1 reads reports for every company on the node; any other value reads only
            // that company.
            List<GroupBalanceReport> groupBalanceReportList = (filter.CompanyId == -1) ?
                FindBalanceReports(filter.PeriodId, filter.TreeId, filter.NodeId) :
                FindBalanceReportsByCompany(filter.PeriodId, filter.TreeId, filter.NodeId, filter.CompanyId);

            // HasItems guards both empty and missing report lists.
            if (!CollectionHelpers.HasItems(groupBalanceReportList))
                return filteredList;

            // Filtering

            List<int> involvedCompanies = groupBalanceReportList.Where((gbr) => 
                                         (filter.CompanyId == -1 &&
                                          filter.DisplayCompaniesOption == DisplayCompaniesOption.NodeRelatedCompanies) ?
                                          (gbr.Creditors() != 0 || gbr.Debtors() != 0 || gbr.ConfirmedCreditorFlow != 0 || gbr.ConfirmedDebtorFlow != 0) : true)
                                        .Select((gbr) => gbr.CompanyId)
                                        .ToList(); 

            // Companies unknown to the service are absent here and so get no column.
            List<CompanyWithTypeSelectItem> companies = 
                companyService.GetByIdList<CompanyWithTypeSelectItem>(involvedCompanies,
                                                                      filter.ReferencePeriodId);

            foreach (var currentCompany in companies)
            {
                // A null result means no column could be built for that company, and it is
                // skipped.
                TrialColumnDataModel trialColumnBase = BuildTrialColumnForGroup(currentCompany, groupBalanceReportList);

                if (trialColumnBase != null)
                    filteredList.Add(trialColumnBase);
            }

            return filteredList;
        }

        /// <summary>
        /// Trial-column export: collect rows, sort, flag decimal formatting, pick the Excel profile
        /// by company type, then build rows and a total row for the writer.
        /// </summary>
        private Domino.ViewModels.ReturnModel<string> ExportTrialColumnExcel(TrialColumnFilterModel filter)
        {
            // Get Data

            List<TrialColumnDataModel> dataList = (filter.CompanyType == CompanyType.Group) ?
                GetTrialColumnsByGroupReports(filter) :
                GetTrialColumnData(filter);

            // Sort

            dataList = SortTotalColumns(dataList, 
                                        filter.SortProperty, 
                                        filter.SortDirection);
            // Set on every row so the writer formats numbers with thousands separators.
            dataList.ForEach(td => td.DecimalWithSeparator = true);

            //
            // Excel
            //

            // Report Profle
            var pageData = PageTotalColumns(dataList, 0, 0);
            // The page model supplies the total row, so it needs the same flag as the rows.
            pageData.DecimalWithSeparator = true;

            ReportEntity reportEntity;

            List<ReportColumn> reportColumns;

            String sheetName = BuildSheetName(filter,
                                              WorksheetExcelType.WorkingSheetReport,
                                              filter.NodeCode);
            // The profile fixes both the columns and the report entity; rows and the total row are
            // built from these same columns so they match.
            if (filter.CompanyType == CompanyType.Company)
            {
                WorksheetGroupTrialExcelProfile worksheetGroupTrialExcelProfile = new WorksheetGroupTrialExcelProfile();

                reportColumns = worksheetGroupTrialExcelProfile.ReportColumns;
                reportEntity = worksheetGroupTrialExcelProfile.ReportEntity;
            }
            else
            {
                WorksheetCompanyTrialExcelProfile worksheetGroupTrialExcelProfile = new WorksheetCompanyTrialExcelProfile();
                reportColumns = worksheetGroupTrialExcelProfile.ReportColumns;
                reportEntity = worksheetGroupTrialExcelProfile.ReportEntity;
            }

            // Prepare Excel Model

            var excelModel = new ExcelRequestModel
            {
                ExcelType = reportEntity,
                SheetName = sheetName,
                ReportColumns = reportColumns,
                ReportRows = dataList.CreateReportRows(reportColumns),
                TotalSumRow = pageData.CreateTotalSumRow(reportColumns)
            };

            // Rows come from dataList, while the total row comes from the paged model built from
            // the same list.
            return excelWriter.GenerateExcel(excelModel);
        }
    }
}
