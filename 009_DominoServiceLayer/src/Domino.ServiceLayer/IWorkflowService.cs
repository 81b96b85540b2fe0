using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Long-running workflows. Every member returns a Task except GenerateMagazinePdf, which runs
    /// synchronously. GenerateMagazinePdf and ConsolidationProcessAsync both receive a
    /// ProcessingUpdateModel beside their input, the same type ITreeService.GetNodeDependencies
    /// fills. Results come back either as error or message lists or, for the processing calls, only
    /// through that update model.
    /// </summary>
    public interface IWorkflowService
    {
        /// <summary>
        /// recalculate balance codes of worksheet after add and remove worksheet service
        /// if the worksheets are balance or whole, the balance code must be recalculated
        /// </summary>
        /// <param name="model"></param>
        Task<List<ErrorMessage>> UpdateBalanceCodesWorkflow(AutoBalanceSheetUpdateModel model);

        /// <summary>
        /// Generate company magazine based on multiple worksheet in pdf file using C1 lib service
        /// </summary>
        /// <param name="processInput"></param>
        /// <param name="processUpdateModel"></param>
        void GenerateMagazinePdf(StatementPdfRequirements processInput, ProcessingUpdateModel processUpdateModel);

        /// <summary>
        /// Calculate the Consolidation group member nodes pro_rata based on ownership
        /// by creating temporary consolidation group mappings pro_rata and remove datagroup tagNameIndex within 
        /// </summary>
        /// <param name="processInput"></param>
        /// <param name="processUpdateModel"></param>
        Task ConsolidationProcessAsync(ConsolidationProcessModel processInput, ProcessingUpdateModel processUpdateModel);

        /// <summary>
        /// Change member company value components in corresponding to their new ownership.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<List<MappingResultMessage>> MappingResultChangeAsync(MappingResultProcessModel model);

        /// <summary>
        /// calculate reults and create worksheets in corresponding to the IsFinal input
        /// </summary>
        /// <param name="model"></param>
        Task<List<ErrorMessage>> PreparationBeforeOperation(RecalculationModel model);

        /// <summary>
        /// Takes the same RecalculationModel as PreparationBeforeOperation, which returns only
        /// errors. Anything this step needs from the preparation must therefore travel on that
        /// shared model or in stored state.
        /// </summary>
        Task<RecalculationResultModel> CompletionAfterOperation(RecalculationModel model);

        /// <summary>
        /// Create a copy of a period
        /// based on user specified filters
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<ResponseModel<PeriodViewModel>> CopyPeriodAsync(PeriodCopyModel model);

        /// <summary>
        /// calculate reults and create worksheets in corresponding to the IsFinal input
        /// </summary>
        Task CalculateDynamicDocumentsProcessAsync(DocumentCalculateModel model);
    }
}
