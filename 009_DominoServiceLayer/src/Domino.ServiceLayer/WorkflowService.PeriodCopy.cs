using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// گام های کپی دوره (CopyPeriodAsync)
    /// </summary>
    public partial class WorkflowService
    {
        #region Period Copy

        /// <summary>
        /// پس از کپی درختواره ها: گره ها و درختواره های کنار گذاشته، فرمول ها و اقلام تعدیلی که کپی می شوند
        /// </summary>
        private async Task CopyRecordsAsync(PeriodCopyModel model)
        {
            // All bulk work queued while preparing formulas and exclusions is committed in one
            // call.
            await PreparationForPeriodCopy(model);
            await unitOfWork.BulkCommitAsync();
        }

        /// <summary>
        /// کپی اسناد تعدیل (بی اقلام کنار گذاشته) در پوشه های کپی شده؛ اسناد تازه برای محاسبه دوباره مغایرت ها در مدل بازمحاسبه می روند
        /// </summary>
        private void CopyAdjustmentsAndFormulas(PeriodCopyModel model)
        {
            // A missing DestinationPeriodId becomes 0 through GetValueOrDefault.
            var copiedAdjustments = adjustmentService.CopyAdjustments(model.BasePeriodId, model.DestinationPeriodId.GetValueOrDefault(),
                model.UserId, model.ExcludedAdjustmentItems, model.Folders);

            model.RecalculationModel.AdjustmentIdList.AddRange(copiedAdjustments.Select(a => a.NewRecordId));
            // Variance is recalculated only when at least one adjustment was copied.
            model.RecalculationModel.ShouldCalculateVariance = copiedAdjustments.Any();
        }

        /// <summary>
        /// دوره گروه با دوره های تجمیع شده: کاربرگ درختواره های نگاشت گروه پس از بازمحاسبه تازه می شوند
        /// </summary>
        private async Task SaveCopiedPeriodAsync(PeriodCopyModel model)
        {
            await RemoveUnavailableNodesAfterCopyAsync(model);
            AddMappingTreesToRecalculation(model, TreeType.MappingTree);
        }

        /// <summary>
        /// دوره شرکت با تراز اثر داده شده: کاربرگ درختواره های نگاشت شرکت پس از بازمحاسبه تازه می شوند
        /// </summary>
        private async Task RunPeriodCopyAsync(PeriodCopyModel model)
        {
            await RemoveUnavailableNodesAfterCopyAsync(model);
            AddMappingTreesToRecalculation(model, TreeType.MappingTree);
        }

        private async Task RemoveUnavailableNodesAfterCopyAsync(PeriodCopyModel model)
        {
            await unitOfWork.CallProcedureAsync(SqlStoreProcedures.SpRemoveUnavailableNodesAfterCopyPeriod, new SpPeriodCopyInput
            {
                SourcePeriodId = model.BasePeriodId,
                DestinationPeriodId = model.DestinationPeriodId.GetValueOrDefault()
            });
        }

        /// <summary>
        /// Queues each mapping tree of the destination period once. Trees already in the
        /// recalculation list are skipped, so repeated calls add no duplicates.
        /// </summary>
        private void AddMappingTreesToRecalculation(PeriodCopyModel model, TreeType treeType)
        {
            // ToList makes a separate copy. The lazy Where runs during AddRange on
            // TreeRecalculationModels, and reading that same list while adding to it would throw.
            var recalculatedTreeIds = model.RecalculationModel.TreeRecalculationModels.Select(t => t.TreeId).ToList();
            var mappingTrees = treeService.GetMappingFiscalTrees(model.CompanyId, model.DestinationPeriodId.GetValueOrDefault())
                .Where(t => !recalculatedTreeIds.Contains(t.Id));

            model.RecalculationModel.TreeRecalculationModels.AddRange(mappingTrees.Select(t => new TreeRecalculationModel
            {
                TreeId = t.Id,
                TreeType = treeType
            }));
        }

        #endregion
    }
}
