/*
 * Links a group period to the company periods consolidated into it, and records which report
 * templates were copied into a period. Reads go through the consolidatedPeriods and periods sets,
 * mostly without change tracking. Company names come from companyService, keyed by the company ids
 * on the consolidated rows. Writes go straight to the database, either as an update-from-query on
 * a period's copy summary or as stored-procedure calls built as text and run through
 * ExecuteNoResultAsync. Mapping trees are updated one company at a time.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.Utility.Helper;
using Domino.ViewModels;
using ExcelDataReader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Security;

namespace Domino.ServiceLayer
{
    public partial class PeriodService : IPeriodService
    {
        /// <summary>
        /// Merges copied template id pairs into the destination period's copy summary and saves it
        /// back as JSON. An unknown destination id returns silently, and any exception is logged
        /// and swallowed, so callers get no failure signal.
        /// </summary>
        public void SetPeriodCopySummary(int destinationPeriodId, List<CopyRecordsConnection<int>> copiedReportTemplates)
        {
            try
            {
                var destinationPeriod = periods.FirstOrDefault(a => a.Id == destinationPeriodId);

                if (destinationPeriod == null)
                {
                    return;
                }

                var destinationSummary = destinationPeriod.PeriodCopySummary;
                // Each pair becomes a two-element array in the layout ReportTemplates uses: index
                // 0 is the source id, index 1 is the new id.
                var copiedReportTemplateIds = copiedReportTemplates.Select(x => new[] { x.OldRecordId, x.NewRecordId }).ToList();
                // Entries whose source id is being copied again are found first, so a re-copied
                // template keeps only its latest new id. For example, an existing [5,20] plus a
                // new copy of 5 to 31 leaves only [5,31].
                var reportTemplateIdsToRemove = destinationSummary.ReportTemplates.Select(x => x[0])
                    .Intersect(copiedReportTemplateIds.Select(x => x[0])).ToList();
                destinationSummary.ReportTemplates.RemoveAll(x => reportTemplateIdsToRemove.Contains(x[0]));
                destinationSummary.ReportTemplates.AddRange(copiedReportTemplateIds);
                var copySummaryString = JsonConvert.SerializeObject(destinationSummary);
                // Writes the CopySummary column directly by id, without loading or tracking the
                // entity.
                unitOfWork.UpdateFromQuery<Period>(a => a.Id == destinationPeriod.Id, a => new Period
                {
                    CopySummary = copySummaryString
                });
            }
            catch (Exception ex)
            {
                Domino.Utility.Helper.Logger.WriteEntry(this.GetType().FullName, new[]
                {
                    $"Message: {ex.Message}", $"StackTrace: {ex.StackTrace}"
                });
            }
        }

        /// <summary>
        /// Rows are untracked, so edits to the returned entities are not saved by the unit of work.
        /// </summary>
        public List<ConsolidatedPeriod> GetConsolidatedPeriods(int groupPeriodId)
        {
            return consolidatedPeriods.AsNoTracking().Where(a => a.GroupPeriodId == groupPeriodId).ToList();
        }

        public List<ConsolidatedPeriod> GetConsolidatedPeriods(int groupPeriodId, List<int> companyIdList)
        {
            return consolidatedPeriods.AsNoTracking().Where(a => a.GroupPeriodId == groupPeriodId && companyIdList.Contains(a.CompanyId)).ToList();
        }

        private List<Period> ApplyPeriodSubmit(List<ConsolidatedPeriod> consolidatedPeriodList)
        {
            // Only reads the company periods referenced by the consolidated rows, matched on
            // CompanyPeriodId.
            var idList = consolidatedPeriodList.Select(a => a.CompanyPeriodId).ToList();
            return periods.AsNoTracking().Where(a => idList.Contains(a.Id)).ToList();
        }

        public List<SelectItem> GetConsolidatedCompanies(int groupPeriodId)
        {
            var response = new List<SelectItem>();
            var consolidatedPeriods = GetConsolidatedPeriods(groupPeriodId);

            // Without consolidated rows, companyService is never called and an empty list is
            // returned.
            if (consolidatedPeriods.Count <= 0)
            {
                return response;
            }

            // The group period must exist, because its ReferencePeriod is read directly to resolve
            // the companies.
            var referenceYearPeriodId = periods.FirstOrDefault(a => a.Id == groupPeriodId).ReferencePeriod;

            var companyIds = consolidatedPeriods.Select(x => x.CompanyId).ToList();
            response = companyService.GetByIdList<SelectItem>(companyIds, referenceYearPeriodId);
            return response;
        }

        private List<CompanyViewModel> GetCompaniesByConsolidated(List<ConsolidatedPeriod> consolidatedPeriods, int selectedLang)
        {
            // Empty input returns an empty list without querying companies.
            if (consolidatedPeriods.Count <= 0)
            {
                return new List<CompanyViewModel>();
            }

            var companyIds = consolidatedPeriods.Select(x => x.CompanyId).ToList();
            return companyService.GetByIdList<CompanyViewModel>(companyIds, selectedLang);
        }

        public async Task<int> GetConsolidatedPeriodsCountAsync(int groupPeriodId)
        {
            return await consolidatedPeriods.Where(a => a.GroupPeriodId == groupPeriodId).CountAsync();
        }

        public async Task<List<ConsolidatedPeriodModel>> GetConsolidatedPeriodsStateAsync(int groupPeriodId)
        {
            var response = new List<ConsolidatedPeriodModel>();
            var consolidatedPeriods = await this.consolidatedPeriods.AsNoTracking().Where(a => a.GroupPeriodId == groupPeriodId).ToListAsync();

            if (consolidatedPeriods.Count <= 0)
            {
                return response;
            }

            // This local list shadows the periods field and holds the company periods behind each
            // consolidated row.
            var periods = this.periods.AsNoTracking().Where(a => consolidatedPeriods.Select(x => x.CompanyPeriodId).Contains(a.Id)).ToList();

            // Company names are resolved against the group period's ReferencePeriod, so the group
            // period must exist.
            var referenceYearPeriodId = this.periods.FirstOrDefault(a => a.Id == groupPeriodId).ReferencePeriod;

            // unitOfWork pairs the consolidated rows with their periods to build the models, which
            // then receive company names below.
            response = unitOfWork.GetConsolidatedPeriodModelList(consolidatedPeriods, periods);
            var companyIds = consolidatedPeriods.Select(x => x.CompanyId).ToList();
            var dtoCompanies = companyService.GetByIdList<CompanyViewModel>(companyIds, referenceYearPeriodId);

            // Every model with a matching company id gets that company's name and English name.
            // Models with no matching company keep their names unset.
            foreach (var item in dtoCompanies)
            {
                response.Where(x => x.CompanyId == item.Id).ToList().ForEach(y => y.CompanyName = item.Name);
                response.Where(x => x.CompanyId == item.Id).ToList().ForEach(y => y.CompanyEnName = item.EnName);
            }

            return response;
        }

        public void CompleteConsolidationModel(ConsolidationProcessModel model)
        {
            var consolidatedPeriods = this.consolidatedPeriods.AsNoTracking().Where(a => a.GroupPeriodId == model.GroupPeriodId).ToList();
            foreach (var period in model.PeriodList)
            {
                // A company with no consolidated row for this group period starts at step 0.
                var consolidationStep = consolidatedPeriods.FirstOrDefault(a => a.CompanyId == period.CompanyId)?.ConsolidationStep ?? 0;
                period.InitialStep = consolidationStep;
            }
            // Runs after the steps are set and edits the caller's list in place, dropping entries
            // that have no company data.
            model.PeriodList.RemoveAll(x => x.CompanyData == null || x.CompanyData.Count == 0);
        }

        public async Task UpdateConsolidationInPeriodAsync(ConsolidationProcessModel model)
        {
            // Company ids are joined into one comma-separated string, so companies 3, 7 and 12 are
            // sent as @CompanyIdList='3,7,12'.
            var query = "EXEC [dbo].[UpdateConsolidatedPeriodInfoAsync] " +
                        $"@CompanyIdList='{string.Join(",", model.PeriodList.Select(a => a.CompanyId))}'";
            await this.ExecuteNoResultAsync(query);
        }

        public async Task UpdateMappingTreesIntegrationAsync(int periodId, int groupId, string userId, List<int> companiesToDelete, List<int> companiesToAdd)
        {
            // Additions are handled before removals, each awaited before the next starts.
            foreach (var companyId in companiesToAdd)
            {
                await UpdateSingleCompanyTreeIntegrationAsync(periodId, groupId, userId, companyId);
            }

            foreach (var companyId in companiesToDelete)
            {
                await RemoveSingleCompanyTreeIntegrationAsync(companyId, groupId, periodId);
            }
        }

        public async Task UpdateSubTreesIntegrationAsync(int periodId, int groupId)
        {
            // The template tree procedure completes before the custom tree procedure runs. groupId
            // is passed as @groupPeriodId and periodId as @subsidiaryPeriodId, both as quoted
            // text.
            var query = $"EXEC [dbo].[UpdateTreeOfTemplates] @groupPeriodId='{groupId}',@subsidiaryPeriodId='{periodId}'";
            await this.ExecuteNoResultAsync(query);
            query = $"EXEC [dbo].[UpdateTreeOfCustomTreeTemplates] @groupPeriodId='{groupId}',@subsidiaryPeriodId='{periodId}'";
            await this.ExecuteNoResultAsync(query);
        }
    }
}
