using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public interface IOwnershipService
    {
        /// <summary>
        /// Get Model
        /// </summary>
        /// <param name="groupPeriodId"></param>
        /// <param name="ownerId"></param>
        /// <returns></returns>
        OwnershipGetModel GetModel(int groupPeriodId , int ownerId);

        /// <summary>
        /// Manage Ownership
        /// </summary>
        /// <param name="model"></param>
        void UpdateOwnership(OwnershipAddModel model);

        /// <summary>
        /// RemoveOwnershipsOnCancellation
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="companyId"></param>
        /// <param name="groupPeriodId"></param>
        void RemoveOwnershipsOnCancellation(int groupId, int companyId, int groupPeriodId);

        /// <summary>
        /// DisabledOwnershipsOnCancellation
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="companyId"></param>
        /// <param name="groupPeriodId"></param>
        void DisabledOwnershipsOnCancellation(int groupId, int companyId, int groupPeriodId);

        /// <summary>
        /// EnableOwnership
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="companyList"></param>
        void EnableOwnership(int periodId, List<int> companyList);

        /// <summary>
        /// DeleteAllOwnershipsFromPeriod
        /// </summary>
        /// <param name="groupPeriodId"></param>
        void DeleteAllOwnershipsFromPeriod(int groupPeriodId);

        /// <summary>
        /// GetPercentages
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="periodId"></param>
        /// <param name="ownershipCodes"></param>
        /// <param name="referencePeriod"></param>
        /// <returns></returns>
        Dictionary<string, string> GetPercentages(int groupId, int periodId, List<System.Collections.Generic.KeyValuePair<string, Tuple<int, string, int>>> ownershipCodes, int referencePeriod);

        /// <summary>
        /// GetPercentages
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="periodId"></param>
        /// <param name="consolidatedPeriods"></param>
        /// <param name="ownershipCodes"></param>
        /// <param name="referencePeriod"></param>
        /// <returns></returns>
        Dictionary<string, string> GetPercentages(int groupId, int periodId, List<DomainClasses.ConsolidatedPeriod> consolidatedPeriods, List<string> ownershipCodes, int referencePeriod);

        /// <summary>
        /// UpdateIndirectOwnerships
        /// </summary>
        /// <param name="groupPeriodId"></param>
        /// <param name="groupId"></param>
        /// <param name="userId"></param>
        void UpdateIndirectOwnerships(int groupPeriodId, int groupId, string userId);

        /// <summary>
        /// CopyOwnerships
        /// </summary>
        /// <param name="sourcePeriodId"></param>
        /// <param name="destinationPeriodId"></param>
        /// <param name="userId"></param>
        /// <param name="groupChildren"></param>
        void CopyOwnerships(int sourcePeriodId, int destinationPeriodId, string userId, List<int> groupChildren);

        /// <summary>
        /// GetOwnershipsToCheck
        /// </summary>
        /// <param name="periodId"></param>
        /// <returns></returns>
        List<OwnershipCheckModel> GetOwnershipsToCheck(int periodId);
        /// <summary>
        /// GetOwnershipsToCheckAsync
        /// </summary>
        /// <param name="periodId"></param>
        /// <returns></returns>
        Task<List<OwnershipCheckModel>> GetOwnershipsToCheckAsync(int periodId);

        /// <summary>
        /// DisableAllOwnershipsAsync
        /// </summary>
        /// <param name="groupPeriodId"></param>
        /// <returns></returns>
        Task DisableAllOwnershipsAsync(int groupPeriodId);

        /// <summary>
        /// DisabledOwnershipsAsync
        /// </summary>
        /// <param name="groupPeriodId"></param>
        /// <param name="companyIdList"></param>
        /// <returns></returns>
        Task DisabledOwnershipsAsync(int groupPeriodId, List<int> companyIdList);

        /// <summary>
        /// EnableOwnershipAsync
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="companyList"></param>
        /// <returns></returns>
        Task EnableOwnershipAsync(int periodId, List<int> companyList);

        /// <summary>
        /// GetUpdatedCompanyOwnerships
        /// </summary>
        /// <param name="beforeValues"></param>
        /// <param name="afterValues"></param>
        /// <returns></returns>
        Tuple<List<ValueConnection>, List<string>> GetUpdatedCompanyOwnerships(
            List<OwnershipCheckModel> beforeValues,
            List<OwnershipCheckModel> afterValues);

        /// <summary>
        /// GetOwnershipUpdateChain
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="groupId"></param>
        /// <param name="updatedCompanies"></param>
        /// <returns></returns>
        List<NodeUpdateChainItem> GetOwnershipUpdateChain(int periodId,
            int groupId, List<ValueConnection> updatedCompanies);


        /// <summary>
        /// GetCompanyOwnerships
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="groupId"></param>
        /// <param name="companyId"></param>
        /// <param name="referencePeriod"></param>
        /// <returns></returns>
        OwnershipSelection GetCompanyOwnerships(int periodId, int groupId, int companyId, int referencePeriod);
    }
}
