/*
 * Manages substitute-node rules, which are mapping templates whose SubstituteNodeId is greater
 * than zero and which pair a node with a substitute node for a period. GetSubstituteNodes filters,
 * searches and pages these rules, and SubstitudeNodeValidation checks a proposed pair.
 * AddSubstituteNode and EditSubstituteNode persist rules through the unit of work, and
 * DeleteSubstituteNodes clears the link by setting it back to zero instead of removing rows.
 * AttachTreeNodes fills names, codes and tree position from the tree service, and
 * ApplyMappingSelection marks tree nodes that appear as mapping sources.
 */
using Domino.DataLayer.Constants;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.ViewModels;
using Domino.DomainClasses;
using Domino.FileIO.Excel;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System.Linq.Expressions;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.Utility;
using Domino.Utility.Extensions;
using MongoDB.Driver;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        private void ApplyMappingSelection(List<MappingTreeViewModel> list, List<NodeMapping> nodeMappings, int mappingTemplateId, int periodId, bool multipleMapping)
        {
            if (!CollectionHelpers.HasItems(nodeMappings))
                return;

            var nodeIds = list.Select(a => a.Id).ToList();
            // Keeps only source ids present in the given tree list; an id can appear more than
            // once when several mappings share a source.
            var sourceDocumentIds = nodeMappings.SelectMany(m => m.NodeMappingSources)
                .Where(n => nodeIds.Contains(n.SourceNodeId)).Select(a => a.SourceNodeId).ToList();

            if (!CollectionHelpers.HasItems(sourceDocumentIds))
                return;

            List<int> childSourcesNodeIds = ApplyMatchGroupsToNodes(list, sourceDocumentIds);

            // Disabling runs before the multipleMapping branch, so it happens in both cases.
            DisableNodes(list, childSourcesNodeIds);

            // With multiple mapping the sources are only marked and the method stops; otherwise
            // the matching ids go on to the overload that takes an id list, with multipleMapping
            // false.
            if (multipleMapping)
            {
                MarkAsMapped(list, sourceDocumentIds);
                return;
            }

            ApplyMappingSelection(list, sourceDocumentIds, mappingTemplateId, periodId, false);
        }

        public List<MappedFileModel> GetMappedFilesInPeriod(int periodId)
        {
            var result = _uow.CallProcedure<MappedFileModel>(SqlStoreProcedures.SpGetMappedFilesInPeriod,
                new SpPeriodIdInput { PeriodId = periodId }, false);

            return result.ToList();
        }

        public PageModel<MappingRuleViewModel> GetSubstituteNodes(MappingRuleFilterModel model)
        {
            var response = new PageModel<MappingRuleViewModel>();

            // A SubstituteNodeId of zero means no substitute, so only templates above zero count
            // as rules.
            var substituteRuleList = mappingTemplates.Where(c =>
                c.PeriodId == model.PeriodId && c.TreeId == model.TreeId && c.SubstituteNodeId > 0).ToList();

            if (substituteRuleList.Count == 0)
                return response;

            if (model.NodeId != null && model.NodeId > 0)
            {
                // Narrows the rules to those whose own node is in the child id list of the chosen
                // node.
                var childrenIdList = treeService.GetNodeChildrenIdList((int)model.NodeId, model.PeriodId, true);
                substituteRuleList = substituteRuleList.Where(c => childrenIdList.Contains(c.NodeId)).ToList();
            }

            var finalNodeIdList = substituteRuleList.Select(a => a.NodeId).ToList();
            finalNodeIdList.AddRange(substituteRuleList.Select(a => a.SubstituteNodeId));
            // Node and substitute ids are fetched in one batch; Distinct drops ids that appear on
            // both sides of different rules.
            var nodeList = treeService.GetNodesByIdList(finalNodeIdList.Distinct().ToList(), model.PeriodId);
            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
            {
                var searchResult = nodeList.Where(a => a.Name.Contains(model.SimpleSearchKey) || a.Code.Contains(model.SimpleSearchKey)).ToList();
                var searchedIdList = searchResult.Select(a => a.Id).ToList();
                // The filter tests only the rule's NodeId, so searching for a substitute's name
                // keeps a rule only if that text also matches its main node.
                substituteRuleList = substituteRuleList.Where(c => searchedIdList.Contains(c.NodeId)).ToList();
            }

            var finalResult = new List<MappingRuleViewModel>();
            foreach (var substituteRule in substituteRuleList)
            {
                // A node missing from the lookup leaves its name and code null instead of failing.
                var nodeModel = nodeList.FirstOrDefault(a => a.Id == substituteRule.NodeId);
                var substituteNodeModel = nodeList.FirstOrDefault(a => a.Id == substituteRule.SubstituteNodeId);

                finalResult.Add(new MappingRuleViewModel()
                {
                    Id = substituteRule.Id,
                    NodeId = substituteRule.NodeId,
                    NodeName = nodeModel?.DisplayName,
                    NodeCode = nodeModel?.DisplayCode,
                    SubstituteId = substituteRule.SubstituteNodeId,
                    SubstituteCode = substituteNodeModel?.DisplayCode,
                    SubstituteName = substituteNodeModel?.DisplayName
                });
            }

            // Total counts all matches before paging: 23 rules with page size 10 give Total 23 and
            // three items on page 3.
            response.Total = finalResult.Count;
            response.List = finalResult.OrderBy(model.SortProperty, (int)model.SortDirection)
                .Paging(model.PageNumber, model.PageSize).ToList();

            return response;
        }

        public ErrorMessage SubstitudeNodeValidation(MappingRuleAddModel model)
        {
            // An Id of zero means a new rule; edits skip the checks on the rule's own node.
            var isAdding = model.Id == 0;

            var nodeIds = new List<int>() { model.NodeId, model.SubstituteId };

            var nodeInfos = treeService.GetNodesByIdList(nodeIds, model.PeriodId);

            var nodeInfo = nodeInfos.FirstOrDefault(x => x.Id == model.NodeId);
            var substituteInfo = nodeInfos.FirstOrDefault(x => x.Id == model.SubstituteId);

            // A node and its substitute must differ in AccountType.
            if (nodeInfo.AccountType == substituteInfo.AccountType)
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.InvalidSubstituteNodeDueToAccountType
                };
            }

            // Rules from every tree in the period are considered, touching either node on either
            // side.
            var existedRules = mappingTemplates.Where(c =>
                    c.PeriodId == model.PeriodId && c.SubstituteNodeId > 0 && (nodeIds.Contains(c.NodeId) || nodeIds.Contains(c.SubstituteNodeId)))
                .ToList();

            // Checks run in order and the first failure is returned.
            if (isAdding && existedRules.Any(c => c.NodeId == model.NodeId))
                return new ErrorMessage
                {
                    Code = ErrorCodes.NodeAlreadyHasSubstitute,
                    KeyValues =
                    {
                        new KeyValuePair() { Key = "Substitute_Existing_NodeName", Value = nodeInfo.DisplayName }
                    }
                };

            if (isAdding && existedRules.Any(c => c.SubstituteNodeId == model.NodeId))
                return new ErrorMessage
                {
                    Code = ErrorCodes.NodeAlreadyIsSubstitute,
                    KeyValues =
                    {
                        new KeyValuePair() { Key = "Substitute_Existing_NodeName", Value = nodeInfo.DisplayName }
                    }
                };

            // The proposed substitute may not itself have a substitute, for edits as well as adds.
            if (existedRules.Any(c => c.NodeId == model.SubstituteId))
                return new ErrorMessage
                {
                    Code = ErrorCodes.NodeAlreadyHasSubstitute,
                    KeyValues =
                    {
                        new KeyValuePair() { Key = "Substitute_Existing_NodeName", Value = substituteInfo.DisplayName }
                    }
                };

            // Excludes the rule being edited, so saving an edit with the same substitute passes.
            if (existedRules.Any(c => c.SubstituteNodeId == model.SubstituteId && c.Id != model.Id))
                return new ErrorMessage
                {
                    Code = ErrorCodes.NodeAlreadyIsSubstitute,
                    KeyValues =
                    {
                        new KeyValuePair() { Key = "Substitute_Existing_NodeName", Value = substituteInfo.DisplayName }
                    }
                };

            // Null means the pair is valid.
            return null;
        }

        public ResponseModel<MappingRuleViewModel> AddSubstituteNode(MappingRuleAddModel model)
        {
            // Reuses any template for this node in the period, whatever its tree, instead of
            // creating a second one.
            var mappingTemplateModel = mappingTemplates.FirstOrDefault(c =>
                c.PeriodId == model.PeriodId && c.NodeId == model.NodeId);

            if (mappingTemplateModel == null)
            {
                // A new template takes its TreeId from the node's RootId.
                var rootId = treeService.GetNode(model.NodeId, model.PeriodId).RootId;

                mappingTemplateModel = new MappingTemplate
                {
                    NodeId = model.NodeId,
                    TreeId = (int)rootId,
                    PeriodId = model.PeriodId,
                    SubstituteNodeId = model.SubstituteId
                };

                mappingTemplates.Add(mappingTemplateModel);

            }
            else
            {
                mappingTemplateModel.SubstituteNodeId = model.SubstituteId;
                // The existing template is flagged as changed so the commit writes the new
                // substitute.
                _uow.MarkAsChanged(mappingTemplateModel);
            }

            _uow.Commit();

            var response = new ResponseModel<MappingRuleViewModel>();

            var responseModel = _mapper.Map<MappingRuleViewModel>(mappingTemplateModel);
            // Added is set even when an existing template was updated rather than inserted.
            responseModel.Added = true;
            response.Models.Add(responseModel);
            AttachTreeNodes(response.Models, model.PeriodId);

            return response;
        }

        /// <summary>
        /// Looks up all node and substitute ids in one call, then copies display name, code, Depth
        /// as Level, Priority as Order and Path onto each view model, plus the substitute's name
        /// and code.
        /// </summary>
        private void AttachTreeNodes(List<MappingRuleViewModel> list, int periodId)
        {
            var nodeIds = list.Select(a => a.NodeId).ToList();
            nodeIds.AddRange(list.Select(a => a.SubstituteId));
            var nodeList = treeService.GetNodesByIdList(nodeIds, periodId);

            list.ForEach(viewModel =>
            {
                var nodeViewModel = nodeList.FirstOrDefault(a => a.Id == viewModel.NodeId);
                viewModel.NodeName = nodeViewModel.DisplayName;
                viewModel.NodeCode = nodeViewModel.DisplayCode;
                viewModel.Level = nodeViewModel.Depth;
                viewModel.Order = nodeViewModel.Priority;
                viewModel.Path = nodeViewModel.Path;

                var nodeSubstituteViewModel = nodeList.FirstOrDefault(a => a.Id == viewModel.SubstituteId);
                viewModel.SubstituteName = nodeSubstituteViewModel.DisplayName;
                viewModel.SubstituteCode = nodeSubstituteViewModel.DisplayCode;
            });
        }

        public ResponseModel<MappingRuleViewModel> EditSubstituteNode(MappingRuleAddModel model)
        {
            var mappingTemplateModel = mappingTemplates.FirstOrDefault(c => c.Id == model.Id);

            var response = new ResponseModel<MappingRuleViewModel>();

            // If the node is unchanged, only the substitute is replaced on the same template.
            if (mappingTemplateModel.NodeId == model.NodeId)
            {
                mappingTemplateModel.SubstituteNodeId = model.SubstituteId;
                _uow.MarkAsChanged(mappingTemplateModel);
                _uow.Commit();
                response.Models.Add(_mapper.Map<MappingRuleViewModel>(mappingTemplateModel));
                AttachTreeNodes(response.Models, model.PeriodId);
            }
            else
            {
                // When the node changes, the old template's link is cleared and left marked as
                // changed; AddSubstituteNode's Commit then saves both that clearing and the new or
                // reused template for the new node.
                mappingTemplateModel.SubstituteNodeId = 0;
                _uow.MarkAsChanged(mappingTemplateModel);
                response = AddSubstituteNode(model);
            }

            return response;
        }

        public void DeleteSubstituteNodes(List<int> idList)
        {
            // Bulk update on the listed template ids sets SubstituteNodeId to zero, keeping the
            // templates, so they drop out of the greater-than-zero filter in GetSubstituteNodes.
            _uow.UpdateFromQuery<MappingTemplate>(c => idList.Contains(c.Id),
                                                  c => new MappingTemplate()
                                                    {
                                                        SubstituteNodeId = 0
                                                    });
        }
    }
}
