/*
 * Creates and updates tree records within a period, validates them first, and builds paged groups
 * of tree view models. TreeCreate and TreeUpdate save through the shared trees set and unitOfWork,
 * map the saved entity to a TreeViewModel, and pass it to SyncTreesWithFolders. That method
 * overwrites Code from the SpChecksOnTree procedure, then NotifyTreeChanges fills ChangeCount from
 * SpGetTreeChangeCount. TreeUpdate does no validation or null check of its own, so it relies on
 * CheckBeforeUpdateTree having returned null for the same model and period.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.Utility.Extensions;
using static Domino.Utility.Extensions.GenericExtensions;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Total counts TreeType groups, not trees, so a page holds groups. Ordering by each
        /// group's first Code runs after Paging, so it reorders only the groups already on the
        /// page. With five types and PageSize 2, Total is 5 and GroupList holds two groups. Title
        /// falls back to the enum name when the resource field or its FaName is null.
        /// </summary>
        private PageModel<TreeViewModel> BuildTreeTypeGroupPage(TreeFilterModel model, List<TreeViewModel> trees)
        {
            var result1 = trees.GroupBy(t => t.TreeType).Count();

            var result2 = trees.GroupBy(t => t.TreeType).ToList()
                .Paging(model.PageNumber, model.PageSize)
                .Select(tg => new Group<TreeViewModel> { Id = (int)tg.Key, Title = tg.Key.GetResourceField()?.FaName ?? tg.Key.ToString(), List = tg.ToList() }).ToList()
                .OrderBy("List.FirstOrDefault().Code", (int)model.GroupDirection).ToList();

            return new PageModel<TreeViewModel> { Total = result1, GroupList = result2 };
        }
        /// <summary>
        /// Same paging and ordering as the TreeType grouping, but keyed on AssignmentType.
        /// </summary>
        private PageModel<TreeViewModel> BuildAssignmentGroupPage(TreeFilterModel model, List<TreeViewModel> trees)
        {
            var result1 = trees.GroupBy(t => t.AssignmentType).Count();

            var result2 = trees.GroupBy(t => t.AssignmentType).ToList()
                .Paging(model.PageNumber, model.PageSize)
                .Select(tg => new Group<TreeViewModel> { Id = (int)tg.Key, Title = tg.Key.GetResourceField()?.FaName ?? tg.Key.ToString(), List = tg.ToList() }).ToList()
                .OrderBy("List.FirstOrDefault().Code", (int)model.GroupDirection).ToList();

            return new PageModel<TreeViewModel> { Total = result1, GroupList = result2 };
        }
        /// <summary>
        /// Runs SpChecksOnTree as a RandomCodeGeneratorForTree check; the second argument is sent
        /// as PeriodId. Each returned row pairs a node id (Value) with a code (Text).
        /// </summary>
        private List<SelectItem> BuildCompanyNodeValues(List<int> parentIdsList, int patternId)
        {
            var inputValue = new SpChecksOnTreeInput { CheckType = TreeCheckType.RandomCodeGeneratorForTree, PeriodId = patternId, NodeIdList = parentIdsList.Select(id => new DbIdListModel { Id = id }).ToList() };
            var result = unitOfWork.CallProcedure<SelectItem>(SqlStoreProcedures.SpChecksOnTree, inputValue, false).ToList();

            return result;
        }
        /// <summary>
        /// Returns null rather than an empty list when the model is valid, so callers must test for
        /// null.
        /// </summary>
        public List<ErrorMessage> ValidateModelBeforeCreate(TreeAddModel model)
        {
            var validationResult = validationService.Validate(model);
            if (validationResult.Any())
                return validationResult;

            return null;
        }
        /// <summary>
        /// An id of 0 means a new tree, so any same-named tree in the period clashes; otherwise the
        /// tree being edited is excluded from the count.
        /// </summary>
        public bool IsTreeNameUnique(int periodId, int id, string value)
        {
            if (id == 0)
                return 0 == trees.Count(t => t.Name == value && t.PeriodId == periodId);
            return trees.Count(t => t.Name == value && t.PeriodId == periodId && id != t.Id) == 0;
        }
        private void SyncTreesWithFolders(int periodId, int companyId, List<TreeViewModel> trees, string userId, List<Folder> folders = null)
        {
            folders = folders ?? folderService.GetSectionFolders(ControllerName.Accounting, 0, companyId);

            var treeIds = trees.Select(t => t.Id).ToList();

            var resultLog = BuildCompanyNodeValues(treeIds, periodId);

            // Every Code is replaced with the procedure's Text. If a row is missing,
            // SingleOrDefault yields null and .Text throws; if two rows share an id,
            // SingleOrDefault throws.
            trees.ForEach(t => t.Code = resultLog.SingleOrDefault(c => c.Value == t.Id).Text);


            NotifyTreeChanges(periodId, companyId, trees, userId);
        }
        private void NotifyTreeChanges(int periodId, int companyId, List<TreeViewModel> trees, string userId)
        {
            // Only these five tree types get a change count; trees of other types keep their
            // current ChangeCount.
            var rcTrees = trees.Where(t => t.TreeType == TreeType.OfBaseInformation || t.TreeType == TreeType.WithDetails || t.TreeType == TreeType.WithTypes || t.TreeType == TreeType.WithAccounts || t.TreeType == TreeType.WithSubs).ToList();

            if (!rcTrees.Any())
                return ;

            var parentIdsList = rcTrees.Select(t => t.Id).ToList();
            var changes = GetTreeChangeCounts(parentIdsList, periodId, companyId, userId);
            // A tree with no returned row gets 0; duplicate rows for one id make SingleOrDefault
            // throw.
            rcTrees.ForEach(t => t.ChangeCount = changes.SingleOrDefault(c => c.FirstItem == t.Id)?.SecondItem ?? 0);
        }
        private List<ValueConnection> GetTreeChangeCounts(List<int> parentIdsList, int periodId, int companyId, string userId)
        {
            // Each returned ValueConnection is read as FirstItem = tree id and SecondItem = change
            // count.
            var inputValue = new SpGetTreeChangeCountInput { PeriodId = periodId, CompanyId = companyId, UserId = userId, Trees = parentIdsList.Select(id => new DbIdListModel { Id = id }).ToList() };
            var outputValues = unitOfWork.CallProcedure<ValueConnection>(SqlStoreProcedures.SpGetTreeChangeCount, inputValue, false).ToList();

            return outputValues;
        }
        private List<Tree> GetTreesByIdsInPeriod(List<int> ids, int periodId)
        {
            return trees.Where(t => ids.Contains(t.Id) && t.PeriodId == periodId).ToList();
        }

        public ResponseModel<TreeViewModel> TreeCreate(TreeAddModel model, int periodId)
        {
            var response = new ResponseModel<TreeViewModel>();
            // The code is generated before anything is saved, so a failed generation returns the
            // error with nothing written.
            var randomCodes = GenerateNodeCodes(1, model.Pattern).FirstOrDefault();
            if (string.IsNullOrEmpty(randomCodes?.Text))
            {
                response.Errors.Add(new ErrorMessage
                {
                    Code = ErrorCodes.ProblemInGeneratingCode
                });
                return response;
            }

            var entity = mapper.Map<Tree>(model);
            entity.FillRootData(randomCodes.Value, randomCodes.Text);
            entity.Priority = 0;
            entity.PeriodId = periodId;

            trees.Add(entity);
            // Commit runs before the sync because both procedures look trees up by Id.
            unitOfWork.Commit();

            var model2 = mapper.Map<TreeViewModel>(entity);
            model2.Added = true;

            // The company id for the sync comes from the model's CreatedByCategoryId.
            SyncTreesWithFolders(periodId, model.CreatedByCategoryId, new List<TreeViewModel> { model2 }, model.CreatedByUserId);
            response.Models.Add(model2);
            return response;
        }

        public List<ErrorMessage> CheckBeforeUpdateTree(TreeViewModel model, int periodId)
        {
            var validationResult = validationService.Validate(model);
            if (validationResult.Any())
                return validationResult;

            var tree = GetTree(model.Id, periodId);
            if (tree == null)
                return (new List<ErrorMessage> { new ErrorMessage { Code = ErrorCodes.RecordNotFound } });

            // continueAssign is true when the tree has final children that carry a code.
            var continueAssign = !string.IsNullOrEmpty(GetMinCodeFinalChildren(tree.Id, periodId));
            // A pattern change is refused only when such children exist and the stored pattern is
            // 5 or higher; with children, moving from 3 to 4 still passes.
            if (continueAssign && model.Pattern != tree.Pattern && tree.Pattern >= 5)
                return (new List<ErrorMessage> { new ErrorMessage { Code = ErrorCodes.UnableToChangePatternDueToChildren } });

            // A currency change on a base-information tree with children is checked against
            // outgoing operation documents, and the first error found is returned.
            if (model.TreeType == TreeType.OfBaseInformation && continueAssign && model.CurrencyType != tree.CurrencyType)
            {
                var errorMessage = GetErrorMessageForOutgoingOperationsDoc(model.Id, periodId);
                if (errorMessage != null)
                    return (new List<ErrorMessage> { errorMessage });
            }

            return null;
        }

        public ResponseModel<TreeViewModel> TreeUpdate(TreeViewModel model, int periodId, int companyId, string userId)
        {
            var response = new ResponseModel<TreeViewModel>();
            var entity = GetTree(model.Id, periodId);

            // The this. prefix is required because a local named trees is declared later in this
            // method.
            this.trees.Attach(entity);

            entity.Description = model.Description;
            // A null FolderId is stored as 0.
            entity.FolderId = model.FolderId.GetValueOrDefault();

            // Only the creating company may change Name, AccountType, CurrencyType and Pattern;
            // other companies can change only Description and FolderId.
            if (entity.CreatedByCategoryId == companyId)
            {

                entity.Name = model.Name;
                entity.AccountType = model.AccountType;
                entity.CurrencyType = model.CurrencyType;

                if (model.Pattern != entity.Pattern)
                {
                    var randomCodeResult = GenerateNodeCodes(1, model.Pattern);
                    // If code generation fails, the old pattern and code are kept and a warning is
                    // added, but the other edits are still committed.
                    if (randomCodeResult.Any() && !string.IsNullOrEmpty(randomCodeResult.First().Text))
                    {
                        entity.Pattern = model.Pattern;
                        entity.Code = randomCodeResult.First().Text;
                    }
                    else
                        response.Warnings.Add(new ErrorMessage { Code = ErrorCodes.UnableToChangePatternDueToGeneratingError });
                }
            }

            unitOfWork.Commit();

            var trees = mapper.Map<TreeViewModel>(entity);
            SyncTreesWithFolders(periodId, companyId, new List<TreeViewModel> { trees }, userId);
            response.Models.Add(trees);

            return response;
        }
    }
}
