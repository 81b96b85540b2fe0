/*
 * Builds the tree list page and maintains node formulas and node codes; the constructor pulls
 * every entity set from the one injected unit of work, so queries and tracked changes share its
 * context. GetTreeListToShow gathers the folder trees and, for a non-root company, the new trees
 * from root companies. It filters and sorts them, then returns either one flat page or groups by
 * folder path, folder or status. ReformatNodeFormulas rewrites every stored formula in place and
 * commits once at the end. Node-code uniqueness checks and new-code generation are delegated to
 * stored procedures.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Constants;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.FileIO.Excel;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        #region Field

        /// <summary>
        /// Source of all the entity sets below; changes are marked on it and written by BulkCommit.
        /// </summary>
        private readonly IUnitOfWork unitOfWork;
        private readonly IMapper mapper;

        private readonly IDbSet<Tree> trees;
        private readonly IDbSet<Period> periodSet;
        private readonly IDbSet<NodeValue> nodeValues;
        private readonly IDbSet<BalanceReport> balanceReports;
        private readonly IDbSet<GroupBalanceReport> GroupBalanceReports;
        private readonly IDbSet<Adjustment> adjustments;
        private readonly IDbSet<AdjustmentItem> adjustmentItems;
        private readonly IDbSet<MappingResult> mappingResults;
        private readonly IDbSet<TreeChangeLog> treeChangeLogs;
        private readonly IDbSet<TreeChangeLogState> treeChangeLogStates;
        private readonly IDbSet<ConsolidatedPeriod> consolidatedPeriods;
        private readonly IDbSet<TreeSetting> treeSettingSet;

        private readonly ICompanyService companyService;
        private readonly IFolderService folderService;
        private readonly IPeriodService periodService;
        private readonly IOwnershipService ownershipService;
        private readonly IProcessService processService;

        private readonly IExcelWriter excelWriter;
        private readonly IExcelReader excelReader;

        private readonly IFluentValidationService validationService;

        #endregion

        #region Ctor

        public TreeService(IMapper mapper, IUnitOfWork uow, ICompanyService companyService, IPeriodService periodService, IOwnershipService ownershipService, IProcessService processService, IFolderService folderService, IExcelWriter excelWriter, IExcelReader excelReader, IFluentValidationService validationService)
        {
            unitOfWork = uow;
            this.mapper = mapper;

            trees = unitOfWork.Set<Tree>();
            periodSet = unitOfWork.Set<Period>();
            nodeValues = unitOfWork.Set<NodeValue>();
            balanceReports = unitOfWork.Set<BalanceReport>();
            GroupBalanceReports = unitOfWork.Set<GroupBalanceReport>();
            adjustments = unitOfWork.Set<Adjustment>();
            adjustmentItems = unitOfWork.Set<AdjustmentItem>();
            mappingResults = unitOfWork.Set<MappingResult>();
            treeChangeLogs = unitOfWork.Set<TreeChangeLog>();
            treeChangeLogStates = unitOfWork.Set<TreeChangeLogState>();
            consolidatedPeriods = unitOfWork.Set<ConsolidatedPeriod>();
            treeSettingSet = unitOfWork.Set<TreeSetting>();

            this.companyService = companyService;
            this.periodService = periodService;
            this.ownershipService = ownershipService;
            this.processService = processService;
            this.folderService = folderService;

            this.excelWriter = excelWriter;
            this.excelReader = excelReader;

            this.validationService = validationService;

        }
        #endregion

        /// <summary>
        /// Loads every node value with a non-empty formula into memory and applies three rewrites
        /// in order. Bracketed table references are wrapped in brackets again, quoted digit ids in
        /// quotes again, and QS/QR item codes in braces. Example: "[3] + '7' + QS1 + QS12" becomes
        /// "[[3]] + ''7'' + {QS1} + {QS12}".
        /// </summary>
        public void ReformatNodeFormulas()
        {
            const string tableRegexPattern = @"(\[#\d+\])|((\[\d+\]))";
            const string ratioWideNodeMathRegexPattern = @"(\'\d+\')";
            const string itemCodeRegexPattern = @"(Q[SR]\d+)";

            var query = nodeValues.Where(i => !string.IsNullOrEmpty(i.Formula)).ToList();
            var needToSave = false;
            foreach (var nodeValue in query)
            {
                var codeGroupedMatches =
                    RegexHandler.FindMatches(nodeValue.Formula, tableRegexPattern);
                if (codeGroupedMatches.HasItems())
                {
                    needToSave = true;
                    // Distinct matters because string.Replace already changes every occurrence.
                    // With "[3]+[3]" the duplicate match would turn "[[3]]" into "[[[3]]]" on the
                    // second pass.
                    codeGroupedMatches.Distinct().ToList().ForEach(i =>
                    {
                        nodeValue.Formula = nodeValue.Formula.Replace(i, $"[{i}]");
                    });
                }

                var nodeIdGroupedMatches =
                    RegexHandler.FindMatches(nodeValue.Formula, ratioWideNodeMathRegexPattern);
                if (nodeIdGroupedMatches.HasItems())
                {
                    needToSave = true;
                    nodeIdGroupedMatches.Distinct().ToList().ForEach(i =>
                    {
                        nodeValue.Formula = nodeValue.Formula.Replace(i, $"'{i}'");
                    });
                }

                var matches =
                    RegexHandler.FindMatches(nodeValue.Formula, itemCodeRegexPattern);
                if (matches.HasItems())
                {
                    needToSave = true;
                    matches.Distinct().ToList().ForEach(i =>
                    {
                        // Unlike the other two passes, this uses a regex with a no-digit
                        // lookahead. Replacing QS1 then leaves the QS1 prefix of QS12 alone, and
                        // each code is still wrapped once.
                        nodeValue.Formula = Regex.Replace(nodeValue.Formula, Regex.Escape(i) + @"(?!\d)", string.Concat("{", i, "}"));
                    });
                }

                if (needToSave)
                {
                    unitOfWork.MarkAsChanged(nodeValue);
                }

                // Reset per node so only formulas that had a match are marked as changed.
                needToSave = false;

            }

            // One commit for all marked node values after the loop, rather than a save per node.
            unitOfWork.BulkCommit();
        }

        /// <summary>
        /// True when the UniqueNodeCodes check reports no row for this code and id in the period.
        /// Any returned row means a clash.
        /// </summary>
        public bool IsNodeCodeUnique(int periodId, int id, string value)
        {
            var foundItems = BuildCompanyNodeValues(new List<SelectItem>
            {
                new SelectItem {Text = value, Value = id}
            }, periodId);

            return !foundItems.HasItems();
        }

        /// <summary>
        /// Sends the codes to the checks procedure as a list of database select items. Returns
        /// whatever rows the procedure reports for the period.
        /// </summary>
        private List<SelectItem> BuildCompanyNodeValues(List<SelectItem> selectItems, int periodId)
        {
            return unitOfWork.CallProcedure<SelectItem>(SqlStoreProcedures.SpChecksOnTree, new SpChecksOnTreeInput
            {
                CheckType = TreeCheckType.UniqueNodeCodes,
                PeriodId = periodId,
                NodeCodes = selectItems.Select(i => i.ToDbSelectItem()).ToList()
            }).ToList();
        }

        /// <summary>
        /// The procedure's first row carries the last code of the requested range; earlier codes
        /// are rebuilt by counting back. Example: count 3 and row (105, "2005") give (103, "2003"),
        /// (104, "2004"), (105, "2005"). A missing row or empty Text gives an empty list, and a
        /// count of 0 or 1 gives only the returned row.
        /// </summary>
        private List<SelectItem> GenerateNodeCodes(int selectItemsCount, int codePattern)
        {
            var result = new List<SelectItem>();

            var minIdResult = unitOfWork.CallProcedure<SelectItem>(SqlStoreProcedures.SpGenerateNewIdCode, new SpGenerateNewIdCodeInput
            {
                RequestCount = selectItemsCount,
                CodePattern = codePattern
            }).FirstOrDefault();

            if (string.IsNullOrEmpty(minIdResult?.Text))
            {
                return new List<SelectItem>();
            }

            if (selectItemsCount > 1)
            {
                // Text must parse as a decimal. The rebuilt texts are the decimal numbers
                // formatted again, so leading zeros are not kept.
                var number = decimal.Parse(minIdResult.Text);
                for (var i = selectItemsCount - 1; i > 0; i--)
                {
                    result.Add(new SelectItem
                    {
                        Value = minIdResult.Value - i,
                        Text = $"{(number - i)}"
                    });
                }
            }

            result.Add(minIdResult);

            return result;
        }

        /// <summary>
        /// Folders come from the folder service for the tree controller section of this company.
        /// New trees from root companies are added only when the company itself is not a root, and
        /// filtered in memory.
        /// </summary>
        public PageModel<TreeViewModel> GetTreeListToShow(TreeFilterModel model)
        {
            var result = new PageModel<TreeViewModel>();
            var validNetWorkFolders =
                folderService.GetSectionFolders(ControllerName.TreeController, 0, model.CompanyId);

            var temp = new List<TreeViewModel>();
            var newWorkRootFoldersOwnershipBasedOnAccountType = new List<TreeViewModel>();
            var newWorkFoldersOwnershipBasedOnAccountType = GetFolderTrees(model, validNetWorkFolders);

            if (!model.IsRootCompany)
            {
                newWorkRootFoldersOwnershipBasedOnAccountType = GetNewTreeInRootCompanies(model.PeriodId,
                    model.ShowRejected);
                newWorkRootFoldersOwnershipBasedOnAccountType =
                    FilterTreeViewModels(newWorkRootFoldersOwnershipBasedOnAccountType, model);
            }

            //sort and paging 
            if (string.IsNullOrEmpty(model.GroupProperty))
            {
                // Both lists are sorted separately and then concatenated, so new trees always come
                // before folder trees. The two sets never interleave, even under one sort.
                newWorkRootFoldersOwnershipBasedOnAccountType = newWorkRootFoldersOwnershipBasedOnAccountType
                    .OrderBy<TreeViewModel>(model.SortProperty, (int)model.SortDirection).ToList();
                newWorkFoldersOwnershipBasedOnAccountType =
                    newWorkFoldersOwnershipBasedOnAccountType.OrderBy<TreeViewModel>(model.SortProperty, (int)model.SortDirection)
                        .ToList();

                temp.AddRange(newWorkRootFoldersOwnershipBasedOnAccountType);
                temp.AddRange(newWorkFoldersOwnershipBasedOnAccountType);

                result.Total = temp.Count;
                // Paging runs over the combined list, so Total counts both sets before paging.
                result.List = temp.Paging(model.PageNumber, model.PageSize).ToList();
            }
            else
            {
                // The new-trees group takes one slot. When it exists, the folder grouping is asked
                // for the previous page, e.g. page 2 becomes page 1. This changes the caller's
                // model.
                model.PageNumber = newWorkRootFoldersOwnershipBasedOnAccountType.HasItems()
                    ? model.PageNumber - 1
                    : model.PageNumber;

                if (newWorkRootFoldersOwnershipBasedOnAccountType.HasItems())
                {
                    // The new-trees group counts as 1 toward Total, and the folder result's total
                    // is added below.
                    result.Total = 1;
                    result.GroupList.Add(new Group<TreeViewModel>
                    {
                        Id = null,
                        Title = Titles.NewTrees,
                        List = newWorkRootFoldersOwnershipBasedOnAccountType
                    });
                }

                var foldersResult = BuildPageModel(model, newWorkFoldersOwnershipBasedOnAccountType, validNetWorkFolders);
                result.Total += foldersResult.Total;
                result.GroupList.AddRange(foldersResult.GroupList);
            }

            return result;

        }

        /// <summary>
        /// Works on an IQueryable, so the filters are composed before the query runs at ToList.
        /// Enum values are compared as ints, and the name search lowercases both sides. The code
        /// search compares the key as given.
        /// </summary>
        private List<Tree> FilterTrees(IQueryable<Tree> trees, TreeFilterModel model)
        {
            if (model.ValueType.HasValue)
            {
                trees = trees.Where(r => (int)r.ValueType == (int)model.ValueType);
            }

            if (model.AccountType.HasValue)
            {
                trees = trees.Where(r => (int)r.AccountType == (int)model.AccountType);
            }

            if (model.AssignmentType.HasValue)
            {
                trees = trees.Where(r => (int)r.AssignmentType == (int)model.AssignmentType);
            }

            if (!string.IsNullOrWhiteSpace(model.SimpleSearchKey))
            {
                trees = trees.Where(r => r.Name.ToLower().Contains(model.SimpleSearchKey.ToLower()) ||
                                         r.Code.Contains(model.SimpleSearchKey));
            }

            return trees.ToList();
        }

        /// <summary>
        /// Same filters as FilterTrees, but applied in memory to view models, where the Code match
        /// is an ordinal, case-sensitive Contains.
        /// </summary>
        private List<TreeViewModel> FilterTreeViewModels(IEnumerable<TreeViewModel> trees, TreeFilterModel model)
        {
            if (model.ValueType.HasValue)
            {
                trees = trees
                    .Where(r => (int)r.ValueType == (int)model.ValueType);
            }

            if (model.AccountType.HasValue)
            {
                trees = trees
                    .Where(r => (int)r.AccountType == (int)model.AccountType);
            }

            if (model.AssignmentType.HasValue)
            {
                trees = trees
                    .Where(r => (int)r.AssignmentType == (int)model.AssignmentType);
            }

            if (!string.IsNullOrWhiteSpace(model.SimpleSearchKey))
            {
                trees = trees
                    .Where(r => r.Name.ToLower().Contains(model.SimpleSearchKey.ToLower()) ||
                                r.Code.Contains(model.SimpleSearchKey));
            }

            return trees.ToList();
        }

        /// <summary>
        /// Reached only when GroupProperty is non-empty. "folderName" is rewritten to "folder" on
        /// the model itself, and the remaining value is matched case-insensitively. Any other value
        /// yields a new, empty page model.
        /// </summary>
        private PageModel<TreeViewModel> BuildPageModel(TreeFilterModel model,
            List<TreeViewModel> newWorkFoldersOwnershipBasedOnAccountType, List<Folder> validFolders)
        {
            model.GroupProperty = model.GroupProperty == "folderName" ? "folder" : model.GroupProperty;

            var groubpProperty = model.GroupProperty.ToLower();
            switch (groubpProperty)
            {
                case "folderpath":
                    return BuildGroupedPageModel(model, newWorkFoldersOwnershipBasedOnAccountType, validFolders);
                case "folder":
                    return BuildTreeTypeGroupPage(model, newWorkFoldersOwnershipBasedOnAccountType);
                case "status":
                    return BuildAssignmentGroupPage(model, newWorkFoldersOwnershipBasedOnAccountType);
                default:
                    return new PageModel<TreeViewModel>();
            }
        }

        #region GroupingMethod

        /// <summary>
        /// Groups the filtered trees by the folder service's paged folder list, one group per
        /// folder that ends up with items.
        /// </summary>
        private PageModel<TreeViewModel> BuildGroupedPageModel(TreeFilterModel model,
            List<TreeViewModel> newWorkFoldersOwnershipBasedOnAccountType, List<Folder> validFolders)
        {
            var groupResult = new List<Group<TreeViewModel>>();
            // Nothing filtered means no folders are looked up and the result is empty with Total
            // 0.
            if (!newWorkFoldersOwnershipBasedOnAccountType.HasItems())
            {
                return new PageModel<TreeViewModel>
                {
                    Total = 0,
                    GroupList = groupResult
                };
            }

            var foldersWithNoChilds = newWorkFoldersOwnershipBasedOnAccountType.Where(i => i.FolderId.GetValueOrDefault() != 0)
                .Select(i => i.FolderId.GetValueOrDefault()).Distinct().ToList();

            // Id 0 stands for trees without a folder. It is added when any tree lacks a folder, or
            // when no folder ids were found. Example: folder ids 5, 5 and null give [5, 0].
            if (!foldersWithNoChilds.HasItems() ||
                newWorkFoldersOwnershipBasedOnAccountType.Any(i => i.FolderId.GetValueOrDefault() == 0))
            {
                foldersWithNoChilds.Add(0);
            }

            var folders = folderService.OrganizeFolders(validFolders, foldersWithNoChilds,
                model.GroupDirection,
                model.PageNumber, model.PageSize);

            // Total comes from the folder service's count, not from the number of groups built
            // below. Folders whose combined list is empty are skipped, so a page can hold fewer
            // groups than PageSize.
            var total = folders.Item2;

            folders.Item1.ForEach(fo =>
            {
                // Items are fetched per folder for the model's period and then combined with the
                // filtered list before the emptiness check.
                var treeList = GetTreeViewModelItems(model.PeriodId, fo.Id.GetValueOrDefault());
                var entities = ConcatFilterdTrees(treeList,
                    newWorkFoldersOwnershipBasedOnAccountType);

                if (entities.HasItems())
                {
                    groupResult.Add(new Group<TreeViewModel>
                    {
                        Title = fo.Title,
                        List = entities
                    });
                }
            });


            return new PageModel<TreeViewModel>
            {
                Total = total,
                GroupList = groupResult
            };
        }
        #endregion
    }
}
