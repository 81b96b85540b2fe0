/*
 * Reads and edits a period's tree settings for TreeService. GetTreeSettingsAsync loads the Actual
 * settings of a period and of its group period in one query, then builds consolidated nodes from
 * both. PrepareTreeSettingsToEditAsync compares the submitted consolidated nodes with the stored
 * ones and records the root group. PutTreeSettingAsync validates only when the
 * HasChangedConsolidationCompanies flag set there is true, so preparation should run before it.
 * RefreshWorksheetFlow picks the group or company worksheet procedure by company type.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        public async Task<TreeSettingModel> GetTreeSettingsAsync(int periodId, int companyId, bool isReferencePeriod, int referencePeriodId)
        {
            var result = new TreeSettingModel();
            var groupPeriod = 0;
            var referenceCompanyId = companyId;

            // For a reference period, groupPeriod stays 0 and referenceCompanyId stays companyId.
            if (!isReferencePeriod)
            {
                var selectedPeriod = await periodSet.FirstOrDefaultAsync(x => x.Id == periodId);
                // An unknown period falls back to group period 0 and to the passed companyId.
                groupPeriod = selectedPeriod?.GroupPeriod ?? 0;
                referenceCompanyId = selectedPeriod?.CreatedByCategoryId ?? companyId;
            }

            // Both periods' settings come back in one query and are split in memory below.
            var treeSettings = await treeSettingSet.Where(x => x.PeriodId == periodId || x.PeriodId == groupPeriod)
                                                  .ToListAsync();

            var selectedPeriodTreeSetting = treeSettings.Where(x => x.PeriodId == periodId).ToList();
            var periodTreeSetting = treeSettings.Where(x => x.PeriodId == groupPeriod).ToList();

            // Only the first Actual-type setting of each period is used, and either may be null.
            var dbSelectedPeriodTreeSetting = selectedPeriodTreeSetting.FirstOrDefault(x => x.TreeSettingType == TreeSettingType.Actual);

            var dbPeriodTreeSetting = periodTreeSetting.FirstOrDefault(x => x.TreeSettingType == TreeSettingType.Actual);

            result.ConsolidatedNodes = BuildConsolidatedNodes(dbSelectedPeriodTreeSetting, dbPeriodTreeSetting, referenceCompanyId, referencePeriodId);
            return result;
        }

        public async Task PrepareTreeSettingsToEditAsync(TreeSettingPutModel model)
        {
            var treeSettings = await GetTreeSettingsByPeriodAsync(model.PeriodId);

            if (CollectionHelpers.HasItems(model.ConsolidatedNodes))
            {
                var dbModel = treeSettings.FirstOrDefault(t => t.ConsolidatedSetting != null);
                // Except yields set differences: submitted {1,2} against stored {2,3} gives {1} to
                // add and {3} to delete.
                model.ConsolidationCompaniesToAdd = model.ConsolidatedNodes.Except(dbModel.ConsolidatedSetting).ToList();
                model.ConsolidationCompaniesToDelete = dbModel.ConsolidatedSetting.Except(model.ConsolidatedNodes).ToList();
                // The flag is true only if at least one company is added or removed.
                model.HasChangedConsolidationCompanies = CollectionHelpers.HasItems(model.ConsolidationCompaniesToAdd) || CollectionHelpers.HasItems(model.ConsolidationCompaniesToDelete);

            }

            // The root group is set even when no consolidated nodes were submitted.
            var group = companyService.GetRoot(model.ReferencePeriod);
            model.RootGroup = group.Id;
        }

        /* Put item validation */
        public async Task<List<ErrorMessage>> PutTreeSettingAsync(TreeSettingPutModel model)
        {
            var errors = new List<ErrorMessage>();
            var treeSettings = await GetTreeSettingsByPeriodAsync(model.PeriodId);

            // An unchanged consolidation returns an empty error list without validation.
            if (model.HasChangedConsolidationCompanies)
            {
                var dbModel = treeSettings.FirstOrDefault(t => t.ConsolidatedSetting != null);

                errors = await ValidateConsolidationChangesAsync(model, dbModel);
            }
            return errors;
        }

        /* Refresh Worksheet flow procedures */
        public async Task RefreshWorksheetFlow(WorksheetUpdateModel worksheetUpdateModel)
        {
            // Group companies run the group procedure, and every other company type runs the
            // company one.
            if (worksheetUpdateModel.CompanyType == CompanyType.Group)
                await CallGroupWorksheetProcedureAsync(worksheetUpdateModel);
            else
                await CallCompanyWorksheetProcedureAsync(worksheetUpdateModel);
        }
    }
}
