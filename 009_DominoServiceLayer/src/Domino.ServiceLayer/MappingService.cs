/*
 * Core part of the mapping service. The constructor takes every entity set from the one injected
 * unit of work and keeps the tree, rule, validation, Excel and common services.
 * PrepareTreeForBalanceSheetMapping first checks that file and tree currencies match. It
 * auto-applies template mappings only when no mapping result exists for that tree, sheet and
 * period, commits them, and then builds the tree with GetMappingTree. Tree-to-tree mapping loads
 * the source tree for the period and the destination tree for the period's group period. Mapping
 * results act as a lock: once they exist, the automatic mapping step is skipped.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.FileIO.Excel;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        /// <summary>
        /// These sets come from the same unit of work passed to the base class, so adds and changes
        /// made through them in both partial parts share one commit.
        /// </summary>
        private readonly System.Data.Entity.IDbSet<Mapping> mappings;
        private readonly System.Data.Entity.IDbSet<MappingCode> mappingCodes;
        private readonly System.Data.Entity.IDbSet<MappingTemplate> mappingTemplates;
        private readonly System.Data.Entity.IDbSet<BalanceSheet> balanceSheets;
        private readonly System.Data.Entity.IDbSet<BalanceData> balanceDataSet;
        private readonly System.Data.Entity.IDbSet<MappingResult> mappingResults;
        private readonly System.Data.Entity.IDbSet<BalanceReport> BalanceReports;
        private readonly System.Data.Entity.IDbSet<MappingRule> mappingRules;
        private readonly System.Data.Entity.IDbSet<MappingHistory> mappingHistories;
        private readonly System.Data.Entity.IDbSet<Period> periodSet;
        private readonly System.Data.Entity.IDbSet<NodeMapping> nodeMappingSet;
        private readonly System.Data.Entity.IDbSet<NodeMappingHistory> NodeMappingHistories;
        private readonly ICommonService commonService;
        private readonly ITreeService treeService;
        private readonly IRuleTranslator ruleTranslator;
        private readonly IFluentValidationService validationService;
        private readonly IExcelWriter excelWriter;

        /// <summary>
        /// Constructor for inject required parameters
        /// </summary>
        /// <param name="mapper"></param>
        /// <param name="uow"></param>
        /// <param name="ruleTranslator"></param>
        /// <param name="treeService"></param>
        /// <param name="excelWriter"></param>
        public MappingService(IMapper mapper, IUnitOfWork uow, ITreeService treeService, IRuleTranslator ruleTranslator
            , IFluentValidationService validationService, IExcelWriter excelWriter, ICommonService commonService) : base(uow, mapper)
        {
            mappings = _uow.Set<Mapping>();
            mappingCodes = _uow.Set<MappingCode>();
            mappingTemplates = _uow.Set<MappingTemplate>();
            balanceSheets = _uow.Set<BalanceSheet>();
            balanceDataSet = _uow.Set<BalanceData>();
            mappingResults = _uow.Set<MappingResult>();
            BalanceReports = _uow.Set<BalanceReport>();
            mappingRules = _uow.Set<MappingRule>();
            mappingHistories = _uow.Set<MappingHistory>();
            periodSet = _uow.Set<Period>();
            nodeMappingSet = _uow.Set<NodeMapping>();
            NodeMappingHistories = _uow.Set<NodeMappingHistory>();
            this.treeService = treeService;
            this.ruleTranslator = ruleTranslator;
            this.validationService = validationService;
            this.excelWriter = excelWriter;
            this.commonService = commonService;
        }

        #region Balance Sheet mapping

        /// <summary>
        /// Set up drop down ch. first and send data to the grid
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public MappingTreeRootModel PrepareTreeForBalanceSheetMapping(MappingTreeFilterModel model)
        {
            var result = new MappingTreeRootModel();
            // On a currency mismatch an empty model is returned and the error itself is discarded.
            var errorCode = CheckFileAndTreeCompatibility(model.TreeId, model.SheetId, model.PeriodId);
            if (errorCode != null)
                return result;

            // Auto-mapping runs only when this tree, sheet and period have no mapping results yet.
            bool balanceSheetMappingIsEffected = MappingResultExist(model.TreeId, model.SheetId, model.PeriodId);
            result.IsEffected = balanceSheetMappingIsEffected;

            if (!balanceSheetMappingIsEffected)
            {
                var mappingAddModel = new MappingDataAddModel
                {
                    BalanceSheetId = model.SheetId,
                    CreatedByCategoryId = model.CompanyId,
                    CreatedByUserId = model.UserId,
                    PeriodId = model.PeriodId,
                    TreeId = model.TreeId
                };

                // The filter's CompanyId and UserId become the creator fields of any auto-created
                // mapping.
                var isAutoSet = AutoSetMapping(mappingAddModel);

                // Commits only when AutoSetMapping added mappings, and does so before
                // GetMappingTree reads the data so the new mappings appear in the tree.
                if (isAutoSet)
                    _uow.BulkCommit();
            }

            // The result object is replaced here, so IsEffected has to be assigned again.
            result = GetMappingTree(model);
            result.IsEffected = balanceSheetMappingIsEffected;

            // IsTreeEffected checks every sheet of the tree for the period, while IsEffected
            // covers only this sheet.
            result.IsTreeEffected = IsTreeEffected(model.PeriodId, model.TreeId);
            
            return result;
        }

        /// <summary>
        /// Get Source data ready to applying
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public MappingTreeRootModel PrepareSourceTreeForTreeMapping(MappingTreeFilterModel model)
        {
            var result = new MappingTreeRootModel();
            // The flag is set on the caller's model itself before the initial data is loaded.
            model.ShouldCheckNodeMappings = true;
            var data = GetTreeMappingInitialData(model);
            if (!data.Any())
                return result;

            // Mapping state is synced into the loaded data before the nodes are attached to the
            // result.
            SyncMappings(model.PeriodId, model.TreeId, model.ShowMapped, data, false);
            result.Nodes = AttachTreeNodes(data, model.TreeId);
            return result;
        }

        /// <summary>
        /// Copies the filter so that it points at the group period. PeriodId becomes the period's
        /// GroupPeriod (0 if the period is missing or has none), and CompanyId becomes that group
        /// period's creator (0 if not found). UsingPeriod keeps the original period.
        /// </summary>
        private MappingTreeFilterModel BuildDeleteModel(MappingTreeFilterModel input)
        {
            var groupPeriodId = periodSet.FirstOrDefault(i => i.Id == input.PeriodId)?.GroupPeriod ?? 0;
            var createdById = periodSet.FirstOrDefault(i => i.Id == groupPeriodId)?.CreatedByCategoryId ?? 0;
            // The search key is kept only for Business and Code filters; every other filter type
            // clears it.
            var searchKey = input.FilterType == MappingTreeFilterType.Business || input.FilterType == MappingTreeFilterType.Code ? input.SearchKey : string.Empty;
            // The AutoMapper copy leaves the caller's filter unchanged.
            var mappingTreeFilterModel = _mapper.Map<MappingTreeFilterModel>(input);
            mappingTreeFilterModel.UsingPeriod = input.PeriodId;
            mappingTreeFilterModel.PeriodId = groupPeriodId;
            mappingTreeFilterModel.CompanyId = createdById;
            mappingTreeFilterModel.CompanyType = 0;
            mappingTreeFilterModel.SearchKey = searchKey;
            mappingTreeFilterModel.ShouldCheckNodeMappings = true;
            return mappingTreeFilterModel;
        }

        /// <summary>
        /// Get Destination data ready to applying
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public MappingTreeRootModel PrepareDestinationTreeForTreeMapping(MappingTreeFilterModel model)
        {
            var result = new MappingTreeRootModel();

            // Destination data is loaded for the group period, but it is filtered with the
            // caller's original model.
            var data = GetTreeMappingInitialData(BuildDeleteModel(model));
            if (!data.Any())
                return result;

            ApplyNodeDefaults(data);
            data = FilterMappingTree(data, model);
            result.Nodes = AttachTreeNodes(data, model.TreeId);
            return result;
        }

        /// <summary>
        /// Delete mapping record which has same parent and child mapping record
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="treeId"></param>
        public void FixIncompleteBranchMappings(int periodId, int treeId)
        {
            // This local shadows the mappings field and holds the node mappings of the period and
            // tree.
            var mappings = GetNodeMappings(periodId, treeId, null);
            if (!mappings.Any())
                return;
            // FillChildren is set so that each flat node carries its Children list, which the
            // incompleteness check below needs.
            var searchViewModel = BuildTreeSearchCriteria(new MappingTreeFilterModel
            {
                TreeId = treeId,
                PeriodId = periodId
            }).Item1;
            searchViewModel.FillChildren = true;
            var treeNodes = treeService.GeTFlatTreeNodes(searchViewModel);
            // The intersection keeps parent (non-leaf) nodes that are used directly as mapping
            // sources.
            var nodesInMapping = mappings.SelectMany(i => i.NodeMappingSources)
                .Select(i => i.SourceNodeId).ToList();
            var nodesInTree = treeNodes.Where(i => i.IsLeaf == false)
                .Select(i => i.Id).ToList();
            var intersetList = nodesInMapping.Intersect(nodesInTree).ToList();
            if (!intersetList.Any())
                return;
            var deleteList = new List<int>();
            // A mapped parent is incomplete if any child is not itself a mapped source. Then the
            // parent and each ancestor up to, but not including, the tree id are queued. For
            // example, parent 10 with children 11 and 12, where only 11 is mapped, queues 10 and
            // its ancestors. Shared ancestors may be queued more than once.
            foreach (var am in intersetList)
            {
                // The lookup always finds a node here, because the intersected ids were taken from
                // treeNodes.
                if (treeNodes.FirstOrDefault(i => i.Id == am)
                        .Children.Select(i => i.Id).ToList()
                        .Except(nodesInMapping).ToList().Any())
                {
                    deleteList.Add(am);
                    var parentId = treeNodes.FirstOrDefault(i => i.Id == am)
                        .ParentId;
                    while (parentId != null && parentId != treeId)
                    {
                        deleteList.Add(parentId.Value);
                        parentId = treeNodes.FirstOrDefault(i => i.Id == parentId).ParentId;
                    }
                }
            }
            if (!deleteList.Any())
                return;

            // The commit sits between BuildHistoryModels and DeleteNodeMappingHistories, so
            // whatever the first call staged is saved before the second runs with its returned
            // model.
            var model = BuildHistoryModels(deleteList, periodId, treeId, mappings);
            _uow.BulkCommit();
            DeleteNodeMappingHistories(model);
        }
        #endregion

        /// <summary>
        /// Check if we could add a mapping post.
        /// Code is not empty.
        /// No file and tree mis match.
        /// Also is not parent node
        /// </summary>
        /// <param name="model">Input information of a new mapping post</param>
        /// <returns>Check Situation</returns>
        public ErrorMessage CheckToPostBalanceSheetMapping(MappingDataAddModel model)
        {
            // Checks run in order and the first failure is returned; null means the post may go
            // ahead.
            if (!CollectionHelpers.HasItems(model.Codes))
                return new ErrorMessage
                {
                    Code = ErrorCodes.NoCodeIsSelectedToMap
                };
            var errorCode = CheckFileAndTreeCompatibility(model.TreeId, model.BalanceSheetId, model.PeriodId);
            if (errorCode != null)
                return errorCode;

            // A node that is a parent in the period cannot receive a mapping.
            if (treeService.NodeIsParent(model.NodeId, model.PeriodId))
                return new ErrorMessage
                {
                    Code = ErrorCodes.UnableToSetMappingDueTopExpansion
                };
            return null;
        }

        /// <summary>
        /// Most of the checks must be done here
        /// </summary>
        /// <param name="treeId"></param>
        /// <param name="sheetId"></param>
        /// <param name="periodId"></param>
        /// <returns>Check Situation</returns>
        public ErrorMessage CheckFileAndTreeCompatibility(int treeId, int sheetId, int periodId)
        {
            //Comparing tree and file currencies
            var balanceSheetCurrency = balanceSheets.FirstOrDefault(i => i.Id == sheetId)?.CurrencyType;
            // A missing sheet gives a null currency, which differs from any non-null tree currency
            // and so reports a mismatch.
            var treeCurrency = treeService.GetTree<TreeViewModel>(treeId, periodId).CurrencyType;
            if (treeCurrency != balanceSheetCurrency)
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.CurrencyTypeMismatch
                };
            }
            return null;
        }

        /// <summary>
        /// If there are some mapping results we prevent tree and file change
        /// Also, we should prevent repetition of MappingResults and only this set of data is required for the next step
        /// </summary>
        /// <param name="treeId"></param>
        /// <param name="sheetId"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        public bool MappingResultExist(int treeId, int sheetId, int periodId)
        {
            // Matches on tree, period and sheet; the sheet column is named BalancSheetId on
            // MappingResult.
            return mappingResults.Any(i => i.PeriodId == periodId && i.TreeId == treeId 
                                              && i.BalancSheetId == sheetId);
        }

        /// <summary>
        /// Insert some mappings automatically
        /// </summary>
        /// <param name="model">Balance sheet and Balance tree filter values</param>
        public bool AutoSetMapping(MappingDataAddModel model)
        {
            // This local shadows the mappingTemplates field and holds the tree's templates for the
            // period, each with a Codes list.
            var mappingTemplates = GetMappingTemplates(model.TreeId, model.PeriodId);

            if (!mappingTemplates.Any())
                return false;

            var ruleRules = mappingTemplates.SelectMany(x => x.Codes).ToList();

            if (!ruleRules.Any())
                return false;

            var balanceData = LoadBalanceDataBySheet(model.BalanceSheetId);

            // Joins template codes to the sheet's rows by code. A row is yielded once for each
            // template code that matches it.
            var finalBalanceData = ruleRules.Join(balanceData, r => r, b => b.Code, (r, b) => b).ToList();
            if (!finalBalanceData.Any())
                return false;

            //Codes which are already mapped and mapped codes shouldn't mapped again.
            var mapping = GetMappings(model.TreeId, model.BalanceSheetId, model.PeriodId, null);
            // The node filter is null, so codes already mapped to any node on this sheet are
            // excluded.
            var mappedCodes = mapping.SelectMany(i => i.MappingCodes).Select(i => i.BalanceDataId).ToList();
            var uniquBalanceDataIds = finalBalanceData.Select(i => i.Id).Except(mappedCodes).ToList();
            if (!uniquBalanceDataIds.Any())
                return false;
            // Joins the remaining distinct ids back to their balance data rows.
            finalBalanceData = uniquBalanceDataIds.Join(finalBalanceData, u => u, b => b.Id, (u, b) => b).ToList();
            if (!finalBalanceData.Any())
                return false;

            // Returns true once the new mappings are staged; PrepareTreeForBalanceSheetMapping
            // commits them.
            AddMappings(model, mappingTemplates, finalBalanceData, mapping);
            return true;
        }

        /// <summary>
        /// Build the mapping tree
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public MappingTreeRootModel GetMappingTree(MappingTreeFilterModel model)
        {
            // An empty initial data set gives a model with no nodes. Otherwise node defaults are
            // applied, the nodes are filtered by the model, and they are attached under the tree
            // id.
            var result = new MappingTreeRootModel();
            var data = GetTreeMappingInitialData(model);
            if (!data.Any())
                return result;
            ApplyNodeDefaults(data);

            data = FilterTreeNodes(data, model);
            result.Nodes = AttachTreeNodes(data, model.TreeId);
            return result;
        }

        #region mapping grid

        /// <summary>
        /// Mapping grid is post data just when it's necessary and there are some results. 
        /// In other words, if there are some results in MappingResults table, we should't change anything and this silence could be checked by this method. 
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="treeId"></param>
        /// <returns></returns>
        public bool IsTreeEffected(int periodId, int treeId)
        {
            // Broader than MappingResultExist: results for any sheet of the tree in the period
            // count.
            return mappingResults.Any(i => i.PeriodId == periodId && i.TreeId == treeId);
        }

        /// <summary>
        /// Get the trees which have mapping results in the period.
        /// </summary>
        /// <param name="periodId"></param>
        /// <returns></returns>
        public List<int> GetTreesWithEffectedFile(int periodId)
        {
            // Returns each tree id that has results in the period once, through Distinct.
            return mappingResults.Where(i => i.PeriodId == periodId).Select(i => i.TreeId).Distinct()
                .ToList();
        }
        #endregion
    }
}
