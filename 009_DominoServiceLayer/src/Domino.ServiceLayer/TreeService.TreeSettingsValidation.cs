/*
 * Validates and resets the consolidation settings of a period's tree.
 * ResetConsolidationBranchesToSetting loads the normal tree setting, stores the reference period's
 * root company on the model, and resets either one node or all of them.
 * ValidateTreeSettingsToEditAsync calls CheckTreeSettingPutAsync only when the consolidation
 * companies changed, and it reports that check's first error. For a data bank, the check returns
 * any descendant-period errors before it looks at node usage.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Tree Service
    /// </summary>
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Create tree but just nodes for selected companies
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<ErrorMessage> ResetConsolidationBranchesToSetting(ConsolidationNodeResetModel model)
        {
            var treeSetting = await GetTreeSettingAsync(model.PeriodId, TreeSettingType.Normal);

            // The model is changed here, so the reset methods see RootGroup as the root company of
            // the reference period, not of PeriodId.
            model.RootGroup = companyService.GetRoot(model.ReferencePeriod).Id;

            // A positive NodeId resets a single node, while zero or a negative value resets all
            // consolidated nodes.
            if (model.NodeId > 0)
            {
                return ResetConsolidatedNode(model, treeSetting);
            }
            else
            {
                return ResetConsolidatedNodes(model, treeSetting);
            }
        }

        /// <summary>
        /// Input schema setting
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<List<ErrorMessage>> CheckTreeSettingPutAsync(TreeSettingPutModel model)
        {
            var result = new List<ErrorMessage>();

            // When there is nothing to delete, the empty list is returned and the edit passes.
            if (CollectionHelpers.HasItems(model.ConsolidationCompaniesToDelete))
            {
                // Check validation data
                if (model.CompanyType == CompanyType.DataBank)
                {
                    // Only data banks get this check, and any error it finds ends the method
                    // before node usage is checked.
                    result = FindDescendentPeriodUseErrors(model.PeriodId, model.ConsolidationCompaniesToDelete, model.ReferencePeriod);
                    if (CollectionHelpers.HasItems(result))
                    {
                        return result;
                    }
                }

                // Every company type reaches this call, including a data bank with no
                // descendant-period errors, and its result replaces the earlier empty list.
                result = await GetConsolidateNodesUsageAsErrorMessageAsync(model.PeriodId, model.CompanyId, model.CompanyType, model.ConsolidationCompaniesToDelete);
            }

            return result;
        }

        /// <summary>
        /// Input schema setting
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<CommonResponse> ValidateTreeSettingsToEditAsync(TreeSettingPutModel model)
        {
            CommonResponse commonResponse = new CommonResponse();

            if (model.HasChangedConsolidationCompanies)
            {
                var errorMessageList = await CheckTreeSettingPutAsync(model);
                if (CollectionHelpers.HasItems(errorMessageList))
                {
                    // Only the first error is passed on, even when several were found.
                    commonResponse.Errors.Add(CollectionHelpers.GetFirstItem(errorMessageList));
                    return commonResponse;
                }
            }

            return commonResponse;
        }
    }
}
