/*
 * Declares process tracking. RegisterProcess takes a ProcessType, untyped input data and user,
 * company and period ids, and returns a string id. That id is the key that the progress, status,
 * cancel, delete and input-lookup methods take. Other deletions go by type, by user and company,
 * or by period. The Example methods each return a ready-made ProcessingItemModel for a different
 * outcome.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using System.Collections.Generic;
using Domino.ViewModels.ViewModels;

namespace Domino.ServiceLayer
{
    public interface IProcessService
    {
        #region Example

        ProcessingItemModel Example_RunningConnection();
        ProcessingItemModel Example_DoneWithRegularError();
        ProcessingItemModel Example_DoneWithDescriptiveError();
        ProcessingItemModel Example_DoneSuccessfullyAndFinishedWithoutOutputFile();
        ProcessingItemModel Example_DoneSuccessfullyAndFinishedWithOutputFile();
        ProcessingItemModel Example_DoneSuccessfullyAndFinishedWithOutputFileAndWarning();
        ProcessingItemModel Example_PdfDoneSuccessfullyAndFinishedWithOutputFile();

        #endregion

        void DeleteLocalProcesses();

        List<ProcessingItemModel> GetProcesses(string userId, int companyId);

        void Delete(string id);

        void DeleteByType(ProcessType type);

        void DeleteDoneProcesses(int companyId, string userId, ProcessType processType);

        void DeletePreviousNodeReportProcesses(int companyId, string userId);
        void DeletePreviousConsolidationProcesses(int periodId, string userId);

        void Cancel(string id);

        /// <summary>
        /// inputData is typed object; the Get...ProcessInput methods give it back as one specific
        /// model for a given id.
        /// </summary>
        string RegisterProcess(ProcessType processType, object inputData, string userId, int companyId, int periodId);

        /// <summary>
        /// remainingSeconds is a long and defaults to 0; incrementValue is an int.
        /// </summary>
        void InitializeProcess(string id, int incrementValue, long remainingSeconds = 0);

        void SetIncrementValue(string id, int incrementValue);

        /// <summary>
        /// Progress can be changed three ways: SetPercent sets a percent, IncreasePercent adds an
        /// increment, and SetIncrementValue stores an increment for the id.
        /// </summary>
        void SetPercent(string id, int percent);

        void IncreasePercent(string id, int incrementValue);

        void UpdateProcess(ProcessingUpdateModel model);

        ProcessStatus GetProcessStatus(string id);

        StatementPdfRequirements GetPdfProcessInput(string id);

        DocumentCalculateModel GetDocumentProcessInput(string id);

        NodeDeleteModel GetNodeReportProcessInput(string id);

        ConsolidationProcessModel GetConsolidationProcessInput(string id);

        ConnectionRunModel GetConnectionRunProcessInput(string id);
    }
}
