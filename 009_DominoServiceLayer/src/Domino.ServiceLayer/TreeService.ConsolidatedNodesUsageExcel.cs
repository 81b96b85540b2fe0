/*
 * Builds a consolidated node-usage Excel report for one period across a set of selected companies.
 * The report method checks the company list and loads usage rows through a stored procedure. It
 * also builds a set of shared-node rows and stops with an error only when both sets are empty. It
 * then runs the path step on the usage rows, builds per-company reports for the filter and passes
 * everything, with a timestamped file name, to the Excel writer. Helpers wrap stored-procedure
 * calls, reverse node paths and read a period's tree settings.
 */
using Domino.DataLayer.Constants;
using System.Threading.Tasks;
using Domino.DomainClasses;
using Domino.ViewModels;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using ErrorMessage = Domino.ViewModels.ErrorMessage;
using Domino.Utility.Extensions;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        #region Report
        public async Task<ReturnModel<string>> GetConsolidatedNodesUsageExcel(int periodId, List<int> companyIdList, int filter)
        {
            var result = new ReturnModel<string>();
            // A company selection is required; without it the method returns only an error and no
            // database work is done.
            if (!CollectionHelpers.HasItems(companyIdList))
            {
                result.Errors.Add(new ErrorMessage
                {
                    Code = ErrorCodes.ShouldSelectSomeCompany
                });
                return result;
            }
            var nodes = await GetConsolidateNodeUsagesAsync(periodId, companyIdList);
            var shareNodes = BuildConsolidateNodeUsages(periodId, companyIdList, filter);
            // The request is rejected only when both lists lack items; one non-empty list is
            // enough to produce a workbook.
            if (!CollectionHelpers.HasItems(nodes) && !CollectionHelpers.HasItems(shareNodes))
            {
                result.Errors.Add(new ErrorMessage
                {
                    Code = ErrorCodes.LoadPdfEmptyFileError
                });
                return result;
            }
            // This is awaited before the per-company reports are built from the same nodes list,
            // so its work finishes first.
            await GetConsolidateNodesUsagePathAsync(nodes, periodId);
            var companiesNodesReport = BuildCompanyUsageReports(filter, nodes);

            // The file name is the report constant with spaces turned into hyphens, then a
            // date-time part, then the Excel extension.
            var title = TreeReportConstants.ConsolidateNodesReport.SpacesToHyphen().AddDateTimeToFileName() +
                TreeReportConstants.ExcelExtension;
            return excelWriter.ConsolidateNodesReport(nodes, companiesNodesReport, shareNodes, title);

        }
        #endregion

        private async Task<List<ConsolidateNodeUsage>>
            GetConsolidateNodeUsagesAsync(int periodId, List<int> companyIds)
        {
            // Each company id is wrapped in a DbIdListModel so the whole list goes to the
            // procedure as one list parameter.
            var input = new SpGetConsolidatedNodesDependenciesInput
            {
                PeriodId = periodId,
                CompanyIdList = companyIds.Select(x => new DbIdListModel(x)).ToList()
            };
            var result = (await unitOfWork
                .CallProcedureAsync<ConsolidateNodeUsage>(SqlStoreProcedures.SpGetConsolidatedNodesDependencies, input)).ToList();

            return result;
        }

        private async Task<List<NodePathViewModel>> GetNodePathsAsync(int periodId, bool withRoot, List<int> nodeIds)
        {
            var input = new SpGetPathNodesInput
            {
                PeriodId = periodId,
                WithRoot = withRoot,
                NodeIdList = nodeIds.Select(x => new DbIdListModel(x)).ToList()
            };
            var paths = (await unitOfWork
                .CallProcedureAsync<NodePathViewModel>(SqlStoreProcedures.SpGetNodePath, input)).ToList();
            // Every returned path is rewritten in place before the list is handed back.
            paths.ForEach(NormalizePathCopy);

            return paths;
        }

        /// <summary>
        /// مسیر گره از رویه از گره به سوی ریشه می آید؛ ترتیب عنوان ها از ریشه به گره می شود
        /// </summary>
        private void NormalizePathCopy(NodePathViewModel nodePath)
        {
            if (string.IsNullOrEmpty(nodePath?.Path))
                return;

            // Empty segments are dropped, so the rejoined path has no blank titles; for example,
            // titles A, B, C read from node upward become C, B, A.
            var titles = nodePath.Path.Split(new[] { Domino.CommonResource.Constants.Constants.PathSplitter }, System.StringSplitOptions.RemoveEmptyEntries);
            nodePath.Path = string.Join(Domino.CommonResource.Constants.Constants.PathSplitter, titles.Reverse());
        }

        #region TreeSettings
        private async Task<List<TreeSetting>> GetTreeSettings(int periodId)
        {
            // The period filter runs in the database, and a period with no settings yields an
            // empty list.
            return await treeSettingSet
                .Where(s => s.PeriodId == periodId)
                .ToListAsync();
        }
        #endregion
    }
}
