/*
 * Filters adjustments for a period through a stored procedure and shapes the rows into a page
 * model. FilterBy first adds to the filter model the node's descendant leaves and the tag ids
 * resolved from tag names. LoadAdjustmentViewModels then turns that model into procedure inputs
 * and runs the query, and tag lists are attached to the rows. The rows are either handed to
 * BuildPage with the section folders when a group property is set, or sorted and paged in memory.
 * FillAdjustmentDetails and CalculateAmountDifference enrich a list of view models with names and
 * item counts, looking each one up in batches.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.Utility.Extensions;

#endregion

namespace Domino.ServiceLayer
{
    /// <summary>
    ///     Adjustment Service.
    /// </summary>
    public partial class AdjustmentService : BaseSqlStoredService, IAdjustmentService
    {
        #region AdjustmentService()

        #region Utilities

        /// <summary>
        /// Resolves user, tree, folder, company or balance-sheet names for every adjustment with
        /// one batched query per kind, not one per row; folders can be passed in to skip their
        /// lookup.
        /// </summary>
        private void FillAdjustmentDetails(List<AdjustmentViewModel> adjustments, CompanyType companyType, int currentCompanyId, List<Folder> folders = null)
        {
            #region NullChecking

            // An empty or null list returns at once, so the first-item reads below always find a
            // row.
            if (!CollectionHelpers.HasItems(adjustments)) return;

            #endregion

            #region FillFilds

            // Period and creator category come from the first row only, so all rows are taken to
            // share one period; a null first item yields 0 for both.
            var firstAdjustmentForPeriodId = CollectionHelpers.GetFirstItem(adjustments);
            var periodId = ((AdjustmentAddModel)firstAdjustmentForPeriodId)?.PeriodId ?? default(int);
            var currentCategoryId = ((AdjustmentAddModel)firstAdjustmentForPeriodId)?.CreatedByCategoryId ?? default(int);

            folders = folders ?? folderService.GetSectionFolders(ControllerName.AdjustmentController, periodId, 0);
            adjustments = adjustments.FillTagList(folderService.GeTTagsSelectList(ControllerName.AdjustmentController, currentCategoryId, companyType)).ToList();

            // fill extra field 
            var userIdList = adjustments.Select(i => i.CreatedByUserId).ToList();
            // Creator, confirmer and last editor ids are merged and de-duplicated so one user
            // query covers all three roles.
            userIdList.AddRange(adjustments.Select(i => i.ConfirmedByUserId));
            userIdList.AddRange(adjustments.Select(i => i.LastEditor));
            userIdList = userIdList.Distinct().ToList();

            var users = this.users.Where(i => userIdList.Contains(i.Id)).Select(i => new { i.Id, i.FirstName, i.LastName }).ToList();

            var treeIdList = adjustments.Select(i => i.TreeId).Distinct().ToList();
            var treeNameSelectItemList = treeService.GetTreesByIdList<SelectItem>(treeIdList, periodId);
            var companyIdList = new List<int>();
            var companyList = new Dictionary<int, string>();

            var balanceSheetIdList = new List<int>();
            var balanceSheetList = new Dictionary<int, string>();

            // Creditor lists need company names; every other company type needs balance-sheet
            // names instead, so only one of the two lookups runs.
            if (companyType == CompanyType.Creditor)
            {
                // Rows without a default company are skipped, and Distinct keeps duplicate keys
                // out of ToDictionary, which would throw on them.
                companyIdList = adjustments.Where(i => i.DefaultCompanyId != null).Select(i => (int)i.DefaultCompanyId).Distinct().ToList();
                companyList = companyService.GetByIdList<SelectItem>(companyIdList, currentCompanyId).ToDictionary(i => i.Value, i => i.Text);
            }
            else
            {
                balanceSheetIdList = adjustments.Where(i => i.BalanceSheetId != null).Select(i => (int)i.BalanceSheetId).ToList();
                balanceSheetList = balanceSheets.Where(i => balanceSheetIdList.Contains(i.Id)).ToDictionary(i => i.Id, i => i.Name);
            }

            foreach (var adjustmentViewModel in adjustments)
            {
                // users
                var createUser = users.FirstOrDefault(i => i.Id == adjustmentViewModel.CreatedByUserId);
                // An empty or null confirmer or editor id skips the search, and the name below
                // becomes an empty string.
                var confirmUser = !string.IsNullOrEmpty(adjustmentViewModel.ConfirmedByUserId) ? users.FirstOrDefault(i => i.Id == adjustmentViewModel.ConfirmedByUserId) : null;
                var lastEditor = !string.IsNullOrEmpty(adjustmentViewModel.LastEditor) ? users.FirstOrDefault(i => i.Id == adjustmentViewModel.LastEditor) : null;

                //tree
                adjustmentViewModel.FolderName = folders.FirstOrDefault(i => i.Id == adjustmentViewModel.TreeId)?.Title;
                // A tree id with no match in the folders or tree list leaves the name null rather
                // than failing.
                adjustmentViewModel.TreeName = treeNameSelectItemList.FirstOrDefault(i => i.Value == adjustmentViewModel.TreeId)?.Text;

                // name 
                adjustmentViewModel.CreateByUser = $"{createUser?.FirstName} {createUser?.LastName}";
                // Unlike these two, a creator not found in the user query still gives a single
                // space, because both null parts format as empty around the literal space.
                adjustmentViewModel.ConfirmByUser = confirmUser == null ? string.Empty : $"{confirmUser.FirstName} {confirmUser.LastName}";
                adjustmentViewModel.LastEditorName = lastEditor == null ? string.Empty : $"{lastEditor.FirstName} {lastEditor.LastName}";

                // extra fields
                if (companyType == CompanyType.Creditor)
                    adjustmentViewModel.DefaultCompanyName = (((AdjustmentAddModel)adjustmentViewModel).DefaultCompanyId == null) ? string.Empty : companyList.FirstOrDefault(i => i.Key == ((AdjustmentAddModel)adjustmentViewModel).DefaultCompanyId).Value;
                else
                    adjustmentViewModel.BalanceSheetName = (((AdjustmentAddModel)adjustmentViewModel).BalanceSheetId == null) ? string.Empty : (((AdjustmentAddModel)adjustmentViewModel).BalanceSheetId == -1) ? "راهبردي" : balanceSheetList.FirstOrDefault(i => i.Key == ((AdjustmentAddModel)adjustmentViewModel).BalanceSheetId).Value;
            }

            #endregion
        }

        /// <summary>
        /// Sets ItemsCount from the number of item rows per adjustment; for example, items with
        /// adjustment ids 5, 5 and 7 give counts 2 and 1.
        /// </summary>
        private void CalculateAmountDifference(List<AdjustmentViewModel> adjustments)
        {
            // fill extraField => Items want this List
            var adjustmentIdList = adjustments.Select(i => i.Id).ToList();
            var linePerAdjustment = adjustmentItemSet.Where(i => adjustmentIdList.Contains(i.AdjustmentId))
                .GroupBy(i => i.AdjustmentId).Select(i => new { AdjustmentId = i.Key, Count = i.Count() }).ToList();

            // Adjustments with no item rows are absent from the grouping, so their ItemsCount
            // keeps whatever value it had.
            foreach (var item in linePerAdjustment)
            {
                var adjustmentViewModel = adjustments.FirstOrDefault(i => i.Id == item.AdjustmentId);

                if (adjustmentViewModel != null)
                    adjustmentViewModel.ItemsCount = item.Count;
            }
        }

        /// <summary>
        /// Maps the filter model onto stored-procedure inputs and returns the rows the procedure
        /// yields.
        /// </summary>
        private List<AdjustmentViewModel> LoadAdjustmentViewModels(AdjustmentFilterModel filterInput)
        {
            // This must run first, since Code, CodeRangeEnd and CodePattern are read from the
            // model just below.
            filterInput.ExtractCodeSearchConditions();

            // Missing tree, company, sheet and display type become 0 or the enum default, a
            // missing state becomes -1, and the three id lists are wrapped as rows; these lists
            // must not be null, or Select throws.
            var inputs = new SpAdjustmentsFilteringInput
            {
                PeriodId = filterInput.PeriodId,
                TreeId = filterInput.TreeId ?? default(int),
                CompanyId = filterInput.CompanyId ?? default(int),
                SheetId = filterInput.BalanceSheetId ?? default(int),
                Empty = filterInput.Empty,
                WithVariance = filterInput.WithVariance,
                DisplayType = filterInput.DisplayType ?? default(DisplayType),
                JustIneffective = filterInput.JustIneffective,
                ShowAll = filterInput.ShowAll,
                NodeId = filterInput.NodeId,
                CompanyType = filterInput.CompanyType,
                SearchKey = filterInput.SimpleSearchKey,
                IsCreditor = Convert.ToInt32(filterInput.IsCreditor),
                Code = filterInput.Code,
                CodeRangeEnd = filterInput.CodeRangeEnd,
                CodePattern = filterInput.CodePattern,
                UserId = filterInput.UserId,
                StateType = (int?)filterInput.StateType ?? -1,
                LeavesIdList = filterInput.LeavesIdList.Select(i => new DbIdListModel() { Id = i }).ToList(),
                ForbiddenCodes = filterInput.ForbiddenCodes.Select(i => new DbIdListModel() { Id = i }).ToList(),
                TagIdList = filterInput.TagIdList.Select(i => new DbIdListModel() { Id = i }).ToList()
            };
            return _uow.CallProcedure<AdjustmentViewModel>(Domino.DataLayer.Constants.SqlStoreProcedures.SpAdjustmentsFiltering, inputs, false).ToList();
        }
        #endregion

        #endregion

        #region GetBy

        /// <summary>
        /// Builds the requested page of adjustments, and it changes the given model, which later
        /// code then reads.
        /// </summary>
        public AdjustmentPageModel FilterBy(AdjustmentFilterModel model)
        {
            #region Filling AdjustmentFilterModel

            // NodeId
            if (model.NodeId != 0)
            {
                // The chosen node and all its descendants are appended to any leaves already
                // listed, so the procedure can match the whole subtree.
                model.LeavesIdList.Add(model.NodeId);
                model.LeavesIdList.AddRange(treeService.GetNodeDescendentIdList(model.NodeId, model.PeriodId, true));
            }
            // Tags
            if (CollectionHelpers.HasItems(model.Tags))
                model.TagIdList = folderService.GetTags(model.Tags, ControllerName.AdjustmentController, model.CurrentCompanyId, model.CompanyType).Select(i => i.Id).ToList();

            #endregion

            // Get Adjustments
            List<SelectItem> tags = folderService.GeTTagsSelectList(ControllerName.AdjustmentController, model.CurrentCompanyId, model.CompanyType);
            // Tags are attached before the grouped or flat path is chosen, so both paths see them.
            List<AdjustmentViewModel> adjustments = LoadAdjustmentViewModels(model).FillTagList(tags).ToList();

            // A group property switches to BuildPage with the section folders, and no sorting or
            // paging is done here.
            if (!string.IsNullOrEmpty(model.GroupProperty))
            {
                List<Folder> folders = folderService.GetSectionFolders(ControllerName.AdjustmentController, model.PeriodId, 0);
                var method = BuildPage(model, adjustments, folders);
                // LastPriority is set after BuildPage returns, so it replaces any value BuildPage
                // assigned.
                method.LastPriority = GetLastPriority(model.PeriodId);

                return method;
            }

            // Total counts every filtered row before paging, while List holds only the sorted rows
            // of the requested page.
            var result = new AdjustmentPageModel()
            {
                LastPriority = GetLastPriority(model.PeriodId),
                Total = adjustments.Count,
                List = adjustments.OrderBy(model.SortProperty, (int)model.SortDirection)
                    .Paging(model.PageNumber, model.PageSize).ToList(),
            };
            return result;
        }

        #endregion
    }
}
