/*
 * Handles period queries for filter pages and select lists, upkeep of comparative-period lists,
 * helpers for group consolidation and mapping of Period entities to view models. Every list query
 * scopes periods by CreatedByCategoryId, and most of them hide archived ones. Filtering by Persian
 * calendar date runs in memory after ToList, because LINQ to Entities cannot translate
 * PersianCalendar calls. Changes go through unitOfWork.MarkAsChanged followed by Commit.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// دوره ها: عضوهایی از IPeriodService و کمکی ها
    /// </summary>
    public partial class PeriodService
    {
        #region Filter and select lists

        /// <summary>
        /// The query starts with the company's periods and is read without change tracking. Each
        /// optional filter is added only when it has a value.
        /// </summary>
        public PageModel<PeriodViewModel> FilterBy(PeriodFilterModel model)
        {
            var companyId = model.CompanyId;
            var query = periods.AsNoTracking().Where(p => p.CreatedByCategoryId == companyId);
            if (!model.ShowArchived)
                query = query.Where(p => !p.Archived);
            if (model.StateType.HasValue)
            {
                // The value is copied into a local, so the query expression captures a plain value
                // instead of the nullable property.
                var stateType = model.StateType.Value;
                query = query.Where(p => p.StateType == stateType);
            }
            if (model.AuditState.HasValue)
            {
                var auditState = model.AuditState.Value;
                query = query.Where(p => p.AuditState == auditState);
            }
            if (model.PeriodType.HasValue)
            {
                var periodType = model.PeriodType.Value;
                query = query.Where(p => p.PeriodType == periodType);
            }
            if (model.PeriodState.HasValue)
            {
                var periodState = model.PeriodState.Value;
                query = query.Where(p => p.PeriodState == periodState);
            }
            if (model.SubmitState.HasValue)
            {
                var submitState = model.SubmitState.Value;
                query = query.Where(p => p.SubmitState == submitState);
            }
            if (model.Closed.HasValue)
            {
                var closed = model.Closed.Value;
                query = query.Where(p => p.Closed == closed);
            }
            // A search key matches a substring of the title or the description.
            if (!string.IsNullOrWhiteSpace(model.SearchKey))
                query = query.Where(p => p.Title.Contains(model.SearchKey) || p.Description.Contains(model.SearchKey));

            // The periods are loaded before the Persian year, month and day filter runs. Total
            // counts the periods after that filter but before paging, and sorting by the named
            // property and direction is done on the view models.
            var list = query.ToList().Where(p => IsInPersianDate(p.TimeEnd, model.Year, model.Month, model.Day)).ToList();
            var viewModels = mapper.Map<List<PeriodViewModel>>(list);
            return new PageModel<PeriodViewModel>
            {
                Total = viewModels.Count,
                List = viewModels.OrderBy(model.SortProperty, (int)model.SortDirection).Paging(model.PageNumber, model.PageSize).ToList()
            };
        }

        public List<PeriodSelectItem> GetSelectList(int activeCompanyId)
        {
            // The company's non-archived periods, with the latest end date first.
            return periods.AsNoTracking()
                .Where(p => p.CreatedByCategoryId == activeCompanyId && !p.Archived)
                .OrderByDescending(p => p.TimeEnd)
                .ToList()
                .Select(ToPeriodSelectItem)
                .ToList();
        }

        public List<PeriodSelectItem> GetParentPeriodSelectList(GetParentPeriodsModel model)
        {
            // A root company, or a RootId that is zero or negative, has no parent periods.
            if (model.IsRoot || model.RootId <= 0)
                return new List<PeriodSelectItem>();

            // Only the date part is compared. TruncateTime drops the time of day on the database
            // side, so a parent period ending on the same day matches whatever its time.
            var endDate = model.EndDate.Date;
            return periods.AsNoTracking()
                .Where(p => p.CreatedByCategoryId == model.RootId && !p.Archived &&
                            DbFunctions.TruncateTime(p.TimeEnd) == endDate)
                .OrderByDescending(p => p.TimeEnd)
                .ToList()
                .Select(ToPeriodSelectItem)
                .ToList();
        }

        public List<PeriodSelectItem> DestinationPeriodsForCopy(int sourcePeriodId, int companyId)
        {
            // The source period, closed periods and archived periods cannot receive the copy.
            return periods.AsNoTracking()
                .Where(p => p.CreatedByCategoryId == companyId && p.Id != sourcePeriodId && !p.Closed && !p.Archived)
                .OrderByDescending(p => p.TimeEnd)
                .ToList()
                .Select(ToPeriodSelectItem)
                .ToList();
        }

        public List<CompanyPeriodOption> FillPeriodInfoForCompanyOptions(List<CompanyPeriodOption> companies, List<ActivePeriod> userLastActivatedPeriods)
        {
            // All companies' periods are loaded in one query and then split per company in memory.
            var companyIds = companies.Select(c => c.Id).ToList();
            var companyPeriods = periods.AsNoTracking()
                .Where(p => companyIds.Contains(p.CreatedByCategoryId) && !p.Archived)
                .OrderByDescending(p => p.TimeEnd)
                .ToList();
            foreach (var company in companies)
            {
                // The user's last activated period for this company. It is 0 when none is recorded
                // or when the list is null.
                var activePeriodId = userLastActivatedPeriods?.FirstOrDefault(a => a.CompanyId == company.Id)?.PeriodId ?? 0;
                company.Periods = companyPeriods.Where(p => p.CreatedByCategoryId == company.Id).Select(ToPeriodInfo).ToList();
                company.Periods.ForEach(p => p.Selected = p.Id == activePeriodId);
            }

            return companies;
        }

        public List<CompanyPeriodOption> FillPeriodInfoForCompanyOptions(List<CompanyPeriodOption> companies, PeriodListFilterModel model)
        {
            foreach (var company in companies)
            {
                // Runs one query per company through GetCustomPeriodList. The day filter is not
                // passed on.
                company.Periods = GetCustomPeriodList(new PeriodListFilterModel
                {
                    ActiveCompanyId = company.Id,
                    Year = model.Year,
                    Month = model.Month,
                    DefaultList = model.DefaultList
                });
            }

            return companies;
        }

        public List<PeriodInfo> GetCustomPeriodList(PeriodListFilterModel model)
        {
            // Like GetSelectList, but with the Persian year and month filter applied in memory.
            // The day is always ignored here.
            return periods.AsNoTracking()
                .Where(p => p.CreatedByCategoryId == model.ActiveCompanyId && !p.Archived)
                .OrderByDescending(p => p.TimeEnd)
                .ToList()
                .Where(p => IsInPersianDate(p.TimeEnd, model.Year, model.Month, null))
                .Select(ToPeriodInfo)
                .ToList();
        }

        #endregion

        #region Comparatives

        public Tuple<ErrorMessage, List<PeriodViewModel>> DeletePeriodFromComparatives(int periodId, int companyId)
        {
            // Only other periods of the company that have a non-empty Comparatives string can
            // reference the deleted period.
            var candidates = periods.Where(p => p.CreatedByCategoryId == companyId && p.Id != periodId && p.Comparatives != null && p.Comparatives != string.Empty).ToList();
            var changed = new List<Period>();
            foreach (var period in candidates)
            {
                var comparatives = period.ComparativePeriods;
                // Periods whose comparative list did not contain the deleted period are skipped,
                // and only changed ones are flagged and saved.
                if (comparatives.RemoveAll(c => c.Id == periodId) == 0)
                    continue;

                period.UpdateComparatives(comparatives);
                // ComparativeWarning marks that the period's comparative list lost an entry.
                period.ComparativeWarning = true;
                unitOfWork.MarkAsChanged(period);
                changed.Add(period);
            }

            // Null means no period referenced the deleted one and nothing was committed.
            if (!changed.Any())
                return null;

            unitOfWork.Commit();
            // After a single commit, it returns an IncompatibleComparativeCount error together
            // with the changed periods.
            return new Tuple<ErrorMessage, List<PeriodViewModel>>(new ErrorMessage(ErrorCodes.IncompatibleComparativeCount),
                mapper.Map<List<PeriodViewModel>>(changed));
        }

        /// <summary>
        /// دوره های مقایسه ای که دوره آنها هنوز پیش نویس است در مجله به کار نمی روند
        /// </summary>
        private void ApplyPeriodSubmit(List<ComparativePeriod> comparativePeriods)
        {
            // Removes, in place from the caller's list, each comparative whose period is still in
            // Draft submit state. An empty list is left as it is.
            if (!comparativePeriods.HasItems())
                return;

            var idList = comparativePeriods.Select(c => c.Id).ToList();
            var draftIds = periods.AsNoTracking().Where(p => idList.Contains(p.Id) && p.SubmitState == SubmitState.Draft).Select(p => p.Id).ToList();
            comparativePeriods.RemoveAll(c => draftIds.Contains(c.Id));
        }

        /// <summary>
        /// مقایسه ای های پیش فرض دوره تازه: نزدیک ترین دوره های پیشین همان شرکت و همان نوع دوره (تا سه دوره)
        /// </summary>
        private void GenerateStandardPeriodSummaries(bool isRootCompany, Period period)
        {
            // Takes up to three earlier periods of the same company and period type that are not
            // archived, with the latest end date first.
            var previousPeriods = periods.AsNoTracking()
                .Where(p => p.CreatedByCategoryId == period.CreatedByCategoryId && p.Id != period.Id &&
                            p.PeriodType == period.PeriodType && !p.Archived && p.TimeEnd < period.TimeEnd)
                .OrderByDescending(p => p.TimeEnd)
                .Take(3)
                .Select(p => p.Id)
                .ToList();
            // Without any earlier period, the new period keeps its comparatives unchanged and
            // nothing is committed.
            if (!previousPeriods.Any())
                return;

            // Order follows closeness. For a period ending in December with earlier periods ending
            // in September, June and March, September gets 1, June 2 and March 3.
            var comparatives = previousPeriods.Select((id, index) => new ComparativePeriod { Id = id, Order = index + 1 }).ToList();
            period.UpdateComparatives(comparatives);
            // ElementAtOrDefault fills missing slots with 0. With only two earlier periods,
            // ThirdComparativePeriod is 0.
            period.FirstComparativePeriod = previousPeriods.ElementAtOrDefault(0);
            period.SecondComparativePeriod = previousPeriods.ElementAtOrDefault(1);
            period.ThirdComparativePeriod = previousPeriods.ElementAtOrDefault(2);
            unitOfWork.MarkAsChanged(period);
            unitOfWork.Commit();
        }

        #endregion

        #region Consolidation helpers

        private List<SubmittedPeriodModel> GetSubmittedPeriods(SubmittedPeriodsFilterModel model, out int total)
        {
            // Takes the group period's periods that are no longer drafts. The submit state and
            // company filters are added only when set.
            var query = periods.AsNoTracking().Where(p => p.SubmitState != SubmitState.Draft && p.GroupPeriod == model.GroupPeriodId);
            if (model.SubmitState.HasValue)
            {
                var submitState = model.SubmitState.Value;
                query = query.Where(p => p.SubmitState == submitState);
            }
            if (model.CompanyId.HasValue)
            {
                var companyId = model.CompanyId.Value;
                query = query.Where(p => p.CreatedByCategoryId == companyId);
            }

            // The group's companies are loaded once for name lookup. CompanyName stays null for a
            // period whose company is not among them.
            var companies = companyService.GetGroupChildren<CompanyViewModel>(model.GroupId, model.ReferencePeriod);
            var result = query.ToList().Select(p => new SubmittedPeriodModel
            {
                Id = p.Id,
                Title = p.Title,
                PeriodState = p.PeriodState,
                PeriodType = p.PeriodType,
                AuditState = p.AuditState,
                SubmitState = p.SubmitState,
                TimeEnd = p.TimeEnd,
                CompanyId = p.CreatedByCategoryId,
                CompanyName = companies.FirstOrDefault(c => c.Id == p.CreatedByCategoryId)?.Name
            }).ToList();

            // total counts every filtered period before sorting and paging.
            total = result.Count;
            return result.OrderBy(model.SortProperty, (int)model.SortDirection).Paging(model.PageNumber, model.PageSize).ToList();
        }

        /// <summary>
        /// شرکت های دارای مالکیت که دوره ای در تجمیع ندارند (گره بدون دوره)
        /// </summary>
        private List<OwnershipViewModel> GetNoneNodes(List<OwnershipViewModel> result, List<Ownership> ownerships, List<CompanyViewModel> companies)
        {
            // Finds affiliates that appear in the ownerships but have no row in result. These
            // become the nodes without a period.
            var present = result.Select(r => r.CompanyId).ToList();
            var owned = ownerships.Select(o => o.AffiliateId).Distinct().Where(id => !present.Contains(id)).ToList();
            var noneNodes = companies.Where(c => owned.Contains(c.Id)).Select(c => new OwnershipViewModel
            {
                // گره بدون دوره: شناسه منفی شرکت تا با شناسه دوره ها یکی نشود
                Id = -c.Id,
                ParentId = 0,
                CompanyId = c.Id,
                AffiliateName = c.Name,
                MainCompany = c.MainCompany
            }).ToList();
            // The ownership details are filled in before the nodes are returned.
            FillOwnershipViewModels(noneNodes, ownerships, companies);
            return noneNodes;
        }

        /// <summary>
        /// Integrates a single company by passing it as the only id in the first list, with an
        /// empty second list.
        /// </summary>
        private Task UpdateSingleCompanyTreeIntegrationAsync(int periodId, int groupId, string userId, int companyId)
        {
            return IntegrateMappingTreesAsync(periodId, groupId, userId, new List<int> { companyId }, new List<int>());
        }

        /// <summary>
        /// Removes a single company by passing it as the only id in the second list, with no user
        /// id.
        /// </summary>
        private Task RemoveSingleCompanyTreeIntegrationAsync(int companyId, int groupId, int periodId)
        {
            return IntegrateMappingTreesAsync(periodId, groupId, null, new List<int>(), new List<int> { companyId });
        }

        /// <summary>
        /// The procedure runs synchronously, and the returned task is already complete.
        /// </summary>
        private Task ExecuteNoResultAsync(string query)
        {
            unitOfWork.CallVoidProcedure(query);
            return Task.FromResult(0);
        }

        #endregion

        #region Mapping helpers

        private static PeriodSelectItem ToPeriodSelectItem(Period period)
        {
            // StartDate is turned into a Persian date for display. PeriodInfo below keeps it as a
            // DateTime.
            return new PeriodSelectItem
            {
                Value = period.Id,
                Text = period.Title,
                Tooltip = period.Tooltip,
                PeriodState = period.PeriodState,
                PeriodType = period.PeriodType,
                AuditState = period.AuditState,
                StartDate = period.StartDate.ToPersianDate(),
                Description = period.Description
            };
        }

        private static PeriodInfo ToPeriodInfo(Period period)
        {
            return new PeriodInfo
            {
                Id = period.Id,
                Title = period.Title,
                StateType = period.StateType,
                SubmitState = period.SubmitState,
                Closed = period.Closed,
                Archived = period.Archived,
                TimeEnd = period.TimeEnd,
                ReferencePeriod = period.ReferencePeriod,
                StartDate = period.StartDate,
                Tooltip = period.Tooltip,
                PeriodState = period.PeriodState,
                PeriodType = period.PeriodType,
                AuditState = period.AuditState,
                Description = period.Description
            };
        }

        /// <summary>
        /// سال، ماه و روز (شمسی) پایان دوره با فیلتر می خواند؛ فیلتر خالی همه را می پذیرد
        /// </summary>
        private static bool IsInPersianDate(DateTime date, string year, string month, string day)
        {
            // Compares the Persian-calendar year, month and day of the date with the three
            // filters, and all three must match.
            var calendar = new PersianCalendar();
            return Matches(calendar.GetYear(date), year) && Matches(calendar.GetMonth(date), month) && Matches(calendar.GetDayOfMonth(date), day);
        }

        private static bool Matches(int value, string filter)
        {
            int number;
            // An empty or whitespace filter matches any value, and so does one that does not parse
            // as an integer. Otherwise the numbers must be equal: filter "7" matches month 7 only.
            return string.IsNullOrWhiteSpace(filter) || !int.TryParse(filter, out number) || number == value;
        }

        #endregion
    }

    /// <summary>
    /// عنوان دوره جاری در فهرست مقایسه ای ها
    /// </summary>
    internal static class DateManager
    {
        public const string PeriodTitle = "دوره جاری";
    }

    /// <summary>
    /// نویسه های جداکننده در پیام ها
    /// </summary>
    internal static class Characters
    {
        public const string Comma = "،";
    }

    /// <summary>
    /// شناسه بخش های دوره در PeriodSummery (فهرست شرکت ساده) که قاعده های حذف دوره به آنها تکیه دارند
    /// </summary>
    internal static class PeriodItem
    {
        /// <summary>خود دوره (Period)؛ دوره ای که دوره گروه دیگران است حذف نمی شود</summary>
        public const int DCA = 1;

        /// <summary>مقایسه ای مجله ها (ComprativeForMagazines)؛ به تنهایی حذف شدنی نیست</summary>
        public const int TransferPolicy = 2;
    }

    /// <summary>
    /// مدل وضعیت دوره های تجمیع شده گروه از رکوردهای تجمیع و دوره های شرکت ها
    /// </summary>
    internal static class ConsolidatedPeriodModelListExtensions
    {
        /// <summary>
        /// Builds one model per consolidation record, keyed by company id. InitialStep starts equal
        /// to Step, and Exists is true when the given periods include the record's company period.
        /// </summary>
        public static List<ConsolidatedPeriodModel> GetConsolidatedPeriodModelList(this Domino.DataLayer.Contracts.IUnitOfWork unitOfWork,
            List<ConsolidatedPeriod> consolidatedPeriods, List<Period> periods)
        {
            return consolidatedPeriods.Select(c => new ConsolidatedPeriodModel
            {
                Id = c.CompanyId,
                CompanyId = c.CompanyId,
                Step = c.ConsolidationStep,
                InitialStep = c.ConsolidationStep,
                Exists = periods.Any(p => p.Id == c.CompanyPeriodId)
            }).ToList();
        }
    }
}
