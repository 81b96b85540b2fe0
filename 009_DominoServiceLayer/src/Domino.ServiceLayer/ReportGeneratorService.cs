/*
 * Loads a report template and its stored content and turns them into a display model.
 * PrepareReportDataToDisplay runs its steps in a fixed order. It gives the template an account
 * type if it lacks one and creates empty content on first open. It maps the content to
 * TableTemplateData, syncs linker cells against link sources and maps the result to the view
 * model. Finally it adds tooltips and replaces node ids in cell titles with display codes. Several
 * of these steps write to the database through the unit of work as they go. The node expression
 * methods split a node formula into parts whose titles come from tree paths, searched in the
 * period and then in its comparative periods.
 */
using AutoMapper;
using Domino.ChartHandler;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.FileIO.Excel;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Newtonsoft.Json;
using Domino.CommonResource;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.ModelBinding;
using static Domino.ViewModels.Utility.TableTemplateDetectorExtensions;
using static Domino.ViewModels.Utility.TableTemplateExtractorExtensions;
using static Domino.Utility.Helper.RegexHandler;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        private readonly IMapper mapper;
        private readonly IUnitOfWork unitOfWork;
        private readonly IDbSet<ReportTemplate> reportTemplates;
        private readonly IDbSet<ReportContent> reportContents;
        private readonly IDbSet<ConsolidatedPeriod> ConsolidatedPeriods;
        private readonly IDbSet<LinkSource> linkSources;
        private readonly IDbSet<LinkDestination> linkDestinationSet;

        private readonly IFluentValidationService fluentValidationService;
        private readonly ITreeService treeService;
        private readonly IDynamicTableService dynamicTableService;
        private readonly IProcessService processService;
        private readonly ICompanyService companyService;
        private readonly IPeriodService periodService;
        private readonly IChartService chartService;
        private readonly IExcelWriter excelWriter;
        private readonly ICommonService commonService;
        private readonly ISettingService settingService;
        private readonly IUserService userService;

        /// <summary>
        /// The entity sets are taken from the same unit of work whose Commit and BulkCommit the
        /// other methods call.
        /// </summary>
        public ReportGeneratorService(IMapper mapper,IUnitOfWork uow,
             IFluentValidationService fluentValidationService, ITreeService treeService,
             IDynamicTableService tableService, IProcessService processService,ICompanyService companyService,
             IPeriodService periodService,
             IChartService chartService, IExcelWriter excelWriter,ISettingService settingService, ICommonService commonService,IUserService userService)
        {
            this.mapper = mapper;
            this.unitOfWork = uow;
            this.fluentValidationService = fluentValidationService;
            this.treeService = treeService;
            this.dynamicTableService = tableService;
            this.processService = processService;
            this.companyService = companyService;
            this.periodService = periodService;
            this.chartService = chartService;
            this.excelWriter = excelWriter;
            this.commonService = commonService;
            this.userService = userService;
            this.settingService = settingService;
            reportTemplates = unitOfWork.Set<ReportTemplate>();
            reportContents = unitOfWork.Set<ReportContent>();
            ConsolidatedPeriods = unitOfWork.Set<ConsolidatedPeriod>();
            linkSources = unitOfWork.Set<LinkSource>();
            linkDestinationSet = unitOfWork.Set<LinkDestination>();
        }

        #region Report Preparation

        public TableTemplateDataViewModel PrepareReportDataToDisplay(int tableTemplateId,string userId, int companyId, int referencePeriod,
            CompanyType companyType)
        {
            // May set and commit the template's account type before the content is read.
            var template = FindReportTemplate(tableTemplateId);
            EnsureAccountType(template);
          
            var reportContent = FindReportContent(tableTemplateId);
            reportContent = GetOrCreateReportContent(template, reportContent, userId, companyId);

            var templateTableData = BuildTableTemplateData(reportContent,template.AccountType,companyType);

            // Id must be set before SyncReportLinks, which looks up link destinations by
            // templateData.Id.
            templateTableData.Id = template.Id;
            templateTableData.Name = template.Title;
            templateTableData.TableId=reportContent.ContentSummary?.TableId;

            // The sync runs on templateTableData before mapping, so linker cells it clears are
            // already empty in the returned model.
            SyncReportLinks(reportContent, templateTableData, template.PeriodId);

            var result = mapper.Map<TableTemplateDataViewModel>(templateTableData);
            result.AccountType = template.AccountType;
            result.TableTemplateType = template.TemplateTableType;
            result.DefaultColumnNumber = template.DefaultColumnNumber;
            result.DefaultRowNumber = template.DefaultRowNumber;
            result.PeriodId = template.PeriodId;
            result.Title = template.Title;
            result.FolderId = template.FolderId;
            result.Priority = template.Priority;
            result.Code = template.Code;
            result.Locked = template.Locked;
            result.LockedByUserId = template.LockedByUserId;
            result.LockTime = template.LockTime;

         
            result.PrepareToDisplay();

            // The comparative periods of the template's period for this company feed both the
            // tooltips and the node loading below.
            DefaultTemplatePreviewModel defaultTemplatePreviewModel = GetDefaultTemplatePreviewOptions(template.PeriodId, companyId);

            ApplyCellTooltips(result.Id, result.Cells, template.TemplateTableType, template.PeriodId, result.TableId, referencePeriod, defaultTemplatePreviewModel.ComparativePeriods.ToComparativePeriod());

            var nodeInCellLists = PrepareNodeLists(result.Cells, template.PeriodId,defaultTemplatePreviewModel.ComparativePeriods.ToComparativePeriod());

            SetNodesTitleFromCode(result.Cells, nodeInCellLists);

            if (result.Locked)
                userService.FillUserLockBy(new List<TableTemplateDataViewModel>() {result});
            
            return result;

        }

        /// <summary>
        /// Vertical templates, and templates with an account type other than None, keep what they
        /// have. The rest are set to Group and committed at once.
        /// </summary>
        private void EnsureAccountType(ReportTemplate template)
        {
            if ((template.TemplateTableType == TemplateTableType.Vertical) || (template.AccountType!=AccountType.None && template.AccountType!= null))
              return;

            // Setting report templates to group state if records does not have account type
             
            template.AccountType=AccountType.Group;

            unitOfWork.MarkAsChanged(template);
            unitOfWork.Commit();
        }

        /// <summary>
        /// On first open an empty content is built and committed immediately, so later steps work
        /// on a saved row.
        /// </summary>
        private ReportContent GetOrCreateReportContent(ReportTemplate template, ReportContent reportContent, string userId, int companyId)
        {
            if (reportContent != null)
                return reportContent;


            reportContent = BuildEmptyContent(template, userId, companyId, false, false);

            reportContents.Add(reportContent);
            unitOfWork.Commit();

            return reportContent;
        }

        /// <summary>
        /// None is treated as Group. Rows are rebuilt when missing, when empty, or when any row
        /// lacks its cell list; FixOldData and default cell sizes are then applied in that order.
        /// </summary>
        private TableTemplateData BuildTableTemplateData(ReportContent reportContent,AccountType? accountType,CompanyType companyType)
        {
            accountType = accountType == AccountType.None ? AccountType.Group : accountType;

            var templateData= mapper.Map<TableTemplateData>(reportContent);

            if (templateData.ReportRows == null || !templateData.ReportRows.Any() || templateData.ReportRows.Any(a => a.RowCells == null))
                templateData.InitializeRows(accountType.GetValueOrDefault(), null);

            templateData.FixOldData(accountType.GetValueOrDefault(),companyType);

            templateData.SetDefaultCellsSize();

            return templateData;
        }

        /// <summary>
        /// Loads tree nodes for all node cells with one query per financial period, keyed by that
        /// financial period, where 0 means the table's own period. Example: cells on periods 0 and
        /// 7, with 7 among the comparative periods, give keys 0 and 7. A period not in the
        /// comparative list is left out, as is key 0 when tablePeriodId is 0.
        /// </summary>
        private Dictionary<int, List<NodeViewModel>> PrepareNodeLists(List<TableTemplateCellViewModel> cells, int tablePeriodId, List<ComparativePeriod> comparativePeriods)
        {
            var result = new Dictionary<int, List<NodeViewModel>>();
            var nodeCells = cells.Where(a => a.IsNodeParsableCell()).ToList();
            if (!nodeCells.Any()) return result;

            var nodeCellsGroup = nodeCells
                .GroupBy(a => a.ExtraParams?.FinancialPeriod ?? 0).ToList();

            var tablePeriod = periodService.GetPeriod(tablePeriodId);

            foreach (var itemGroup in nodeCellsGroup)
            {
                var financialPeriod = itemGroup.Key;
                var tempNodesCode = itemGroup.SelectMany(a => a.Value.GetNodesIdList()).Distinct().ToList();
                
                var intendedPeriodId = financialPeriod != 0 ? comparativePeriods.FirstOrDefault(o => o.Id == financialPeriod)?.Id ?? 0 : tablePeriodId;

                if (intendedPeriodId != 0)
                    result.Add(financialPeriod, treeService.GetNodesByIdList(tempNodesCode, intendedPeriodId));
            }

            return result;
        }

        /// <summary>
        /// Replaces each [title]id[/title] marker in node cells with the node's DisplayCode.
        /// Example: [title]15[/title] for node 15 with DisplayCode 1101 becomes
        /// [title]1101[/title]. Cells whose period has no list, and ids with no loaded node, are
        /// left unchanged.
        /// </summary>
        private void SetNodesTitleFromCode(List<TableTemplateCellViewModel> cells, Dictionary<int, List<NodeViewModel>> nodeLists)
        {
            var nodeCells = cells.Where(a => a.IsNodeParsableCell()).ToList();

            foreach (var nodeCell in nodeCells)
            {
             
                var value = nodeCell.Value;
                var nodeIds = value.GetNodesIdList();

                var financialPeriod = nodeCell.ExtraParams?.FinancialPeriod ?? 0;

                if (!nodeLists.ContainsKey(financialPeriod)) continue;

                var nodes = nodeLists[financialPeriod].Where(a => nodeIds.Contains(a.Id)).ToList();

                foreach (var nodeId in nodeIds)
                {
                    var node = nodes.FirstOrDefault(a => a.Id == nodeId);

                    if (node == null) continue;

                    value = value.IsTreeNode()
                        ? value.Replace(string.Format("[title]{0}[/title]", nodeId), "[title]" + node.DisplayCode + "[/title]")
                        : value.Replace(string.Format("[title]{0}[/title]", nodeId), "[title]" + node.DisplayCode + "[/title]");
                }

                nodeCell.Value = value;
            }


        }

        #endregion

        /// <summary>
        /// Keeps linker cells in step with link sources for the template's period. Linker cell
        /// values not yet among the stored tags are added as links. The links whose tags have no
        /// cached source in the period are then removed from the summary, their destinations are
        /// deleted and their cells are cleared, all in one BulkCommit. When every tag has a source,
        /// nothing is saved.
        /// </summary>
        private void SyncReportLinks(ReportContent reportContent, TableTemplateData templateData, int periodId)
        {
            var existingLinks = reportContent.ContentSummary?.LinkedTags ?? new List<ReportLink>();

            var convertedLinks = ConvertNodeToLink(templateData, existingLinks);

            existingLinks.AddRange(convertedLinks);

            var newLinks = CreateNewLink(existingLinks, periodId);

            if (!newLinks.Any())
                return;

            var existingDestinations = GetAllLinksDestination(periodId, templateData.Id, newLinks);
            //Delete all exists link destinations
            unitOfWork.DeleteThisRange(existingDestinations);

            var distinctLinks = newLinks.Select(a => a.SourceTag).Distinct().ToList();
            
            ClearUnlinkedCells(templateData, distinctLinks);

            SaveReportContent(reportContent, templateData, newLinks);

            unitOfWork.BulkCommit();

        }

        /// <summary>
        /// Links are grouped by SourcePeriod, but every group is checked against the same periodId,
        /// so the grouping only splits the lookups.
        /// </summary>
        private List<ReportLink> CreateNewLink(List<ReportLink> links, int periodId)
        {
            var tempLinks = links.GroupBy(a => a.SourcePeriod).ToList();
            var newLinksList = new List<ReportLink>();

            foreach (var itemGroup in tempLinks)
            {
                newLinksList.AddRange(AssignIdToExistingLink(itemGroup.ToList(), periodId));
            }

            return newLinksList;
        }

        /// <summary>
        /// Returns the links whose SourceTag has no cached LinkSource in the period; with periodId
        /// 0, every link is returned unchecked.
        /// </summary>
        private List<ReportLink> AssignIdToExistingLink(List<ReportLink> links, int periodId)
        {

            var existingNodes = links.Select(a => a.SourceTag).ToList();

            if (periodId == 0)
                return links;

            var sources = GetCachedSourcesBasedOnTags(existingNodes, periodId);

            var missingTags = existingNodes.Except(sources.Select(a => a.Tag)).ToList();

            var result= links.Where(a => missingTags.Contains(a.SourceTag)).ToList();

            return result;

        }

        /// <summary>
        /// For each link, takes the first cached destination in this period and table with the same
        /// SourceTag; links without one are dropped.
        /// </summary>
        private List<LinkDestination> GetAllLinksDestination(int periodId,int tableId, List<ReportLink> links)
        {
            var destinations = GetCachedDestinationBasedOnPeriod(periodId, tableId);

            var result = links.Select(a => destinations.FirstOrDefault(b => b.SourceTag == a.SourceTag))
                .Where(a => a != null).ToList();

            return result;
        }

        /// <summary>
        /// Linker cells whose value is not yet a stored tag become links carrying only SourceTag.
        /// Except also makes two cells with the same value yield a single link.
        /// </summary>
        private List<ReportLink> ConvertNodeToLink(TableTemplateData templateData, List<ReportLink> existingLinks)
        {

            var cells = templateData.ReportRows.SelectMany(a => a.RowCells).Where(a => a.IsLinker())
                .ToList();

            var existingLinksCode = existingLinks.Select(a => a.SourceTag).ToList();

            var convertedLinks = cells.Select(a => a.Value).Except(existingLinksCode).ToList();
            if (!convertedLinks.Any())
                return new List<ReportLink>();

            return convertedLinks.Select(a => new ReportLink() { SourceTag = a }).ToList();

        }

        /// <summary>
        /// Empties the value of linker cells whose value is one of the given tags, and removes all
        /// their cell infos except those of type None.
        /// </summary>
        private void ClearUnlinkedCells(TableTemplateData templateData, List<string> existingLinks)
        {
            var cells = templateData.ReportRows.SelectMany(a => a.RowCells)
                .Where(a => a.IsLinker() && existingLinks.Contains(a.Value)).ToList();
      
            foreach (var cell in cells)
            {
                 cell.Value=string.Empty;
                 cell.CellInfos.RemoveAll(a => a.Type != CellInfoType.None);

            }

        }

        /// <summary>
        /// Removes the given tags from the summary, writes the rows back, sets Linked to whether
        /// any tag is left (false without a summary) and marks the content changed. The caller
        /// commits.
        /// </summary>
        private void SaveReportContent(ReportContent reportContent, TableTemplateData templateData, List<ReportLink> links)
        {

    
            var existingLinks = links.Select(x => x.SourceTag).ToList();
            var contentSummary = reportContent.ContentSummary;
            contentSummary?.LinkedTags.RemoveAll(x => existingLinks.Contains(x.SourceTag));

            reportContent.UpdateRows(templateData.ReportRows);
            reportContent.Linked = contentSummary?.LinkedTags.Any() ?? false;
            if (contentSummary != null)
                reportContent.UpdateSummary(contentSummary);
            unitOfWork.MarkAsChanged(reportContent);

        }

        #region Node Expression Hanlder

        /// <summary>
        /// Spaces are removed first, so an expression with and without spaces gives the same
        /// answer.
        /// </summary>
        public bool IsNodeFormulaValid(string expression)
        {
            expression =expression.RemoveSpaces();

            return expression.IsComplexNodeList();
        }


        /// <summary>
        /// Splits a node formula on +, -, / and * into parts. Tree-node parts carry IsNode and
        /// their first node code; other parts keep their text as both Value and Title. Titles come
        /// from paths in the period resolved from periodId and comparativePeriod. Each part except
        /// the last receives the operator that follows it.
        /// </summary>
        public List<NodeInCell> GetNodeFormulaParts(string expression,int comparativePeriod, int periodId)
        {
            var result = new List<NodeInCell>();

            var parts = expression.Split('+', '-', '/', '*');

            foreach (var formula in parts)
            {
                if (formula.IsTreeNode())
                    result.Add(new NodeInCell() {IsNode = true,Value = CollectionHelpers.GetFirstItem(formula.GetNodesCodeList())});
                else
                    result.Add(new NodeInCell() { Value = formula , Title=formula});
            }

            var period = periodService.GetPeriod(periodId);
            var actualPeriodId = ResolvePeriodId(period, comparativePeriod);

            SetNodesTitle(result, actualPeriodId);
            ApplyFormulaOperators(expression, result);

            return result;
        }
        /// <summary>
        /// A title reads "path - code" followed by U+200F, the Unicode right-to-left mark. Node
        /// parts without a found path keep Title unset.
        /// </summary>
        private void SetNodesTitle(List<NodeInCell> nodes, int periodId)
        {
            var prepareNodes = nodes.Where(a => a.IsNode).ToList();
            var nodesCode = prepareNodes.Select(a => a.Value).ToList();
            var nodeIds = treeService.GetNodesByCodeList(nodesCode, periodId).Select(a => a.Id).ToList();

            var pathes = BuildNodePaths(nodeIds, periodId);

            foreach (var node in prepareNodes)
            {
                var path = pathes.FirstOrDefault(a => a.Code == node.Value);
                if (path != null)
                {
                    node.Title = path.Path + " - " + path.Code + "\u200f";
                }
            }
        }

        /// <summary>
        /// Collects tree paths for the ids, looking first in periodId and then in the comparative
        /// periods with Order 1, 2 and so on, until every id has a path or the periods run out.
        /// Example: comparative Orders 1 and 2 give at most three lookups: the given period, Order
        /// 1, then Order 2. A missing period returns an empty list.
        /// </summary>
        private List<NodePathViewModel> BuildNodePaths(List<int> nodeIds, int periodId)
        {
            var result = new List<NodePathViewModel>();

            var period = periodService.GetPeriod(periodId);

            if (period == null)
                return result;

            var nodesIDs = new List<int>();
            var idList = new List<int>();
            
            
            idList.AddRange(nodeIds);

            var websiteController = 0;
            while ( idList.Any() && periodId!=0)
            {
                result.AddRange( treeService.GetPathOfNodes(idList, true, periodId));
                nodesIDs = result.Select(a => a.Id).ToList();          
                idList = idList.Except( nodesIDs).ToList();

                // The search stops when there are no comparative periods or the counter has
                // reached the highest Order. A gap in the Order sequence also ends it, because the
                // lookup then yields 0.
                if (!period.ComparativePeriods.Any() || websiteController >= period.ComparativePeriods.Max(a=>a.Order))
                {
                    periodId = 0;
                }
                else
                {

                    periodId = period.ComparativePeriods.FirstOrDefault(a=>a.Order == websiteController +1)?.Id ?? 0;

                    websiteController++;

                }
            }

            return result;

        }

        /// <summary>
        /// Operators are matched in the full expression and assigned by position, operator i to
        /// part i. There must be at least one fewer match than parts, or the indexing throws.
        /// </summary>
        private void ApplyFormulaOperators(string expression, List<NodeInCell> nodes)
        {
            var operators = expression.FindMatches(RegexPatterns.OperatorPattern);

            for (var i = 0; i < nodes.Count-1; i++)
            {
                nodes[i].Operator = operators[i];
            }

        }


        #endregion

    }
}
