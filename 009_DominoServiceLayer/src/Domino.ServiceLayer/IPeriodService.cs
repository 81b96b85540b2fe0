/*
 * Declares the period operations of the service layer: filtering into pages, uniqueness and
 * pre-change checks, create, update and delete, comparative-period lookups, submit, close and
 * archive state changes, copying, and consolidation work. Each check is declared beside the change
 * it goes with and takes the same input type, such as CheckPeriodToDelete and DeletePeriod with
 * PeriodDeleteModel, so one model can be checked and then passed on. Some lookups come in both
 * plain and Task-returning forms. The interface holds no state, so any order between calls is up
 * to implementations and callers.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Domino.DomainClasses;

namespace Domino.ServiceLayer
{
    public interface IPeriodService
    {

        /// <summary>
        /// Returns one PageModel of PeriodViewModel items for the criteria in PeriodFilterModel.
        /// </summary>
        PageModel<PeriodViewModel> FilterBy(PeriodFilterModel model);

        bool IsPeriodUnique(PeriodUniquenessCheckModel model);

        /// <summary>
        /// Returns a list, so several errors can come back together, while ValidateBeforeUpdate
        /// returns a single ErrorMessage.
        /// </summary>
        List<ErrorMessage> ValidateBeforeCreate(PeriodAddModel model);
        PeriodViewModel Create(PeriodAddModel model);

        int PeriodCount(int companyId);

        List<int> GetAllPeriodsOfCompanyIdList(int companyId);

        /// <summary>
        /// Takes the same PeriodViewModel type that Update accepts and returns, so an edited model
        /// can be checked and then passed straight to Update.
        /// </summary>
        ErrorMessage ValidateBeforeUpdate(PeriodViewModel model);
        PeriodViewModel Update(PeriodViewModel model);

        Period GetPeriod(int id);

        int GetReferencePeriodId(int id);
        PeriodApiModel GetPeriodInfo(int id);

        /// <summary>
        /// GetPeriodList is overloaded with no argument, with an id list, or with a predicate;
        /// GetPeriodListAsync is the Task form of the id-list overload.
        /// </summary>
        List<Period> GetPeriodList();
        List<Period> GetPeriodList(List<int> idList);

        Task<List<Period>> GetPeriodListAsync(List<int> idList);

        /// <summary>
        /// The predicate is an Expression tree rather than a compiled Func, so an implementation
        /// can inspect or translate it instead of only running it.
        /// </summary>
        List<Period> GetPeriodList(Expression<Func<Period, bool>> predicate);

        /// <summary>
        /// addCurrent is optional and defaults to false.
        /// </summary>
        List<ComparativePeriodSelectItem> GetComparativesSelectList(int periodId, bool addCurrent = false);
        List<ComparativePeriod> GetPeriodComparatives(int periodId);

        List<ComparativePeriod> GetFirstAndSecondComparatives(int periodId);

        /// <summary>
        /// period is optional and defaults to null, so a caller that already holds the Period can
        /// pass it along with the delete model.
        /// </summary>
        ErrorMessage CheckPeriodToDelete(PeriodDeleteModel model, Period period = null);
        void DeletePeriod(PeriodDeleteModel model);
        /// <summary>
        /// Returns two results in one Tuple: Item1 is an ErrorMessage and Item2 a list of
        /// PeriodViewModel.
        /// </summary>
        Tuple<ErrorMessage, List<PeriodViewModel>> DeletePeriodFromComparatives(int periodId, int companyId);

        List<PeriodSelectItem> GetSelectList(int activeCompanyId);
        /// <summary>
        /// Two overloads both take and return List&lt;CompanyPeriodOption&gt;; one reads the user's
        /// ActivePeriod list, the other a PeriodListFilterModel.
        /// </summary>
        List<CompanyPeriodOption> FillPeriodInfoForCompanyOptions(List<CompanyPeriodOption> companies, List<ActivePeriod> userLastActivatedPeriods);
        List<CompanyPeriodOption> FillPeriodInfoForCompanyOptions(List<CompanyPeriodOption> companies, PeriodListFilterModel model);
        List<PeriodInfo> GetCustomPeriodList(PeriodListFilterModel model);

        List<PeriodSelectItem> GetParentPeriodSelectList(GetParentPeriodsModel model);

        ComparativePeriodsViewModel GetPeriodToSetComparatives(int id, int activeCompanyId);
        ErrorMessage ValidateBeforeUpdateComparatives(List<ComparativePeriod> comparativePeriods, Period currentPeriod);
        /// <summary>
        /// The current list comes first and the edited list second; the result is a list of int
        /// ids.
        /// </summary>
        List<int> FindChangedComparativePeriods(List<ComparativePeriod> currentComparatives,
            List<ComparativePeriod> editedComparatives);
        PeriodViewModel UpdateComparatives(ComparativePeriodsViewModel model);

        CommonResponse ChangePeriodState(BaseChangeStateTypeModel<int> model);

        ErrorMessage CheckPeriodToChangeSubmitState(PeriodSubmitModel model);
        /// <summary>
        /// Both submit changes take the PeriodSubmitModel that CheckPeriodToChangeSubmitState
        /// checks, but they return different types: PeriodViewModel for the self case and
        /// SubmittedPeriodModel for the affiliate case.
        /// </summary>
        PeriodViewModel ChangeSelfPeriodSubmit(PeriodSubmitModel model);
        SubmittedPeriodModel ChangeAffiliatePeriodSubmit(PeriodSubmitModel model);

        ErrorMessage CheckPeriodToChangeCloseState(PeriodClosingModel model);
        PeriodViewModel ChangePeriodClosingState(PeriodClosingModel model);

        /// <summary>
        /// The archive check and the archive action take only the period's int id.
        /// </summary>
        ErrorMessage CheckPeriodToChangeArchiveState(int id);
        PeriodViewModel ArchivePeriod(int id);

        List<SelectItem> GetPeriodSummary(int periodId, CompanyType companyType);

        List<PeriodSelectItem> DestinationPeriodsForCopy(int sourcePeriodId, int companyId);
        void SetPeriodCopySummary(int destinationPeriodId, List<CopyRecordsConnection<int>> copiedReportTemplates);

        List<ConsolidatedPeriod> GetConsolidatedPeriods(int groupPeriodId);
        /// <summary>
        /// Async twin of GetConsolidatedPeriods with the same groupPeriodId argument.
        /// </summary>
        Task<List<ConsolidatedPeriod>> GetConsolidatedPeriodsAsync(int groupPeriodId);

        List<SelectItem> GetConsolidatedCompanies(int groupPeriodId);
        Task<int> GetConsolidatedPeriodsCountAsync(int groupPeriodId);
        Task<List<ConsolidatedPeriodModel>> GetConsolidatedPeriodsStateAsync(int groupPeriodId);
        /// <summary>
        /// Every consolidation step takes the same ConsolidationProcessModel; this one returns
        /// void, so anything it completes reaches the caller only through that model or through
        /// stored state.
        /// </summary>
        void CompleteConsolidationModel(ConsolidationProcessModel model);
        Task UpdateConsolidationInPeriodAsync(ConsolidationProcessModel model);
        Task ConsolidatePeriodListAsync(ConsolidationProcessModel model);
        Task FinalizePeriodListAsync(ConsolidationProcessModel model);
        /// <summary>
        /// companiesToDelete and companiesToAdd are separate int lists, and userId is a string,
        /// unlike the int period and group ids.
        /// </summary>
        Task UpdateMappingTreesIntegrationAsync(int periodId, int groupId, string userId, List<int> companiesToDelete, List<int> companiesToAdd);
        Task UpdateSubTreesIntegrationAsync(int periodId, int groupId);

        List<int> GetAllEnabledPeriods();

        int GetPeriodComparative(int periodId, int comparativeType);
        int GetCurrentPeriodIdForUser(int companyId, int selectedPeriodId, List<ActivePeriod> activePeriods);

        SelectItem NumberOfConsolidatedPeriodsInPeriod(int periodId);
        MagazinePeriodsModel GetPeriodsForCreateMagazine(int currentPeriodId, int companyId);
        PageModel<SubmittedPeriodModel> ReceivedPeriods(SubmittedPeriodsFilterModel model);
        PageModel<OwnershipViewModel> ConsolidatedPeriods(SubmittedPeriodsFilterModel model);
        /// <summary>
        /// Besides the list, it hands back errorCode through an out parameter, which the language
        /// requires the method to assign before it returns normally.
        /// </summary>
        List<CompanySelectivePeriods> SelectivePeriods(int groupId, int groupPeriodId, int referencePeriod, out string errorCode);

        /// <summary>
        /// ownersMustBe is optional and defaults to null; updatedCompanies carries ValueConnection
        /// items.
        /// </summary>
        List<OwnershipViewModel> GetUpdatedConsolidations(int groupPeriodId, int referencePeriod,
            int groupId, List<ValueConnection> updatedCompanies, List<int> ownersMustBe = null);
    }
}
