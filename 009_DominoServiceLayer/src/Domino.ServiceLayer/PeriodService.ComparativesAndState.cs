/*
 * Handles a period's deletion, comparative periods, enable/disable state, submission, closing,
 * archiving and summary lookup for the shared partial PeriodService. Most actions come in pairs: a
 * Check or Validate method loads the period and returns an ErrorMessage, or null when the action
 * is allowed, and a separate change method reloads the period by id and changes it. The change
 * method then marks it changed through unitOfWork and maps it to a view model with AutoMapper. The
 * change methods repeat none of the checks, so calling the matching check first is up to the
 * caller. Deletion and the summary go through stored procedures rather than the entity set.
 */
using Domino.DataLayer.Constants;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.DomainClasses.BaseModels;
using Domino.ViewModels;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.Utility;
using System;

namespace Domino.ServiceLayer
{
    public partial class PeriodService : IPeriodService
    {
        /// <summary>
        /// A complete delete sends an empty parts list and relies on the CompleteDelete flag. A
        /// partial delete turns the chosen items and company type into text entries through
        /// PeriodSummery.CustomDeleteParts and wraps each one as a DbTextListModel row for the
        /// procedure.
        /// </summary>
        public void DeletePeriod(PeriodDeleteModel model)
        {
            var customDeleteParts = model.CompleteDelete ?
                new List<DbTextListModel>() :
                PeriodSummery.CustomDeleteParts(model.Items, model.CompanyType)
                    .Select(item => new DbTextListModel { Text = item })
                    .ToList();

            // The whole deletion runs inside the stored procedure; no entity is loaded or tracked
            // here.
            unitOfWork.CallProcedure(SqlStoreProcedures.SpPeriodDelete, new SpPeriodDeleteInput
            {
                PeriodId = model.Id,
                CompleteDelete = model.CompleteDelete,
                CompanyType = model.CompanyType,
                CustomParts = customDeleteParts
            });
        }

        public ComparativePeriodsViewModel GetPeriodToSetComparatives(int id, int activeCompanyId)
        {
            var query = periods.Find(id);

            var model = mapper.Map<Period, ComparativePeriodsViewModel>(query);
            // Padding has to come before the sort because FillNullComparative appends its
            // placeholders at the end of the list.
            FillNullComparative(model.ComparativePeriods);
            model.ComparativePeriods = model.ComparativePeriods.OrderBy(item => item.Order).ToList();
            model.List = GetSelectList(activeCompanyId);

            return model;
        }

        /// <summary>
        /// Orders are treated as 1-based slot numbers. For example, orders {1,3,4} give a max of 4
        /// against a count of 3, so a placeholder with Order 2 is appended. With {1,2,3} the count
        /// equals the max and the method returns at once.
        /// </summary>
        private void FillNullComparative(List<ComparativePeriod> comparativePeriods)
        {
            if (!CollectionHelpers.HasItems(comparativePeriods))
                return;

            var maxOrder = comparativePeriods.Max(item => item.Order);
            if (comparativePeriods.Count() == maxOrder)
                return;

            for (int i = 0; i < maxOrder; i++)
            {
                if (comparativePeriods.Any(item => item.Order == i + 1))
                    continue;

                // Id 0 marks an empty slot, the same value that validation and UpdateComparatives
                // treat as no period.
                comparativePeriods.Add(new ComparativePeriod { Order = (i + 1), Id = 0 });
            }
        }

        public List<Period> GetAllPeriodsOfCompany(int companyId)
        {
            return periods.Where(item => item.CreatedByCategoryId == companyId).ToList();
        }

        /// <summary>
        /// Uses the same creator filter as GetAllPeriodsOfCompany but projects only the ids.
        /// </summary>
        public List<int> GetAllPeriodsOfCompanyIdList(int companyId)
        {
            return periods.Where(item => item.CreatedByCategoryId == companyId).Select(item => item.Id).ToList();
        }

        #region Comparative

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned: archived, closed,
        /// disabled, more than 15 rows, a repeated non-zero id, then a filled row after an empty
        /// one. A null result means every check passed.
        /// </summary>
        public ErrorMessage ValidateBeforeUpdateComparatives(List<ComparativePeriod> comparativePeriods, Period currentPeriod)
        {
            if (currentPeriod.Archived)
                return new ErrorMessage { Code = ErrorCodes.ComparativeCantForArchivedPeriod };

            if (currentPeriod.Closed)
                return new ErrorMessage { Code = ErrorCodes.ComparativeCantForClosedPeriod };

            if (currentPeriod.StateType == StateType.Disabled)
                return new ErrorMessage { Code = ErrorCodes.ComparativeCantForDisabledPeriod };

            // Reassigns only the local variable, so the caller's list keeps its own order.
            comparativePeriods = comparativePeriods.OrderBy(item => item.Order).ToList();

            // The count includes empty placeholder rows with Id 0.
            if (comparativePeriods.Count > 15)
                return new ErrorMessage(ErrorCodes.ComparativePeriodsMax);

            //id dar ruandomha baresi shavad
            var duplicateRecords = comparativePeriods
                .Where(item => item.Id != 0)
                .GroupBy(item => item.Id)
                .Where(item => item.Count() > 1)
                .ToDictionary(item => item.Key, item => item.Count());

            // Only the first repeated id is reported, and its title is fetched through GetPeriod
            // for the message.
            if (duplicateRecords.Any())
            {
                var period = GetPeriod(duplicateRecords.FirstOrDefault().Key);

                return new ErrorMessage(ErrorCodes.RepeatedComparativePeriod, new KeyValuePair { Key = "periodTitle", Value = period.Title });
            }

            //taribe id ha behdorost bashad
            for (int i = 0; i < comparativePeriods.Count; i++)
            {
                // Empty rows may only trail. Ids [5, 0, 7] by order fail at i = 2, and "2" is sent
                // as the row, while [5, 7, 0] passes.
                if (i != 0 && comparativePeriods[i - 1].Id == 0 && comparativePeriods[i].Id > 0)
                {
                    return new ErrorMessage(ErrorCodes.UnorderedComparativePeriodFound, new KeyValuePair { Key = "row", Value = string.Format("{0}", i) });
                }
            }

            return null;
        }

        public PeriodViewModel UpdateComparatives(ComparativePeriodsViewModel model)
        {
            var period = periods.Find(model.Id);

            // Placeholder rows with Id 0 are dropped before the entity replaces its comparatives.
            // ComparativeWarning is then cleared and the change is committed.
            period.UpdateComparatives(model.ComparativePeriods.Where(item => item.Id != 0).ToList());
            period.ComparativeWarning = false;
            unitOfWork.MarkAsChanged(period);
            unitOfWork.Commit();

            return mapper.Map<PeriodViewModel>(period);
        }

        /// <summary>
        /// Compares by Order rather than by Id and returns order numbers. Take current {1:A, 2:B}
        /// and edited {2:C, 3:D}: order 1 is reported as removed, 3 as added, and 2 as changed
        /// because both ids are non-zero and differ. A slot that goes to or from Id 0 at the same
        /// order is not reported.
        /// </summary>
        public List<int> FindChangedComparativePeriods(List<ComparativePeriod> currentComparatives, List<ComparativePeriod> editedComparatives)
        {
            var result = new List<int>();

            #region Find new and deleted comparatives

            var currentIds = currentComparatives.Select(item => item.Order).ToList();
            var editedIds = editedComparatives.Select(item => item.Order).ToList();

            result.AddRange(currentIds.Except(editedIds));
            result.AddRange(editedIds.Except(currentIds));

            #endregion

            #region Find updated comparatives

            var intersectOrderOfComparatives = currentIds.Intersect(editedIds).ToList();

            foreach (var order in intersectOrderOfComparatives)
            {
                // If an order appears more than once, only its first row is compared.
                var currentId = currentComparatives.FirstOrDefault(item => item.Order == order)?.Id ?? 0;
                var editedId = editedComparatives.FirstOrDefault(item => item.Order == order)?.Id ?? 0;

                if (currentId != 0 && editedId != 0 && currentId != editedId)
                {
                    result.Add(order);
                }
            }

            #endregion

            return result;
        }

        #endregion

        #region ChangeState

        /// <summary>
        /// Only the first id in IdList is used. Disabling is refused for a closed period or one
        /// that is submitted or reviewed, while enabling only requires the period to exist. A
        /// response whose Errors list stays empty means the state was saved.
        /// </summary>
        public CommonResponse ChangePeriodState(BaseChangeStateTypeModel<int> model)
        {
            CommonResponse response = new CommonResponse();
            var id = CollectionHelpers.GetFirstItem(model.IdList);
            var period = periods.Find(id);

            if (period == null)
            {
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.RecordNotFound });
                return response;
            }

            if (model.StateType == StateType.Disabled && period.Closed)
            {
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.PeriodCantBeDisabledDueToClosed });
                return response;
            }

            if (model.StateType == StateType.Disabled)
            {
                if (period.SubmitState == SubmitState.Submitted || period.SubmitState == SubmitState.Reviewed)
                {
                    response.Errors.Add(new ErrorMessage
                    {
                        Code = ErrorCodes.PeriodCantBeDisabledDueToSubmission
                    });
                    return response;
                }
            }

            period.StateType = model.StateType;

            unitOfWork.MarkAsChanged(period);
            unitOfWork.Commit();

            return response;
        }

        /// <summary>
        /// The branch depends on whether the requester's CreatedByCategoryId matches the period's
        /// creator. For its own period, submitting requires a closed period, a magazine file id and
        /// no unmapped trees, whose names are joined with commas into the message.
        /// </summary>
        public ErrorMessage CheckPeriodToChangeSubmitState(PeriodSubmitModel model)
        {
            var period = periods.Find(model.PeriodId);

            if (period == null)
            {
                return new ErrorMessage { Code = ErrorCodes.RecordNotFound };
            }

            #region Check for self
            if(model.CreatedByCategoryId == period.CreatedByCategoryId)
            {
                if (model.SubmitState == SubmitState.Submitted && !period.Closed)
                {
                    return new ErrorMessage { Code = ErrorCodes.PeriodCantBeSubmitted };
                }

                if (model.SubmitState == SubmitState.Submitted && string.IsNullOrEmpty(model.MagazineFileId))
                {
                    return new ErrorMessage { Code = ErrorCodes.RequiredMagazineToSubmit };
                }
                if (model.SubmitState == SubmitState.Submitted && model.UnmappedTrees != null && CollectionHelpers.HasItems(model.UnmappedTrees))
                {
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.PeriodCantBeSubmittedDueToUnmappedNode,
                        KeyValues =
                        {
                            new KeyValuePair {Key ="treesName",Value = string.Join(",",model.UnmappedTrees)}
                        }
                    };
                }
            }
            #endregion

            #region Check for affiliate
            else
            {
                // For another company's period, a period already rejected cannot change. A
                // rejection is also refused when the period appears as a company period in a
                // consolidated group.
                ErrorMessage message = null;
                    if (period.SubmitState == SubmitState.Rejected)
                    {
                        message = new ErrorMessage { Code = ErrorCodes.RejectedPeriodCantBeChanged };
                    }
                    else if (model.SubmitState == SubmitState.Rejected)
                    {
                        ConsolidatedPeriod consolidatedPeriod = consolidatedPeriods.FirstOrDefault(_ => _.CompanyPeriodId == model.PeriodId);
                        if (consolidatedPeriod != null)
                        {
                            var groupPeriod = periods.FirstOrDefault(_ => _.Id == consolidatedPeriod.GroupPeriodId);
                            // The group period's title goes under the key "treesName". If no group
                            // period is found, the value stays null.
                            message = new ErrorMessage { Code = ErrorCodes.ConsolidatedPeriodCantBeRejected, KeyValues = { new KeyValuePair {Key ="treesName",Value = groupPeriod?.Title } } };
                        }
                    }
                    #endregion
                    return message;
            }
            return null;
        }

        public PeriodViewModel ChangeSelfPeriodSubmit(PeriodSubmitModel model)
        {
            var period = SubmitPeriod(model);
            return mapper.Map<PeriodViewModel>(period);
        }

        public SubmittedPeriodModel ChangeAffiliatePeriodSubmit(PeriodSubmitModel model)
        {
            // Besides the shared SubmitPeriod step, looks up the company as of the period's
            // ReferencePeriod to fill CompanyName, which stays null when no company is found.
            var period = SubmitPeriod(model);
            var periodModel = mapper.Map<SubmittedPeriodModel>(period);
            periodModel.CompanyName = companyService.Get(periodModel.CompanyId, period.ReferencePeriod)?.Name;
            return periodModel;
        }

        #endregion

        #region ChangeClose

        public ErrorMessage CheckPeriodToChangeCloseState(PeriodClosingModel model)
        {
            var period = periods.Find(model.Id);
            if (period == null)
            {
                return new ErrorMessage { Code = ErrorCodes.RecordNotFound };
            }

            // Closing is handed to ValidateClosing; reopening is refused while the period is
            // submitted or reviewed.
            if (model.Closed)
            {
                var errorMessage = ValidateClosing(model, period);
                if (errorMessage != null)
                    return errorMessage;
            }

            else if (period.SubmitState == SubmitState.Reviewed || period.SubmitState == SubmitState.Submitted)
            {
                return new ErrorMessage { Code = ErrorCodes.SubmittedPeriodCantBeOpen };
            }
            return null;
        }

        public PeriodViewModel ChangePeriodClosingState(PeriodClosingModel model)
        {
            var period = periods.Find(model.Id);
            // Unlike the other change methods, this one only marks the period changed and calls no
            // Commit here.
            period.Closed = model.Closed;

            unitOfWork.MarkAsChanged(period);

            return mapper.Map<PeriodViewModel>(period);
        }

        #endregion

        #region Archive

        public ErrorMessage CheckPeriodToChangeArchiveState(int id)
        {
            var period = periods.Find(id);
            if (period == null)
            {
                return new ErrorMessage { Code = ErrorCodes.RecordNotFound };
            }

            // Both rules apply only while the period is not yet archived, so unarchiving needs
            // nothing beyond the period existing. Of the submit states, only Submitted blocks
            // archiving here.
            if (!period.Archived && !period.Closed)
            {
                return new ErrorMessage { Code = ErrorCodes.OpenPeriodCantBeArchived };
            }

            if (!period.Archived && period.SubmitState == SubmitState.Submitted)
            {
                return new ErrorMessage { Code = ErrorCodes.PeriodCantBeArchivedDueToSubmission };
            }
            return null;
        }

        public PeriodViewModel ArchivePeriod(int id)
        {
            var period = periods.Find(id);

            // Toggles the flag, so the same call archives or unarchives depending on the current
            // value.
            period.Archived = !period.Archived;

            unitOfWork.MarkAsChanged(period);
            unitOfWork.Commit();
            return mapper.Map<PeriodViewModel>(period);
        }

        #endregion
        #region PeriodSummary

        public List<SelectItem> GetPeriodSummary(int periodId, CompanyType companyType)
        {
            // Each row the procedure returns is read straight into a SelectItem.
            return unitOfWork.CallProcedure<SelectItem>(SqlStoreProcedures.SpGetPeriodSummary, new SpPeriodIdCompanyTypeInput
            {
                PeriodId = periodId,
                CompanyType = companyType
            }, false).ToList();
        }

        #endregion
    }
}
