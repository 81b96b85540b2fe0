/*
 * Builds ownership view-model lists for the company periods consolidated under a group period.
 * GetUpdatedConsolidations and ConsolidatedPeriods share one pipeline: fetch consolidated periods,
 * pass them through ApplyPeriodSubmit, match them to companies, build one row per period with
 * CreateOwnershipViewModels, then run FillOwnershipViewModels, append GetNoneNodes and finish with
 * GenerateBranches. ConsolidatedPeriods also filters the periods and then sorts and pages the
 * result. SelectivePeriods, for each affiliate, lists that affiliate's periods in the group period
 * whose SubmitState value is 2, each with its consolidation step.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// دوره ها
    /// </summary>
    public partial class PeriodService:IPeriodService
    {
        public List<OwnershipViewModel> GetUpdatedConsolidations(int groupPeriodId, int referencePeriod,int groupId, List<ValueConnection> updatedCompanies, List<int> ownersMustBe = null)
        {
            var result = new List<OwnershipViewModel>();
            // Company ids come from each FirstItem plus ownersMustBe, then duplicates are removed;
            // e.g. updated [5,7] and ownersMustBe [7,9] give [5,7,9], and a main company 1 then
            // makes it [5,7,9,1].
            var updatedCompaniesIds = updatedCompanies.Select(x => x.FirstItem).ToList();
            if (ownersMustBe != null) updatedCompaniesIds.AddRange(ownersMustBe);
            updatedCompaniesIds = updatedCompaniesIds.Distinct().ToList();
            var affiliates = companyService.GetGroupChildren<CompanyViewModel>(groupId, referencePeriod);
            var mainCompany = affiliates.FirstOrDefault(x => x.MainCompany);
            // Adding the main company means its consolidated period is requested even when it was
            // not among the updated companies.
            if (mainCompany != null && !updatedCompaniesIds.Contains(mainCompany.Id))
                updatedCompaniesIds.Add(mainCompany.Id);
            var consolidatedPeriods = GetConsolidatedPeriods(groupPeriodId, updatedCompaniesIds);
            // With no consolidated periods the empty list returns early, before any ownership
            // lookup.
            if (consolidatedPeriods.Count <= 0) return result;
            var periods = ApplyPeriodSubmit(consolidatedPeriods);
            var periodCompanyIds = periods.Select(x => x.CreatedByCategoryId).ToList();
            // Only affiliates that created one of the returned periods are kept; a period whose
            // creator is not a group child for referencePeriod has no matching company here.
            var companies = affiliates.Where(x => periodCompanyIds.Contains(x.Id)).ToList();
            
            if (mainCompany != null)
            {
                // Takes the main company's direct affiliates in this group period, limited to
                // ownership rows whose StateType value is 1, so their periods are included even
                // when they were not updated.
                var subAffiliateIds = Ownerships
                    .Where(x => x.GroupPeriodId == groupPeriodId && x.OwnerId == mainCompany.Id &&
                                (int)x.StateType == 1).Select(x => x.AffiliateId).ToList();
                companies.AddRange(affiliates.Where(x => subAffiliateIds.Contains(x.Id)));
                companies = companies.Distinct().ToList();
                // Companies already in updatedCompaniesIds are excluded because their periods were
                // fetched above; the this. prefix reads the repository fields rather than the
                // same-named locals.
                var newConsolidatedPeriodIds = this.consolidatedPeriods
                    .Where(x=> x.GroupPeriodId == groupPeriodId && subAffiliateIds.Contains(x.CompanyId) && !updatedCompaniesIds.Contains(x.CompanyId))
                    .Select(x => x.CompanyPeriodId).ToList();
                var newPeriods = this.periods.Where(x => newConsolidatedPeriodIds.Contains(x.Id)).ToList();
                periods.AddRange(newPeriods);
                // Repeats are removed before rows are built, since CreateOwnershipViewModels emits
                // one row per period entry.
                periods = periods.Distinct().ToList();
            }

            var companiesIds = companies.Select(x => x.Id).ToList();
            // Ownerships are loaded for the final company set, sub-affiliates included, so links
            // between all of them can be filled in.
            var ownerships = FindOwnershipsByCompanies(groupPeriodId, companiesIds);
            result = CreateOwnershipViewModels(periods, companies);
            FillOwnershipViewModels(result, ownerships, companies);
            // GetNoneNodes sees the filled rows, and its output is appended before
            // GenerateBranches runs over the whole list.
            result.AddRange(GetNoneNodes(result, ownerships, companies));
            return result.GenerateBranches();
        }

        /// <summary>
        /// Uses every consolidated period of the group period instead of an updated subset, takes
        /// companies from the consolidated records, and adds filtering, sorting and paging.
        /// </summary>
        public PageModel<OwnershipViewModel> ConsolidatedPeriods(SubmittedPeriodsFilterModel model)
        {
            var pageModel = new PageModel<OwnershipViewModel>();
            var consolidatedPeriods = GetConsolidatedPeriods(model.GroupPeriodId);
            if (consolidatedPeriods.Count <= 0) return pageModel;
            var periods = ApplyPeriodSubmit(consolidatedPeriods);
            var affiliates = GetCompaniesByConsolidated(consolidatedPeriods, model.ReferencePeriod);
            // Filtering happens before rows are built, but affiliates are not narrowed, so
            // ownerships are still loaded for every consolidated company.
            periods = FilterPeriods(periods, affiliates, model);
            var result = CreateOwnershipViewModels(periods, affiliates);
            var affiliateIds = affiliates.Select(x => x.Id).ToList();
            var ownerships = FindOwnershipsByCompanies(model.GroupPeriodId, affiliateIds);
            FillOwnershipViewModels(result, ownerships, affiliates);
            result.AddRange(GetNoneNodes(result, ownerships, affiliates));
            // Sorting and paging come after GenerateBranches, so each page is a slice of the
            // branched list.
            var dataSource = result.GenerateBranches().OrderBy(model.SortProperty, (int)model.SortDirection).Paging(model.PageNumber, model.PageSize).ToList();
            // Total is the filtered period count, which does not include rows added by
            // GetNoneNodes.
            pageModel.Total = periods.Count;
            pageModel.List.AddRange(dataSource);
            return pageModel;
        }

        /// <summary>
        /// When no affiliate is marked main, returns an empty list with errorCode set to
        /// RequiredMainCompany; otherwise errorCode stays empty.
        /// </summary>
        public List<CompanySelectivePeriods> SelectivePeriods(int groupId, int groupPeriodId, int referencePeriod, out string errorCode)
        {
            errorCode = string.Empty;
            var selectivePeriods = new List<CompanySelectivePeriods>();
            var affiliates = companyService.GetGroupChildren<CompanyViewModel>(groupId, referencePeriod);
            if (!affiliates.Any(x=> x.MainCompany))
            {
                errorCode = ErrorCodes.RequiredMainCompany;
                return selectivePeriods;
            }
            // Both lists are loaded once without tracking and matched in memory for each
            // affiliate, instead of querying per company.
            var currentPeriods = this.periods.AsNoTracking().Where(x => x.GroupPeriod == groupPeriodId && (int)x.SubmitState == 2).ToList();
            var consolidatedPeriods = this.consolidatedPeriods.AsNoTracking().Where(x => x.GroupPeriodId == groupPeriodId).ToList();
            foreach (var affiliate in affiliates)
            {
                var periods = currentPeriods.Where(x => x.CreatedByCategoryId == affiliate.Id).ToList();
                // Affiliates with no matching period are left out of the result.
                if (periods.Any())
                {
                    var companySelectivePeriods = new CompanySelectivePeriods
                    {
                        CompanyId = affiliate.Id,
                        CompanyName = affiliate.Name,
                        Count = periods.Count
                    };
                    foreach (var period in periods)
                    {
                        var consolidatedPeriod = consolidatedPeriods.FirstOrDefault(x => x.CompanyPeriodId == period.Id);
                        var confirmedPeriod = mapper.Map<ConfirmedPeriod>(period);
                        // A period with no consolidated record gets Step 0.
                        confirmedPeriod.Step = consolidatedPeriod?.ConsolidationStep ?? 0;
                        companySelectivePeriods.Periods.Add(confirmedPeriod);
                    }
                    selectivePeriods.Add(companySelectivePeriods);
                }
            }

            return selectivePeriods;
        }

        #region helper
        /// <summary>
        /// اعمال فیلتر ها روی دوره های تجمیع شده
        /// </summary>
        /// <param name="periods">همه دوره های مقدار دهی شده</param>
        /// <param name="affiliates">شرکت ها</param>
        /// <param name="model">فیلترها</param>
        private List<Period> FilterPeriods(List<Period> periods, List<CompanyViewModel> affiliates, SubmittedPeriodsFilterModel model)
        {
            // A company matches when its name or national identity contains the key; the CompanyId
            // filter then narrows the periods further, so both conditions must hold. Reassigning
            // affiliates changes only this method's local reference, not the caller's list.
            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
            {
                affiliates = affiliates.Where(x => x.Name.Contains(model.SimpleSearchKey) || x.NationalIdentity.Contains(model.SimpleSearchKey)).ToList();
                var affiliateIds = affiliates.Select(x => x.Id).ToList();
                periods = periods.Where(x => affiliateIds.Contains(x.CreatedByCategoryId)).ToList();
            }

            if (model.CompanyId.HasValue)
            {
                periods = periods.Where(x => x.CreatedByCategoryId == model.CompanyId.Value).ToList();
            }
            return periods;
        }

        /// <summary>
        /// ایجاد خروجی اولیه
        /// </summary>
        /// <param name="periods">دوره های تجمیع شده</param>
        /// <param name="affiliates">شرکت های تجمیع شده</param>
        private List<OwnershipViewModel> CreateOwnershipViewModels(List<Period> periods, List<CompanyViewModel> affiliates)
        {
            var result = new List<OwnershipViewModel>();
            foreach (var period in periods)
            {
                // The company is found by the period's creator id; the row's Id and PeriodId are
                // both the period id, and ParentId starts at 0.
                var company = affiliates.FirstOrDefault(x => x.Id == period.CreatedByCategoryId);
                result.Add(new OwnershipViewModel
                {
                    Id = period.Id,
                    ParentId = 0,
                    CompanyId = period.CreatedByCategoryId,
                    AffiliateName = company.Name,
                    MainCompany = company.MainCompany,
                    PeriodId = period.Id,
                    PeriodName = period.Title,
                    PeriodType = period.PeriodType,
                });
            }
            return result;
        }
        #endregion
    }
}
