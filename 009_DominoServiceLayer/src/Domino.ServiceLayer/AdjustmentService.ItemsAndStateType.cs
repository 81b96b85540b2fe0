/*
 * Handles adjustment items and the state, confirmation and tag checks on adjustments. Item
 * filtering turns a filter model into stored-procedure input and builds one page model from the
 * three result sets; node paths can then be added from the tree service. The check methods return
 * an ErrorMessage when a change is refused and null when it can go ahead. The change methods
 * update the entities and commit through the shared unit of work. Codes for new adjustments are
 * drawn at random and redrawn until no adjustment in the period uses them.
 */
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Utility;
using System;
using System.Collections.Generic;
using Domino.ViewModels;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer;
using Domino.Cache;
using Domino.CommonResource.Constants;
using Constants = Domino.CommonResource.Constants.Constants;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class AdjustmentService : BaseSqlStoredService, IAdjustmentService
    {
        #region Methods
        private AdjustmentItemPageModel FilterAdjustmentItems(AdjustmentItemFilterModel model)
        {
            #region Prepared Data

            // Companies is set to an empty list here because it is projected with Select when the
            // procedure input is built.
            if (model.Companies == null)
            {
                model.Companies = new List<int>();
            }

            #endregion

            // Missing nullable filters are flattened: tree, display type, company and account type
            // become 0, both state types become -1, and amount type becomes All. Each id list is
            // turned into a list of DbIdListModel rows.
            var inputModel = new SpAdjustmentItemFilteringInput
            {
                AdjustmentId = model.AdjustmentId,
                TreeId = model.TreeId.GetValueOrDefault(),
                UserId = model.UserId,
                Amount = model.Amount,
                DisplayType = model.DisplayType.GetValueOrDefault(),
                JustIneffective = model.JustIneffective,
                ShowAll = model.ShowAll,
                CompanyId = model.CompanyId.GetValueOrDefault(),
                CompanyType = model.CompanyType,
                NodeId = model.NodeId,
                SearchKey = model.SimpleSearchKey,
                PeriodId = model.PeriodId,
                AccountType = model.AccountType.GetValueOrDefault(),
                RepeatedValue = model.Repeated,
                Nodes = model.NodeIdList.Select(c => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel(c)).ToList(),
                Companies = model.Companies.Select(c => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel(c)).ToList(),
                Code = model.Code,
                CodeRangeEnd = model.CodeRangeEnd,
                CodePattern = model.CodePattern,
                ForbiddenCodes = model.ForbiddenCodes.Select(c => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel(c)).ToList(),
                StateType = ((int?)model.StateType).GetValueOrDefault(-1),
                AdjustmentStateType = ((int?)model.AdjustmentStateType).GetValueOrDefault(-1),
                AmountType = model.AmountType ?? AmountType.All,
                Folders = model.Folders.Select(c => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel(c)).ToList(),
                TagIdList = model.TagIdList.Select(c => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel(c)).ToList()
            };
            
            // The procedure returns three result sets, typed in order as item rows, page data and
            // the adjustments offered for selection.
            var result = _uow.CallProcedure<AdjustmentItemShowModel, AdjustmentItemPageModel, AdjustmentSelectItem>(Domino.DataLayer.Constants.SqlStoreProcedures.SpAdjustmentItemFiltering, inputModel, false);

            // The page model is the first row of the second result set, and the item and
            // adjustment lists are attached to it.
            var pageModel = result.Item2.FirstOrDefault();
            pageModel.AdjustmentList = result.Item3;
            pageModel.List = result.Item1;

            return pageModel;
        }

        /// <summary>
        /// Sets each item's Path from the paths the tree service returns for the items' nodes. An
        /// item whose node has no returned path gets an empty string. The tree service is not
        /// called when the list has no items.
        /// </summary>
        private void AssignNodePaths(List<AdjustmentItemShowModel> list, int treeId)
        {
            if (!CollectionHelpers.HasItems(list))
                return;

            var nodesIds = list.Select(i => (int)i.NodeId).ToList();

            var result = treeService.GetPathOfNodes(nodesIds, false, treeId);

            list.ForEach(item =>
            {
                item.Path = result.Any(r => r.Id == (int)item.NodeId) ?
                    result.First(r => r.Id == (int)item.NodeId).Path :
                     string.Empty;
            });
        }
        
        /// <summary>
        /// Adds the positive and the negative debtor-minus-creditor parts, so the result is the net
        /// balance. For example, items (100, 0) and (0, 30) give 100 + (-30) = 70.
        /// </summary>
        private decimal CalculateAmountDifference(List<AdjustmentItem> allItems)
        {
            decimal positive = allItems.Where(a => (a.Debtor - a.Creditor) >= 0).Sum(a => (a.Debtor - a.Creditor));
            decimal negative = allItems.Where(a => (a.Debtor - a.Creditor) < 0).Sum(a => (a.Debtor - a.Creditor));
            return positive + negative;
        }

        /// <summary>
        /// Returns a query that is not yet run; it selects the period's items whose adjustment id
        /// is in the list.
        /// </summary>
        private IQueryable<AdjustmentItem> QueryItemsByPeriod(int periodId, List<int> adjustmentIds)
        {
            return adjustmentItemSet.Where(item => item.PeriodId == periodId && adjustmentIds.Contains((int)item.AdjustmentId));
             
        }

        /// <summary>
        /// Loads the title, period and tag string of the company's adjustments that have tags.
        /// Materializing with ToList first lets the split and int.Parse run in memory. For tag 7,
        /// an adjustment whose tags hold ids 3 and 7 gets IdCount 1 and counts as a use. Returns
        /// null when no adjustment uses the tag. Otherwise the error names the number of
        /// adjustments using it, the first one's title and its period title.
        /// </summary>
        public ErrorMessage IsTagAttachedToAnyAdjustment(int tagId, int companyId)
        {

            var temp = adjustmentSet.Where(a => a.CreatedByCategoryId == companyId && !string.IsNullOrEmpty(a.Tags)).Select(a => new { a.Title, a.PeriodId, a.Tags });
            var result = temp.ToList();

            var res = result
                .Select(a => new
                {
                    a.Title,
                    a.PeriodId,
                    IdCount = a.Tags.Split(Constants.ArrayDelimiter).Select(item => int.Parse(item)).Count(id => id == tagId)
                })
                .Where(a => a.IdCount > 0)
                .ToList();

            var tag = res.FirstOrDefault();

            if (tag == null) return null;

            var periodTitle = periods.FirstOrDefault(p => p.Id == tag.PeriodId).Title;

            return new ErrorMessage
            {
                Code = ErrorCodes.CantDeleteUsedAdjustmentTag,
                KeyValues =
                                {
                                    new KeyValuePair {Key = KeyValueKeys.Count, Value = $"({res.Count}تعدیل)"},
                                    new KeyValuePair {Key = KeyValueKeys.FieldName,Value = tag.Title},
                                    new KeyValuePair {Key = KeyValueKeys.Period, Value = periodTitle}
                                }
            };
        }

        /// <summary>
        /// Deactivation is refused if any adjustment has ConfirmationState.Change, and the error
        /// names the first such adjustment. For any target state, an error is also returned when
        /// none of the adjustments differs from that state.
        /// </summary>
        public ErrorMessage IsChangeAdjustmentStateTypePossible(List<Adjustment> adjustments, StateType stateType)
        {
            if (stateType == StateType.Inactive)
            {
                var adjWithConfirmedState = adjustments.FirstOrDefault(a => a.ConfirmationState == ConfirmationState.Change);

                if (adjWithConfirmedState != null)
                {
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.UnableToDisableAdjustmentDueToConfirmation,
                        KeyValues =
                                    {
                                        new KeyValuePair {Key = KeyValueKeys.Title,Value = adjWithConfirmedState.Title}
                                    }
                    };
                }
            }

            if (!CollectionHelpers.HasItems(adjustments.Where(a => a.StateType != stateType).ToList()))
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.NoAdjustmentToChangeStateType,
                };
            }
            return null;
        }

        /// <summary>
        /// Each adjustment is attached so its new state is tracked, and all changes are saved in
        /// one commit.
        /// </summary>
        public void ChangeAdjustmentsStateType(List<Adjustment> adjustments, StateType newState)
        {
            foreach (var item in adjustments)
            {
                adjustmentSet.Attach(item);
                item.StateType = newState;

            }
            _uow.Commit();
        }

        /// <summary>
        /// Returns an error when none of the adjustments differs from the requested confirmation
        /// state, otherwise null.
        /// </summary>
        public ErrorMessage IsChangeAdjustmentConfirmationPossible(List<Adjustment> adjustments, ConfirmationState confirmationState)
        {

            if (!CollectionHelpers.HasItems(adjustments.Where(a => a.ConfirmationState != confirmationState).ToList()))
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.NoAdjustmentToChangeConfirmationState,
                };
            }
            return null;
        }

        /// <summary>
        /// Sets each adjustment back to Temp, clears its confirming user and marks it changed, then
        /// commits once. Returns the ids of all adjustments it was given.
        /// </summary>
        public List<int> ChangeAdjustmentConfirmationToTemporary(List<Adjustment> adjustments)
        {
            foreach (var item in adjustments)
            {
                item.ConfirmationState = ConfirmationState.Temp;
                item.ConfirmedByUserId = string.Empty;
                _uow.MarkAsChanged(item);
            }
            _uow.Commit();

            return adjustments.Select(item => item.Id).ToList();
        }

        /// <summary>
        /// Loads the period's items of type Balance.
        /// </summary>
        private List<AdjustmentItem> GetItemsOfPeriodByType(int periodId)
      => adjustmentItemSet.Where(p => p.PeriodId == periodId && p.AdjustmentItemType == AdjustmentItemType.Balance).ToList();

        /// <summary>
        /// Each try queries for an adjustment in the same period with the same code, so codes are
        /// unique only within a period.
        /// </summary>
        private int GenerateUniqueCode(int PeriodId)
        {
            int code = GenerateRandomCode();
            while (adjustmentSet.Any(c => c.PeriodId == PeriodId && c.Code == code))
            {
                code = GenerateRandomCode();
            }
            return code;
        }

        /// <summary>
        /// The upper bound of Next is exclusive, so codes fall between 100000 and 129998.
        /// </summary>
        private int GenerateRandomCode() => new Random().Next(100000, 129999);

        #endregion
    }
}
