/*
 * Maintains the mappings that tie balance data rows to tree nodes for a tree, balance sheet and
 * period, staging changes through `_uow` and the entity sets of the partial class. AddMappings
 * rebuilds the mappings of listed node ids that already have one. SyncMappingNodes reads templates
 * that pair a node with a substitute node and moves mapping codes between the two.
 * CopyMappingToNode and MergeMappingPair share one balance test: summed debtor against summed
 * creditor, read against the node's account type. CompareBalanceCounts compares a sheet's balance
 * row count with its mapping code count.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;

namespace Domino.ServiceLayer
{
    public partial class MappingService:BaseSqlStoredService,IMappingService
    {
        private void AddMappings(MappingDataAddModel data, List<int> noCodeNodeIds, List<Mapping> dataMappings,
            List<BalanceData> dataBalanceData)
        {
            var ctx = data;
            var newMappings = new List<Mapping>();
            foreach (var noCodeNodeId in noCodeNodeIds)
            {
                // The double negative means some mapping exists for this node id; node ids with no
                // mapping are skipped.
                if (!dataMappings.All(d => d.NodeId != noCodeNodeId))
                {
                    var mappingToEdit = dataMappings.FirstOrDefault(m => m.NodeId == noCodeNodeId);
                    // Only balance rows referenced by the mapping's codes are kept; if none are
                    // referenced, the mapping is left untouched.
                    var balanceRows = dataBalanceData.Where(b => mappingToEdit.MappingCodes.Any(c => c.BalanceDataId == b.Id)).ToList();
                    if (balanceRows.HasItems())
                    {
                        // BuildMapping gets the request's own NodeId alongside the node being
                        // processed, together with the referenced balance rows.
                        var mapping = BuildMapping(ctx, mappingToEdit, noCodeNodeId, ctx.NodeId,
                            balanceRows);
                        if (mappingToEdit == null)
                        {
                            newMappings.Add(mapping);
                        }
                        else
                        {
                            _uow.MarkAsChanged(mapping);
                        }
                    }
                }
            }

            // Newly built mappings are stamped with a created date and added in one range after
            // the loop.
            if (newMappings.HasItems())
            {
                newMappings.SetCreatedDate();
                _uow.AddThisRange(newMappings);
            }
        }

        private bool CompareBalanceCounts(int treeId, int balanceSheetId,int periodId,out int equation )
        {
            // The balance row count is filtered by sheet only, while the code count is also
            // filtered by tree and period.
            var count = balanceDataSet.Count(b => b.BalanceSheetId == balanceSheetId);

            var mappingCodesCount = CountMappingCodes(treeId, balanceSheetId, periodId);
            // The difference is returned through the out parameter, e.g. 10 rows and 8 codes give
            // 2 and false; more codes than rows gives a negative number.
            equation = count - mappingCodesCount;

            return count == mappingCodesCount;
        }

        private int CountMappingCodes(int treeId,int balanceSheetId, int periodId)
        {
            // Counts codes across all mappings matching tree, sheet and period together.
            return mappings.Include(m => m.MappingCodes).Where(
                    m => m.TreeId == treeId && m.BalanceSheetId == balanceSheetId &&
                         m.PeriodId == periodId).SelectMany(m => m.MappingCodes)
                .Count();
        }

        private List<MappingTemplate> GetMappingTemplates2(int periodId, int treeId)
        {
            // Only templates with a positive SubstituteNodeId are returned, with their codes
            // loaded eagerly.
            return mappingTemplates.Include(m => m.MappingTemplateCodes).Where(m =>
                m.PeriodId == periodId && m.TreeId == treeId && m.SubstituteNodeId > 0).ToList();
        }
        private void SyncMappingNodes(List<Mapping> dataMappings,
            List<BalanceData> dataBalanceData,
            List<MappingTemplate> mappingTemplates, int periodId)
        {
            // Node and substitute ids are gathered so all nodes are fetched in one call rather
            // than once per template.
            var allNodeIds = mappingTemplates.Select(m => m.NodeId).ToList();
            allNodeIds.AddRange(mappingTemplates.Select(m => m.SubstituteNodeId));
            var allNodes = treeService.GetNodesByIdList(allNodeIds.Distinct().ToList(), periodId, false, false);
            foreach (var mappingTemplate in mappingTemplates)
            {
                var treeNode = allNodes.FirstOrDefault(n => n.Id == mappingTemplate.NodeId);
                var substituteNode = allNodes.FirstOrDefault(n => n.Id == mappingTemplate.SubstituteNodeId);
                // With several mappings on one node, FirstOrDefault uses only the first.
                var mapping = dataMappings.FirstOrDefault(m => m.NodeId == mappingTemplate.NodeId);
                var substituteMapping = dataMappings.FirstOrDefault(m => m.NodeId == mappingTemplate.SubstituteNodeId);
                // If only one side has a mapping, its codes may be copied to the other node; if
                // both do, they are merged; if neither does, the template is skipped.
                if (mapping == null && substituteMapping != null)
                {
                    CopyMappingToNode(dataBalanceData, substituteMapping, substituteNode, mappingTemplate.NodeId);
                }
                else if (substituteMapping == null && mapping != null)
                {
                    CopyMappingToNode(dataBalanceData, mapping, treeNode, mappingTemplate.SubstituteNodeId);
                }
                else if (substituteMapping != null)
                {
                    MergeMappingPair(dataBalanceData, mapping, substituteMapping, substituteNode, treeNode);
                }
            }
        }

        private void CopyMappingToNode(List<BalanceData> dataBalanceData, Mapping mapping, NodeViewModel node, int targetNodeId)
        {
            var balanceRows = dataBalanceData.Where(b => mapping.MappingCodes.Any(c => c.BalanceDataId == b.Id)).ToList();
            // The test is true when the balance leans to the side matching the node's account
            // type, e.g. a Debt node with debtor 500 and creditor 300 gives true; equal sums give
            // false and nothing is copied.
            var isDebt = node.AccountType == AccountType.Debt
                ? balanceRows.Sum(b => b.Debtor) >
                  balanceRows.Sum(b => b.Creditor)
                : balanceRows.Sum(b => b.Creditor) >
                  balanceRows.Sum(b => b.Debtor);

            if (isDebt)
            {
                var mappingToAdd = _mapper.Map<Mapping>(mapping);
                mappingToAdd.NodeId = targetNodeId;
                // Fresh MappingCode objects carry over only the balance data id and code, so the
                // copy gets new rows instead of sharing the source's tracked codes.
                mappingToAdd.MappingCodes = mapping.MappingCodes.Select(m => new MappingCode { BalanceDataId = m.BalanceDataId, BalanceDataCode = m.BalanceDataCode }).ToList();
                mappings.Add(mappingToAdd);
                // The source mapping keeps existing but loses its codes, so the codes end up moved
                // rather than duplicated.
                _uow.DeleteRange(mapping.MappingCodes);
            }
        }
        private void MergeMappingPair(List<BalanceData> dataBalanceData, Mapping mapping, Mapping substituteMapping, NodeViewModel substituteNode, NodeViewModel treeNode)
        {
            var balanceRowsSubstitute = dataBalanceData.Where(b => substituteMapping.MappingCodes.Any(c => c.BalanceDataId == b.Id)).ToList();
            var balanceRowsMapping = dataBalanceData.Where(b => mapping.MappingCodes.Any(c => c.BalanceDataId == b.Id)).ToList();
            // The same balance test is applied to each side, each read against its own node's
            // account type.
            var sourceIsDebt = treeNode.AccountType == AccountType.Debt
                ? balanceRowsMapping.Sum(b => b.Debtor) >
                  balanceRowsMapping.Sum(b => b.Creditor)
                : balanceRowsMapping.Sum(b => b.Creditor) >
                  balanceRowsMapping.Sum(b => b.Debtor);
            var destinationIsDebt = substituteNode.AccountType == AccountType.Debt
                ? balanceRowsSubstitute.Sum(b => b.Debtor) >
                  balanceRowsSubstitute.Sum(b => b.Creditor)
                : balanceRowsSubstitute.Sum(b => b.Creditor) >
                  balanceRowsSubstitute.Sum(b => b.Debtor);

            // True on source only moves the source codes to the substitute; true on destination
            // only moves them the other way; both false changes nothing.
            if (sourceIsDebt && !destinationIsDebt)
            {
                foreach (var mappingCode in mapping.MappingCodes.ToList())
                {
                    // Attaching lets the changed MappingId be tracked as an update of an existing
                    // code.
                    mappingCodes.Attach(mappingCode);
                    mappingCode.MappingId = substituteMapping.Id;
                }
            }
            else if (!sourceIsDebt && destinationIsDebt)
            {
                foreach (var mappingCode in substituteMapping.MappingCodes.ToList())
                {
                    mappingCodes.Attach(mappingCode);
                    mappingCode.MappingId = mapping.Id;
                }
            }
            else if(sourceIsDebt && destinationIsDebt)
            {
                // Both code lists are captured before any reassignment so the second loop does not
                // send back codes the first loop just moved, making this branch a clean swap.
                var mappingCodeList = mapping.MappingCodes.ToList();
                var substituteMappingCodes = substituteMapping.MappingCodes.ToList();
                foreach (var mappingCode in mappingCodeList)
                {
                    mappingCodes.Attach(mappingCode);
                    mappingCode.MappingId = substituteMapping.Id;
                }
                foreach (var mappingCode in substituteMappingCodes)
                {
                    mappingCodes.Attach(mappingCode);
                    mappingCode.MappingId = mapping.Id;
                }
            }
        }
    }
}
