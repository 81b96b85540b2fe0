using Domino.DomainClasses;
using Domino.ViewModels;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Mapping rules are ordered by an integer priority kept per period and tree, so every priority
    /// query and rearrangement takes both ids. Most members take them as (periodId, treeId), but
    /// GetLastPriority takes (treeId, periodId). Both are int, so swapped arguments still compile
    /// and quietly query the wrong scope. Validation is split from the writes:
    /// ValidateBeforeCreate, ValidateBeforeUpdate and ValidateBeforeDelete return errors rather
    /// than changing data, and nothing in this contract makes them run before Create, Update or
    /// Delete. ValidateBeforeUpdate needs a periodId that Update itself does not take. The three
    /// Rearrange methods return RuleViewModel lists for one period and tree. FillResponseModel
    /// fills the response it is given instead of returning a new one, and its balanceSheetId
    /// defaults to null.
    /// </summary>
    public interface IMappingRuleService
    {
        /// <summary>
        /// GetMappingRule
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        MappingRule GetMappingRule(int id);

        /// <summary>
        /// FilterBy
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        PageWithPriorityModel<RuleViewModel> FilterBy(RuleFilterModel model);

        /// <summary>
        /// ValidateBeforeCreate
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        List<ErrorMessage> ValidateBeforeCreate(RuleAddModel model);

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        RuleViewModel Create(RuleAddModel model);

        /// <summary>
        /// ValidateBeforeUpdate
        /// </summary>
        /// <param name="model"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        List<ErrorMessage> ValidateBeforeUpdate(RuleViewModel model, int periodId);

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        RuleViewModel Update(RuleViewModel model);

        /// <summary>
        /// ValidateBeforeDelete
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        ErrorMessage ValidateBeforeDelete(RuleDeleteModel model);

        /// <summary>
        /// GetMinPriority
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="treeId"></param>
        /// <param name="mappingRuleIdList"></param>
        /// <returns></returns>
        int GetMinPriority(int periodId, int treeId, List<int> mappingRuleIdList);

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="model"></param>
        void Delete(RuleDeleteModel model);

        /// <summary>
        /// GetLastPriority
        /// </summary>
        /// <param name="treeId"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        int GetLastPriority(int treeId, int periodId);

        /// <summary>
        /// RearrangePrioritiesBeforeCreate
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="treeId"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        List<RuleViewModel> RearrangePrioritiesBeforeCreate(int periodId, int treeId, int priority);

        /// <summary>
        /// RearrangePrioritiesBeforeUpdate
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="treeId"></param>
        /// <param name="oldPriority"></param>
        /// <param name="newPriority"></param>
        /// <returns></returns>
        List<RuleViewModel> RearrangePrioritiesBeforeUpdate(int periodId, int treeId, int oldPriority, int newPriority);

        /// <summary>
        /// IsLowerPriorityExist
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="treeId"></param>
        /// <param name="targetPriority"></param>
        /// <returns></returns>
        bool IsLowerPriorityExist(int periodId, int treeId, int targetPriority);

        /// <summary>
        /// RearrangePrioritiesAfterDelete
        /// </summary>
        /// <param name="periodId"></param>
        /// <param name="treeId"></param>
        /// <param name="targetPriority"></param>
        /// <returns></returns>
        List<RuleViewModel> RearrangePrioritiesAfterDelete(int periodId, int treeId, int targetPriority);

        /// <summary>
        /// FillResponseModel
        /// </summary>
        /// <param name="response"></param>
        /// <param name="periodId"></param>
        /// <param name="treeId"></param>
        /// <param name="balanceSheetId"></param>
        void FillResponseModel(ResponseWithPriorityModel<RuleViewModel> response, int periodId, int treeId, int? balanceSheetId = null);
    }
}
