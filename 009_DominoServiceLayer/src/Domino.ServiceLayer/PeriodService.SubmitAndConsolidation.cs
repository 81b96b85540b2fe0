using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Domino.DataLayer.Context;
using Domino.DataLayer.Contracts;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.CommonResource;
using Domino.Security;
using Domino.ActionLogger;


namespace Domino.ServiceLayer
    {

    public partial class PeriodService : IPeriodService
        {
        #region Private Methods

        /// <summary>
        /// The reference period is either the period itself or its group period's reference. It is
        /// 0 when the group period is not found. The in-memory entity is then set to match what was
        /// written.
        /// </summary>
        private void UpdateReferencePeriod(bool referencesToSelf, Period period)
            {
            var referencePeriodId = referencesToSelf
                    ? period.Id
                    : periods.FirstOrDefault(model => model.Id == period.GroupPeriod)?.ReferencePeriod ?? 0;


            unitOfWork.UpdateFromQuery<Period>(
                model => model.Id == period.Id,
                p => new Period { ReferencePeriod = referencePeriodId });

            period.ReferencePeriod = referencePeriodId;
        }

        private Period SubmitPeriod(PeriodSubmitModel model)
            {

            // Precondition: the period must exist. Find returns the tracked entity, and changes
            // are only marked here, not committed.
            var period = periods.Find(model.PeriodId);
            // The magazine file is stored only on Received with a non-empty id. Otherwise the
            // previous value stays.
            if (model.SubmitState == SubmitState.Received && !string.IsNullOrEmpty(model.MagazineFileId))
                period.SubmittedMagazine = model.MagazineFileId;
            period.SubmitState = model.SubmitState;

            unitOfWork.MarkAsChanged(period);
            return period;
            }

        private ErrorMessage ValidateClosing(PeriodClosingModel model, Period period)
            {
            // The adjustment variance check runs first and applies to every company type. Only
            // Filiale periods also get the uncertain-period check below.
            if (model.AdjustmentsWithVariance != null && model.AdjustmentsWithVariance.Any())
                return new ErrorMessage { Code = ErrorCodes.PeriodCantBeClosed, KeyValues = new List<KeyValuePair> { new KeyValuePair { Key = PeriodSummaryFields.AdjustingCategories, Value = string.Join(Characters.Comma, model.AdjustmentsWithVariance) } } };
            if (model.CompanyType != CompanyType.Filiale) return null;
            var categories = companyService.GetGroupChildren<CompanyViewModel>(model.CompanyId, period.ReferencePeriod).Select(c => c.Id).ToList();
            // AddMonths clamps the day, so an end on the 31st three months after a 30-day month
            // gives the 30th.
            var before3Month = period.TimeEnd.AddMonths(-3);
            // Closing is blocked by any child company period that is Received, tied to this
            // period, and ends within the three months up to this period's end. The check compares
            // dates only, and both bounds are inclusive.
            var uncertainPeriodsExist = periods.Any(
                model1 => categories.Contains(model1.CreatedByCategoryId) &&
                          model1.SubmitState == SubmitState.Received &&
                          model1.GroupPeriod == period.Id &&
                            DbFunctions.TruncateTime(model1.TimeEnd) >= DbFunctions.TruncateTime(before3Month) &&
                            DbFunctions.TruncateTime(model1.TimeEnd) <= DbFunctions.TruncateTime(period.TimeEnd));
            return uncertainPeriodsExist ? new ErrorMessage { Code = ErrorCodes.UncertainPeriodsFound } : null;
            }

        private IEnumerable<Period> GetSubmittedPeriodsInGroup(int referencePeriod)
            {
            // Everything not in Draft counts, and matching is on GroupPeriod.
            return periods.AsNoTracking().Where(a => a.SubmitState != SubmitState.Draft
                                                        && a.GroupPeriod == referencePeriod).ToList();
            }


        private void CreateOwnershipViewModels(List<ConsolidatedPeriodModel> models, List<ConsolidatedPeriod> periods)
            {
            // Rows for entries with Exists false are deleted, then removed from the shared list.
            // This keeps UpdateConsolidationSteps from marking deleted rows as changed.
            var deletedIds = models.Where(t => !t.Exists).Select(t => t.Id).ToList();
            if (!deletedIds.Any()) return;
            unitOfWork.DeleteThisRange(periods.Where(p => deletedIds.Contains(p.CompanyPeriodId)));
            periods.RemoveAll(t => deletedIds.Any(q => t.CompanyPeriodId == q));
            }

        private async Task ProcessConsolidationAsync(ConsolidationProcessModel model)
            {
            await UpdateConsolidationInPeriodAsync(model);
            }

        private void UpdateConsolidationSteps(List<ConsolidatedPeriodModel> models, List<ConsolidatedPeriod> periods)
            {
            // Entries set to NotConsolidated are not written. Entries with no matching row by
            // CompanyPeriodId are skipped.
            var changedModels = models.Where(p => !p.Step.Equals(ConsolidationStep.NotConsolidated)).ToList();
            if (!changedModels.Any()) return;

            foreach (var model in changedModels)
                {
                var ConsolidatedPeriod = periods.FirstOrDefault(p => p.CompanyPeriodId == model.Id);
                if (ConsolidatedPeriod == null) continue;
                ConsolidatedPeriod.ConsolidationStep = model.Step;
                unitOfWork.MarkAsChanged(ConsolidatedPeriod);
                }

            }
        #endregion

        #region Public Methods


        /// <inheritdoc />
        public List<int> GetAllEnabledPeriods()
            {
            return periods.Where(a => !a.Archived).Select(a => a.Id).ToList();
            }



        /// <inheritdoc />
        public int GetPeriodComparative(int periodId, int comparativeType)
            {
            // The comparative type is matched against Order, and 0 means none. Precondition: the
            // period must exist.
            return GetPeriod(periodId).ComparativePeriods.FirstOrDefault(comparativePeriod => comparativePeriod.Order == comparativeType)?.Id ?? 0;
            }

        /// <summary>
        /// Gets the current period of the user's company
        /// </summary>
        /// <param name="companyId">Company Id of the user</param>
        /// <param name="selectedPeriodId">Selected period Id of the user</param>
        /// <returns>Id of the current period of the user</returns>
        public int GetCurrentPeriodIdForUser(int companyId, int selectedPeriodId, List<ActivePeriod> activePeriods)
            {
            // The lookup falls back in order: the selected period if the company owns it, then the
            // company's active period if it owns that, then its most recently created period. The
            // result is 0 when the company has none.
            var selectedPeriod = GetPeriod(selectedPeriodId);
            if (selectedPeriod != null && selectedPeriod.CreatedByCategoryId == companyId)
                {
                return selectedPeriodId;
                }

            var activePeriod = activePeriods.FirstOrDefault(t => t.CompanyId == companyId);
            if (activePeriod != null)
                {
                var selectedActivePeriod = GetPeriod(activePeriod.PeriodId);
                if (selectedActivePeriod != null && selectedActivePeriod.CreatedByCategoryId == companyId)
                    {
                    return activePeriod.PeriodId;
                    }
                }

            var period = periods.AsNoTracking().Where(a => a.CreatedByCategoryId == companyId).OrderByDescending(a => a.TimeCreated).FirstOrDefault();

            return period?.Id ?? 0;

            }


        public SelectItem NumberOfConsolidatedPeriodsInPeriod(int periodId)
            {
            SelectItem result = null;
            var result1 = consolidatedPeriods.Count(consoPeriod => consoPeriod.GroupPeriodId == periodId);
            result = new SelectItem { Text = PeriodSummaryFields.ConsolidatedPeriods, Value = result1 };
            return result;
            }


        public MagazinePeriodsModel GetPeriodsForCreateMagazine(int currentPeriodId, int companyId)
            {
            // Precondition: the current period must exist, because First throws otherwise. The
            // current period is removed from the selectable list, and Remove does nothing when it
            // is absent.
            var period = periods.AsNoTracking().First(a => a.Id == currentPeriodId);
            var res = GetSelectList(companyId);
            var current = res.FirstOrDefault(t => t.Value == currentPeriodId);
            res.Remove(current);
            var model = new MagazinePeriodsModel
                        {
                        CurrentPeriodId = period.Id,
                        CurrentPeriodTitle = period.Title,
                        ComparativePeriods = period.ComparativePeriods,
                        SelectivePeriods = res
                        };
            ApplyPeriodSubmit(model.ComparativePeriods);
            // Comparative periods are returned sorted by Order.
            model.ComparativePeriods = model.ComparativePeriods.OrderBy(p => p.Order).ToList();
            return model;
            }

        public PageModel<SubmittedPeriodModel> ReceivedPeriods(SubmittedPeriodsFilterModel model)
            {
            int total;
            var periods = GetSubmittedPeriods(model, out total);
            return new PageModel<SubmittedPeriodModel> { Total = total, List = periods };
            }
        #endregion
        }
    }
