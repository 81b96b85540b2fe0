/*
 * Validates, creates, updates, reads and checks deletion of periods through Entity Framework sets
 * taken from one unit of work. Creation is two-step: ValidateBeforeCreate runs fluent validation
 * and then the uniqueness check, and Create saves the period without validating it again. Update
 * follows the same pattern, with ValidateBeforeUpdate first rejecting closed periods and
 * duplicates. IsPeriodUnique is shared by both validation paths. The injected company service is
 * only used to attach the company's value and name to the API model.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class PeriodService : IPeriodService
    {
        #region constructor
        public PeriodService(IMapper mapper, IUnitOfWork uow, IFluentValidationService validationService, ICompanyService companyService)
        {
            unitOfWork = uow;
            this.mapper = mapper;
            // All sets come from the same unit of work, so one Commit saves pending changes made
            // through any of them.
            periods = unitOfWork.Set<Period>();
            adjustments = unitOfWork.Set<Adjustment>();
            consolidatedPeriods = unitOfWork.Set<ConsolidatedPeriod>();
            Ownerships = unitOfWork.Set<Ownership>();
            this.validationService = validationService;
            this.companyService = companyService;
        }
        #endregion
        #region Fields
        private readonly IMapper mapper;
        private readonly IUnitOfWork unitOfWork;
        private readonly IDbSet<Period> periods;
        private readonly IDbSet<Adjustment> adjustments;
        private readonly IDbSet<ConsolidatedPeriod> consolidatedPeriods;
        private readonly IDbSet<Ownership> Ownerships;
        private readonly IFluentValidationService validationService;
        private readonly ICompanyService companyService;
        #endregion

        #region IPeriodService methods

        #region Create
        public bool IsPeriodUnique(PeriodUniquenessCheckModel model)
        {
            // Candidates share the company, audit state, period state, type and calendar day of
            // the end date (TruncateTime drops the time part); only Id and StartDate are loaded.
            var periodDates = periods.AsNoTracking().Where(c => c.CreatedByCategoryId == model.CompanyId && c.AuditState == model.AuditState && c.PeriodState == model.PeriodState && c.PeriodType == model.PeriodType && DbFunctions.TruncateTime(c.TimeEnd) == DbFunctions.TruncateTime(model.EndDate)).Select(p => new { p.Id, p.StartDate }).ToList();
            if (!periodDates.Any())
            {
                return true;
            }

            // An Id of zero or less means a new period, so any candidate with the same start date
            // is a duplicate. For an existing period, a match with its own Id is skipped: for
            // model Id 7, a candidate {7, same start} passes, while {9, same start} fails.
            return model.Id <= 0
                ? periodDates.All(c => c.StartDate != model.StartDate)
                : !periodDates.Any(c => c.StartDate == model.StartDate && c.Id != model.Id);
        }

        public List<ErrorMessage> ValidateBeforeCreate(PeriodAddModel model)
        {
            var errors = new List<ErrorMessage>();
            // Field validation errors are returned early, so the uniqueness query only runs on a
            // model that passed them.
            errors = validationService.Validate(model);
            if (errors.HasItems())
                return errors;

            var periodUniquenessCheckModel = mapper.Map<PeriodUniquenessCheckModel>(model);
            if (!IsPeriodUnique(periodUniquenessCheckModel))
            {
                errors.Add(new ErrorMessage(ErrorCodes.PeriodAlreadyExists));
            }

            return errors;
        }

        public PeriodViewModel Create(PeriodAddModel model)
        {
            var period = mapper.Map<Period>(model);
            period.InitializePeriod();
            periods.Add(period);
            // The period is committed before the summary and reference-period steps run, so they
            // receive a period that is already saved.
            unitOfWork.Commit();
            GenerateStandardPeriodSummaries(model.IsRootCompany, period);
            UpdateReferencePeriod(model.IsRootCompany, period);
            var periodViewModel = mapper.Map<PeriodViewModel>(period);
            periodViewModel.Added = true;
            return periodViewModel;

        }

        public int PeriodCount(int companyId)
        {
            return periods.Count(c => c.CreatedByCategoryId == companyId);
        }
        #endregion

        #region Update

        public ErrorMessage ValidateBeforeUpdate(PeriodViewModel model)
        {
            var period = periods.Find(model.Id);
            // A closed period is rejected before uniqueness is checked, so a closed period that is
            // also a duplicate reports only the closed error.
            if (period.Closed)
                return new ErrorMessage { Code = ErrorCodes.ClosedPeriodUpdateFailed };
            var periodUniquenessCheckModel = mapper.Map<PeriodUniquenessCheckModel>(model);
            if (!IsPeriodUnique(periodUniquenessCheckModel))
            {
                return new ErrorMessage(ErrorCodes.PeriodAlreadyExists);
            }

            return null;
        }

        public PeriodViewModel Update(PeriodViewModel model)
        {
            // Only state, type, audit state and description are copied; other values on the model
            // are ignored and nothing is validated here.
            var period = periods.Find(model.Id);
            period.PeriodState = model.PeriodState;
            period.PeriodType = model.PeriodType;
            period.AuditState = model.AuditState;
            period.Description = model.Description;
            unitOfWork.MarkAsChanged(period);
            unitOfWork.Commit();
            return mapper.Map<PeriodViewModel>(period);
        }

        #endregion

        #region Read
        public Period GetPeriod(int id)
        {
            return periods.Find(id);
        }

        public int GetReferencePeriodId(int id)
        {
            // Yields 0 both when no period has this id and when its ReferencePeriod is null.
            return periods.FirstOrDefault(s => s.Id == id)?.ReferencePeriod ?? 0;
        }

        public PeriodApiModel GetPeriodInfo(int id)
        {
            var period = periods.FirstOrDefault(item => item.Id == id);

            if (period == null)
                return null;

            // The company is looked up by the creating company id together with the period's
            // reference period.
            var company = companyService.Get<SelectItem>(period.CreatedByCategoryId, period.ReferencePeriod);
            var model = mapper.Map<PeriodApiModel>(period);
            model.CompanyId = company.Value;
            model.CompanyName = company.Text;

            return model;
        }

        public List<Period> GetPeriodList(List<int> idList)
        {
            // Results are untracked, so edits to the returned entities are not saved by Commit.
            return periods.AsNoTracking().Where(item => idList.Contains(item.Id)).ToList();
        }

        public List<Period> GetPeriodList()
        {
            return periods.AsNoTracking().ToList();
        }

        public List<Period> GetPeriodList(Expression<Func<Period, bool>> predicate)
        {
            return periods.AsNoTracking().Where(predicate).ToList();
        }
        #endregion
        #region Other

        public List<ComparativePeriod> GetPeriodComparatives(int periodId)
        {
            return GetPeriod(periodId).ComparativePeriods;
        }

        public List<ComparativePeriod> GetFirstAndSecondComparatives(int periodId)
        {
            // Keeps only the comparatives whose Order is below 3.
            return GetPeriod(periodId).ComparativePeriods.Where(c => c.Order < 3).ToList();
        }

        public List<ComparativePeriodSelectItem> GetComparativesSelectList(int periodId, bool addCurrent = false)
        {
            var list = new List<ComparativePeriodSelectItem>();
            // When requested, the current period goes first with Value 0 and IsCurrent set, so it
            // sorts ahead of the comparatives.
            if (addCurrent)
                list.Add(new ComparativePeriodSelectItem
                {
                    Text = DateManager.PeriodTitle,
                    Value = 0,
                    IsCurrent = true
                });
            var period = GetPeriod(periodId);
            // Comparatives are listed by Order, and each title comes from a separate lookup by the
            // comparative's Id; Text is null when no such period exists.
            if (period.ComparativePeriods.HasItems())
                period.ComparativePeriods.OrderBy(c => c.Order)
                    .ToList()
                    .ForEach(item => list.Add(new ComparativePeriodSelectItem { Value = item.Id, Text = GetPeriod(item.Id)?.Title }));
            return list;
        }

        public ErrorMessage CheckPeriodToDelete(PeriodDeleteModel model, Period period = null)
        {
            // A period the caller has already loaded can be passed in to skip the query.
            period = period ?? periods.FirstOrDefault(c => c.Id == model.Id);
            if (period == null)
            {
                return new ErrorMessage { Code = ErrorCodes.RecordNotFound };
            }

            if (period.Closed)
            {
                return new ErrorMessage { Code = ErrorCodes.ClosedPeriodDeleteFailed };
            }

            // Submitted and confirmed periods cannot be deleted; every other submit state falls
            // through to the item checks.
            switch (period.SubmitState)
            {
                case SubmitState.Submitted:
                    return new ErrorMessage { Code = ErrorCodes.SubmittedPeriodDeleteFailed };
                case SubmitState.Confirmed:
                    return new ErrorMessage { Code = ErrorCodes.ConfirmedPeriodDeleteFailed };
            }
            // For a group company removing the DCA item, deletion is refused while any period
            // names this one as its GroupPeriod; the lookup uses model.Id.
            if (model.CompanyType == CompanyType.Group && model.Items.Contains(PeriodItem.DCA))
            {
                if (periods.Any(c => c.GroupPeriod == model.Id))
                {
                    return new ErrorMessage { Code = ErrorCodes.ReferencedPeriodDeleteFailed };
                }
            }

            // For a simple company, a request whose only item is the transfer policy is refused.
            if (model.CompanyType == CompanyType.Simple && model.Items.Count == 1 && model.Items.Contains(PeriodItem.TransferPolicy))
            {
                return new ErrorMessage { Code = ErrorCodes.SelectedPeriodItemIsNotRemovable };
            }

            // The last check is whether the selected items keep their dependencies for this
            // company type; null means the deletion may go ahead.
            if (!(PeriodSummery.DependencyObserved(model.Items, model.CompanyType)))
            {
                return new ErrorMessage { Code = ErrorCodes.DependencyNotComplete };
            }

            return null;
        }


        #endregion

        #endregion
    }
}
