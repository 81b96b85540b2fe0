/*
 * Reworks how a tree's nodes are mapped in one period and answers read-only questions about
 * mappings, mapping results and templates. ChangeNodeMappingBasedOnParentMapping moves each
 * requested node, and a category node's descendants, into the mapping that already holds the node
 * as a source. It uses BuildHistoryModels to strip those ids from every other mapping and commits
 * through the shared unit of work. The remaining methods are queries over tree service data,
 * mapping results and mapping templates, filtered by tree, period or company.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.FileStorage;
using Domino.Security;
using Domino.ViewModels;
using Domino.Utility;
using FluentValidation.Results;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {

        /// <summary>
        /// Returns null when the tree has no mappings in the period, or part-way through if a
        /// node's mapping id can't be found again; earlier iterations are already committed by
        /// then. Otherwise it returns the ids collected for deletion and the node lists added,
        /// keyed by destination node.
        /// </summary>
        public Tuple<MappingDataDeleteModel, MappingDataAddModel> ChangeNodeMappingBasedOnParentMapping(int treeId, int periodId,
            List<int> nodeIdList)
        {
            var oldMappingList = GetNodeMappings(periodId, treeId, null);
            if (!CollectionHelpers.HasItems(oldMappingList))
            {
                return null;
            }

            var nodeList = treeService.GetNodesByIdList(nodeIdList, periodId, false, false);

            var oldMappingNodeSourceList = oldMappingList.SelectMany(nm => nm.NodeMappingSources).ToList();

            var mappingDataAddModel = new MappingDataAddModel()
            {
                PeriodId = periodId,
                TreeId = treeId

            };
            var mappingDataDeleteModel = new MappingDataDeleteModel()
            {
                TreeId = treeId,
                PeriodId = periodId
            };
            foreach (var node in nodeList)
            {
                // Takes the first mapping that lists this node as a source; a null id means the
                // node is unmapped, so its ids are only removed from other mappings.
                var oldNodeMapping = oldMappingNodeSourceList.FirstOrDefault(nms => nms.SourceNodeId == node.Id)?.NodeMappingId;
                var nodeIdListToBeDeleted = new List<int>() { node.Id };
                if (node.NodeType == NodeType.Category)
                {
                    nodeIdListToBeDeleted.AddRange(treeService.GetNodeDescendentIdList(node.Id, periodId, false));
                }
                // The node's own mapping is kept intact only when every one of its sources lies
                // inside the node's subtree. For example, with sources {5,6} and subtree {5,6,9}
                // it is kept; with sources {5,8} it is not, and BuildHistoryModels trims 5 from
                // it.
                var keptMapping = oldMappingList.FirstOrDefault(nm => nm.Id == oldNodeMapping && nm.NodeMappingSources.All(nms => nodeIdListToBeDeleted.Contains(nms.SourceNodeId)));
                // Excluding keptMapping keeps BuildHistoryModels from deleting the mapping that
                // the subtree is about to join.
                mappingDataDeleteModel.IdList.AddRange(BuildHistoryModels(nodeIdListToBeDeleted, periodId, treeId, oldMappingList.Where(nm => nm != keptMapping).ToList()).IdList);
                if (keptMapping != null)
                {
                    mappingDataDeleteModel.IdList.AddRange(keptMapping.NodeMappingSources.Select(nms => nms.SourceNodeId));
                }
                // Commits the deletions staged by BuildHistoryModels before new sources are added.
                _uow.BulkCommit();
                if (oldNodeMapping != null)
                {
                    var oldMapping = oldMappingList.FirstOrDefault(nm => nm.Id == oldNodeMapping.Value);
                    if (oldMapping == null)
                    {
                        return null;
                    }

                    // Re-attaches every subtree id to the node's mapping, skipping ids it already
                    // holds, so none gets a duplicate source row.
                    nodeIdListToBeDeleted.ForEach(nId =>
                    {
                        if (keptMapping != null && keptMapping.NodeMappingSources.Any(nms => nms.SourceNodeId == nId))
                        {
                            return;
                        }
                        var newMapping = new NodeMappingSource()
                        {
                            SourceNodeId = nId,
                            NodeMappingId = oldMapping.Id
                        };
                        _uow.Set<NodeMappingSource>().Add(newMapping);
                    });
                    mappingDataAddModel.SuccessfulMappedNodeList.Add(oldMapping.DestinationNodeId, nodeIdListToBeDeleted);
                  _uow.BulkCommit();
                }

            }

            return new Tuple<MappingDataDeleteModel, MappingDataAddModel>(mappingDataDeleteModel, mappingDataAddModel);
        }

        /// <summary>
        /// Stages deletions through the unit of work without committing; the caller must call
        /// BulkCommit. The returned IdList holds every node id that was detached from a mapping.
        /// </summary>
        private MappingDataDeleteModel BuildHistoryModels(List<int> allNodeIdList, int periodId, int treeId, List<NodeMapping> nodeMappingList)
        {
            var mappingDataDeleteModel = new MappingDataDeleteModel()
            {
                TreeId = treeId,
                PeriodId = periodId
            };
            // May list one mapping id several times, once per matching source; it only serves as a
            // membership filter below.
            var sourceIdList = nodeMappingList.SelectMany(nm => nm.NodeMappingSources).Where(nms => allNodeIdList.Contains(nms.SourceNodeId)).Select(nms => nms.NodeMappingId).ToList();

            if (!CollectionHelpers.HasItems(sourceIdList))
            {
                return mappingDataDeleteModel;
            }

            var nodeMappingListBySource = nodeMappingList.Where(nms => sourceIdList.Contains(nms.Id)).ToList();
            var nodeMappingToBeRemoved = new List<NodeMapping>();
            List<NodeMappingSource> nodeMappingSourceToBeRemoved = new List<NodeMappingSource>();

            foreach (var nodeMapping in nodeMappingListBySource)
            {
                var intersect = nodeMapping.NodeMappingSources.Select(nm => nm.SourceNodeId).Intersect(allNodeIdList).ToList();

                // When every source is in the list, the whole mapping goes. Otherwise only the
                // matching sources go. For example, with sources {5,6,7}: the list {5,6} removes
                // sources 5 and 6, while {5,6,7,8} removes the mapping.
                if (intersect.Count == nodeMapping.NodeMappingSources.Count)
                {
                    nodeMappingToBeRemoved.Add(nodeMapping);
                }
                else
                {
                    nodeMappingSourceToBeRemoved.AddRange(
                        nodeMapping.NodeMappingSources.Where(nms => allNodeIdList.Contains(nms.SourceNodeId)));
                }

                mappingDataDeleteModel.IdList.AddRange(intersect);

            }

            if (CollectionHelpers.HasItems(nodeMappingSourceToBeRemoved))
            {
                // Sources are deleted before whole mappings; the two sets never overlap because
                // each mapping lands in exactly one of them.
                _uow.DeleteThisRange(nodeMappingSourceToBeRemoved);
            }

            if (CollectionHelpers.HasItems(nodeMappingToBeRemoved))
            {
                _uow.DeleteThisRange(nodeMappingToBeRemoved);
            }

            return mappingDataDeleteModel;
        }

        /// <summary>
        /// Returns null when the company has no mapping fiscal trees in the period. Otherwise it
        /// returns one entry per tree with the balance sheet ids of its mapping results, empty if
        /// there are none.
        /// </summary>
        public List<MappingResultEffectModel> GetTreesWithFiles(int periodId, int companyId)
        {
            var statementTrees = treeService.GetMappingFiscalTrees(companyId, periodId);
            if (!CollectionHelpers.HasItems(statementTrees))
            {
                return null;
            }

            var treeIdList = statementTrees.Select(t => t.Id).ToList();
            // The tree id is carried as text in SelectItem so the results can be grouped per tree
            // below by string comparison.
            var mappingResultList = mappingResults.Where(mr => mr.PeriodId == periodId && treeIdList.Contains(mr.TreeId))
                .Select(mr => new SelectItem()
                {
                    Value = mr.BalancSheetId,
                    Text = mr.TreeId.ToString()
                }).ToList();

            return statementTrees.Select(t => new MappingResultEffectModel()
            {
                TreeId = t.Id,
                Name = t.Name,
                MappedFiles = mappingResultList.Where(mr => mr.Text == t.Id.ToString()).Select(mr => mr.Value).ToList()
            }).ToList();
        }

        /// <summary>
        /// A balanceSheetId of -1 means every file affecting the tree; any other value fetches the
        /// single mapping for that balance sheet.
        /// </summary>
        public List<Mapping> GetMappingsOnNode(int treeId, int balanceSheetId, int periodId, int nodeId)
        {
            List<Mapping> mappingList = new List<Mapping>();
            if (balanceSheetId != -1)
            {
                mappingList.Add(GetMapping(treeId, periodId, nodeId, balanceSheetId));
            }
            else
            {
                var effectedFileList = GetEffectedFilesForTree(treeId, periodId);
                mappingList.AddRange(GetAllMappings(treeId, periodId, nodeId, effectedFileList));
            }

            return mappingList;
        }

        /// <summary>
        /// Same -1 rule as GetMappingsOnNode, but for a list of nodes; note periodId comes before
        /// balanceSheetId in this signature.
        /// </summary>
        public List<Mapping> GetAllMappingsOnNodes(int treeId, int periodId, int balanceSheetId, List<int> nodeIdList)
        {
            List<Mapping> mappingList = new List<Mapping>();
            if (balanceSheetId != -1)
            {
                mappingList.AddRange(GetMappings(treeId, balanceSheetId, periodId, nodeIdList));
            }
            else
            {
                var effectedFileList = GetEffectedFilesForTree(treeId, periodId);
                mappingList.AddRange(GetAllMappings(treeId, periodId, effectedFileList, nodeIdList));
            }

            return mappingList;
        }

        /// <summary>
        /// Returns null when every mapping fiscal tree of the company has at least one mapping
        /// result in the period. Otherwise it returns an error whose TreeNames value joins the
        /// missing trees' names with ", ".
        /// </summary>
        public ErrorMessage FindTreesWithoutMappingResult(int periodId, int companyId)
        {
            var statementTrees = treeService.GetMappingFiscalTrees(companyId, periodId);
            var treeIdList = mappingResults.Where(mr => mr.PeriodId == periodId).Select(mr => mr.TreeId).Distinct().ToList();
            var treeNameList = statementTrees.Where(t => !treeIdList.Contains(t.Id)).Select(t => t.Name).ToList();
            if (!CollectionHelpers.HasItems(treeNameList))
            {
                return null;
            }
            return new ErrorMessage()
            {
                Code = ErrorCodes.TreesWithoutMappingResultWereFound,
                KeyValues = { new Domino.ViewModels.KeyValuePair(){Key = "TreeNames", Value = string.Join(", ", treeNameList) } }
            };
        }

        /// <summary>
        /// Reads templates without change tracking and projects each to its node, substitute node
        /// and template codes for the given tree and period.
        /// </summary>
        private List<MappingTemplateModel> GetMappingTemplates(int treeId, int periodId)
        {
            return mappingTemplates.AsNoTracking().Where(m => m.TreeId == treeId && m.PeriodId == periodId).
                Include(m => m.MappingTemplateCodes).
                Select(m => new MappingTemplateModel()
                {
                    NodeId = m.NodeId,
                    SubstituteNodeId = m.SubstituteNodeId,
                    Codes = m.MappingTemplateCodes.Select(mc => mc.Code)
                }).ToList();
        }

    }
}
