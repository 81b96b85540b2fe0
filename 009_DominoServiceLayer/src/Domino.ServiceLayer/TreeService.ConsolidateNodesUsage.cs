/*
 * Builds consolidation data for a tree service. Consolidate-node usage rows get their full paths
 * filled in. Rows from a dependency-check stored procedure become error messages that block a
 * delete. Consolidation companies to remove and to add are applied to a tree setting, which is
 * then saved.
 */
using Domino.DataLayer.Constants;
using AutoMapper;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.DomainClasses.BaseModels;
using Domino.FileIO;
using Domino.FileStorage;
using Domino.Security;
using Domino.Utility;
using Domino.ViewModels;
using ExcelDataReader;
using FluentValidation.Results;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {

        /// <summary>
        /// Fills the paths of consolidate nodes descendants usage in consolidation
        /// </summary>
        /// <param name="consolidateNodeUsage">Collection of consolidate nodes descendants usage in consolidation</param>
        public async Task GetConsolidateNodesUsagePathAsync(List<ConsolidateNodeUsage> consolidateNodeUsage, int rootId)
        {
            // The reassignment makes a new sorted list, but it holds the caller's own objects, so
            // the Path values set below show up in the caller's list.
            consolidateNodeUsage = consolidateNodeUsage.OrderBy(r => r.RootId).ThenBy(r => r.ParentId).ToList();

            var consolidateNodes = consolidateNodeUsage.Select(x => x.NodeId).Distinct().ToList();
            // Parents that are not themselves usage nodes are outside this set, so their paths are
            // fetched from the tree in a single call under rootId.
            var dependentNodes = consolidateNodeUsage.Select(r => r.ParentId).Except(consolidateNodes).Distinct().ToList();

            var pathOfConsolidateNodes = await GetPathOfNodesAsync(
                 dependentNodes, true, rootId);

            // A node may appear in several rows. Its path comes from the parent of its first row
            // (after sorting), and every row for that node gets the same path.
            consolidateNodes.ForEach(node =>
            {
                var consolidateNodeUsageByNodeId = consolidateNodeUsage.Where(r => r.NodeId == node).ToList();
                var parentId = consolidateNodeUsageByNodeId.GetFirstItem().ParentId;
                // If the parent is also a usage node, its row's Path is used as it stands at that
                // moment. For example, with a parent path A\B and node name C, the result is
                // A\B\C.
                var pathOfNode =
                    pathOfConsolidateNodes.FirstOrDefault(r => r.Id == parentId)?.Path ??
                    consolidateNodeUsage.FirstOrDefault(r => r.NodeId == parentId).Path;
                consolidateNodeUsageByNodeId.ForEach(r => r.Path = pathOfNode + @"\" + r.NodeName);
            });
        }



        /// <summary>
        /// Gets a list of consolidate companies dependent to a node.
        /// </summary>
        /// <param name="periodId">Period Id</param>
        /// <param name="companyId">Company Id</param>
        /// <param name="companyType">Company Type</param>
        /// <param name="companyIds">list of company Id</param>
        /// <returns>A list of error messages.</returns>
        public async Task<List<ErrorMessage>> GetConsolidateNodesUsageAsErrorMessageAsync(int periodId, int companyId, CompanyType companyType, List<int> companyIds)
        {
            var errorMessages = new List<ErrorMessage>();
            // Each row returned by the procedure is one node still in use by a consolidation
            // company.
            IList<LeafUsage> consolidateNodeUsages = await this.unitOfWork.CallProcedureAsync<LeafUsage>(SqlStoreProcedures.SpCheckConsolidatedNodeBeforeDelete, new SpCheckConsolidatedNodeBeforeDeleteInput()
            {
                PeriodId = periodId,
                CompanyId = companyId,
                CompanyType = companyType,
                Companies = companyIds.Select(c => new DbIdListModel { Id = c }).ToList()
            });

            // A null or empty result gives an empty list, which means nothing blocks the delete.
            if (consolidateNodeUsages != null && consolidateNodeUsages.Any())
            {
                foreach (var consolidateNodeUsage in consolidateNodeUsages)
                {
                    var errorMessage = new ErrorMessage
                    {
                        Code = ErrorCodes.UnableToDeleteConsolidationNodeDueToDependency
                    };

                    // The node value is shown as name plus code in parentheses, with a trailing
                    // space.
                    errorMessage.KeyValues.Add(new ViewModels.KeyValuePair { Key = $"Node", Value = consolidateNodeUsage.NodeName + " (" + consolidateNodeUsage.NodeCode + ") " });
                    errorMessage.KeyValues.Add(new ViewModels.KeyValuePair { Key = "Company", Value = consolidateNodeUsage.ItemName });

                    errorMessages.Add(errorMessage);
                }
            }

            return errorMessages;
        }

        /// <summary>
        /// Applies the consolidation companies to delete and to add on a tree setting and saves it.
        /// </summary>
        /// <param name="model">Tree setting changes</param>
        /// <param name="setting">Tree setting to update</param>
        /// <returns>A list of error messages.</returns>
        private async Task<List<ErrorMessage>> ValidateConsolidationChangesAsync(TreeSettingPutModel model, TreeSetting setting)
        {
            var errorMessages = new List<ErrorMessage>();
            var consolidatedSetting = setting.ConsolidatedSetting;

            if (model.ConsolidationCompaniesToDelete.HasItems())
            {
                RemoveConsolidationNodes(model);
                // Except uses default equality and also drops duplicate entries. When nothing is
                // deleted, the variable stays the setting's own list, so the AddRange below
                // changes that list directly.
                consolidatedSetting = consolidatedSetting.Except(model.ConsolidationCompaniesToDelete).ToList();
            }

            if (model.ConsolidationCompaniesToAdd.HasItems())
            {
                // The errors from adding replace the empty list. The removal step adds no errors.
                errorMessages = AddConsolidationNodes(model);
                consolidatedSetting.AddRange(model.ConsolidationCompaniesToAdd);
            }

            setting.UpdateConsolidationSetting(consolidatedSetting);
            this.unitOfWork.MarkAsChanged(setting);
            // The setting is committed even when adding returned errors.
            await this.unitOfWork.CommitAsync();

            return errorMessages;
        }
    }
}
