/*
 * Turns account mappings and balance rows into stored per-node totals for one tree, sheet and
 * period. It then rolls those totals up a node hierarchy into balance reports, and moves mapping
 * codes between paired template nodes. SaveMappingResults replaces any stored results for the
 * tree, sheet and period with fresh sums. BuildTreeBalanceReports later reads those results back
 * through GetMappingResults, so results must be saved before reports are built. The other helpers
 * delete results or reports by key, and fill display names, aggregation and apply state on rule
 * view models in place.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using MongoDB.Bson;
using MongoDB.Driver;
using Domino.CommonResource.Contracts;

namespace Domino.ServiceLayer
{
	public partial class MappingService : BaseSqlStoredService, IMappingService
	{
		private void SaveMappingResults(MappingResultRequirements requirements, List<Mapping> mappings, List<BalanceData> balances)
		{
			var results = new List<MappingResult>();
			// Stored results for the same tree, sheet and period are deleted first, so a rerun
			// replaces them instead of adding a second set.
			if (MappingResultExist(requirements.Tree.Value, requirements.Sheet.Value, requirements.PeriodId))
			{
				_uow.DeleteFromQuery<MappingResult>(m => m.TreeId == requirements.Tree.Value && m.BalancSheetId == requirements.Sheet.Value && m.PeriodId == requirements.PeriodId);
			}
			foreach (var mapping in mappings)
			{
				// Keeps the balance rows whose Id matches a BalanceDataId in this mapping's codes,
				// with one row for each matching code.
				var afilterGroup = balances.Join(mapping.MappingCodes, m => m.Id, codes => codes.BalanceDataId, (balance, code) => balance).ToList();

				// The lookup only searches results built during this call, so mappings that share
				// a NodeId collapse into one result. For example, two mappings whose creditor sums
				// are 100 and 40 give one row with TotalCreditor 140.
				var plus = results.FirstOrDefault(m => m.TreeId == requirements.Tree.Value && m.BalancSheetId == requirements.Sheet.Value && m.PeriodId == requirements.PeriodId
					   && m.NodeId == mapping.NodeId && requirements.CreatedByCategoryId == requirements.CreatedByCategoryId &&
					   m.CreatedByUserId == requirements.CreatedByUserId);
				if (plus == null)
				{
					results.Add(new MappingResult
					{
						TreeId = requirements.Tree.Value,
						PeriodId = requirements.PeriodId,
						BalancSheetId = requirements.Sheet.Value,
						NodeId = mapping.NodeId,
						CreatedByCategoryId = requirements.CreatedByCategoryId,
						CreatedByUserId = requirements.CreatedByUserId,
						TotalCreditor = afilterGroup.Sum(m => m.Creditor),
						TotalDebtor = afilterGroup.Sum(m => m.Debtor)
					});
				}
				else
				{
					plus.TotalCreditor += afilterGroup.Sum(m => m.Creditor);
					plus.TotalDebtor += afilterGroup.Sum(m => m.Debtor);
				}
			}
			results.SetCreatedDate();
			// With no mappings nothing is inserted, so the call then only deletes.
			if (results.Any())
			{
				_uow.InsertRange(results);
			}
		}


		private void CreateBalanceReports(MappingResultRequirements requirements)
		{
			var addInfo = new BalanceReportAddInfo
			{
				BalanceSheetId = requirements.Sheet.Value,
				CreatedByCategoryId = requirements.CreatedByCategoryId,
				CreatedByUserId = requirements.CreatedByUserId,
				TreeId = requirements.Tree.Value,
				PeriodId = requirements.PeriodId,
				CompanyType = requirements.CompanyType
			};
			BuildTreeBalanceReports(requirements.Tree.Value, addInfo);
		}
		private void BuildTreeBalanceReports(int treeId, BalanceReportAddInfo addInfo)
		{
			var parameters = new SearchTreeViewModel
			{
				Id = treeId,
				CompanyType = addInfo.CompanyType,
				CompanyId = addInfo.CreatedByCategoryId,
				PeriodId = addInfo.PeriodId,
				BranchSelectable = true
			};
			var roots = treeService.GetMasterBranches<NodeViewModel>(parameters);
			// When the tree has no master branches, no reports are built or inserted.
			if (roots.IsNullOrEmpty())
				return;
			var mappingResults = GetMappingResults(addInfo.TreeId, addInfo.PeriodId, addInfo.BalanceSheetId.Value);
			var reports = new List<BalanceReport>();
			foreach (var root in roots)
			{
				var report = BuildNodeBalanceReports(root, mappingResults, addInfo);
				reports.AddRange(report);
			}
			reports.SetCreatedDate();
			_uow.InsertRange(reports);
		}

		/// <summary>
		/// Builds the reports depth-first and returns them as one flat list, with the node's own
		/// report after those of all its descendants.
		/// </summary>
		private List<BalanceReport> BuildNodeBalanceReports(NodeViewModel node, List<MappingResult> mappingResults, BalanceReportAddInfo addInfo)
		{
			var lst = new List<BalanceReport>();
			var report = new BalanceReport
			{
				TreeId = addInfo.TreeId,
				BalancSheetId = addInfo.BalanceSheetId.Value,
				PeriodId = addInfo.PeriodId,
				CreatedByCategoryId = addInfo.CreatedByCategoryId,
				CreatedByUserId = addInfo.CreatedByUserId,
				NodeId = node.Id
			};
			if (node.NodeType == NodeType.Leaf)
			{
				// A leaf with no matching result keeps the totals the new report starts with.
				var mapping = mappingResults.FirstOrDefault(m => m.NodeId == node.Id);
				if (mapping != null)
				{
					report.TotalCreditor = mapping.TotalCreditor;
					report.TotalDebtor = mapping.TotalDebtor;
				}
			}
			else
			{
				var childrenIds = node.Children.Select(p => p.Id).ToList();
				foreach (var child in node.Children)
				{
					lst.AddRange(BuildNodeBalanceReports(child, mappingResults, addInfo));
				}
				// The list holds every descendant, not only the children, so the sum is limited to
				// direct children to avoid counting deeper nodes twice. For example, if A is a
				// leaf with 10 and B holds only leaf C with 5, then B totals 5 and the parent
				// totals 15, not 20.
				var columns = lst.Where(m => childrenIds.Contains(m.NodeId)).ToList();
				report.TotalCreditor = columns.Sum(m => m.TotalCreditor);
				report.TotalDebtor = columns.Sum(m => m.TotalDebtor);
			}
			lst.Add(report);
			return lst;
		}

		private void DeleteMappingResults(int periodId, int treeId, int sheetId)
		{
			_uow.DeleteFromQuery<MappingResult>(m => m.TreeId == treeId && m.BalancSheetId == sheetId && m.PeriodId == periodId);
		}
		private void DeleteBalanceReports(int periodId, int treeId, int sheetId)
		{
			_uow.DeleteFromQuery<BalanceReport>(m => m.TreeId == treeId && m.BalancSheetId == sheetId && m.PeriodId == periodId);
		}
		public void RemoveBalanceReports(int periodId, int treeId)
		{
			// Unlike DeleteBalanceReports, this removes the reports for every balance sheet of the
			// tree and period.
			_uow.DeleteFromQuery<BalanceReport>(m => m.TreeId == treeId && m.PeriodId == periodId);
		}
		private void MapTemplatePairs(List<MappingTemplateModel> listOrigenal, List<MappingTemplateModel> listMasterCode, int companyId, int serviceCategoryId, int treeId)
		{
			var orginalAndMastercodeMapping = GetMappings(serviceCategoryId, treeId, companyId);
			foreach (var origenalItem in listOrigenal)
			{
				// For each original item, finds the stored mappings for its own node and for its
				// substitute node, plus the listMasterCode models for both nodes.
				var orginalCurret = orginalAndMastercodeMapping.FirstOrDefault(m => m.NodeId == origenalItem.NodeId);
				var masterCurret = orginalAndMastercodeMapping.FirstOrDefault(m => m.NodeId == origenalItem.SubstituteNodeId);
				var masterCurretModel = listMasterCode.FirstOrDefault(m => m.NodeId == origenalItem.SubstituteNodeId);
				var origenalCurretModel = listMasterCode.FirstOrDefault(m => m.NodeId == origenalItem.NodeId);

				// Moves codes from the original node's mapping toward the substitute node. The
				// block below does the reverse, so the two nodes of a pair exchange the codes
				// listed in the master models.
				if (masterCurretModel != null && orginalCurret != null)
				{
					SyncMappingCodes(masterCurretModel, orginalCurret, masterCurret);
				}

				if (origenalCurretModel != null && masterCurret != null)
				{
					SyncMappingCodes(origenalCurretModel, masterCurret, orginalCurret);
				}
			}
		}
		private void SyncMappingCodes(MappingTemplateModel model, Mapping sourceMapping, Mapping targetMapping)
		{
			// Only codes that are both listed in the model and present on the source mapping are
			// moved; when there are none, nothing changes.
			var intersect = model.Codes.Intersect(sourceMapping.MappingCodes.Select(m => m.BalanceDataCode)).ToList();
			if (!intersect.Any())
				return;
			var transferCodeModel = sourceMapping.MappingCodes.Join(intersect, m => m.BalanceDataCode, n => n, (m, n) => m).ToList();
			// With no target mapping, the source is copied through AutoMapper onto the model's
			// node with new code rows. The transferred rows are attached and removed from the code
			// set, and the copy is added to the mappings set.
			if (targetMapping == null)
			{
				targetMapping = _mapper.Map<Mapping>(sourceMapping);
				targetMapping.NodeId = model.NodeId;
				targetMapping.MappingCodes = transferCodeModel.Select(p=>new MappingCode
                {
					BalanceDataId = p.BalanceDataId,BalanceDataCode = p.BalanceDataCode
				}).ToList();
				foreach (var transferCodeItem in transferCodeModel)
				{
					mappingCodes.Attach(transferCodeItem);
					mappingCodes.Remove(transferCodeItem);
				}
				mappings.Add(targetMapping);
				return;
			}
			// The loop variable holds a balance data code. Each matching code row is reassigned to
			// the existing target by changing its MappingId instead of being copied.
			foreach (var nodeId in intersect)
			{
				var transferCodeItem = sourceMapping.MappingCodes.FirstOrDefault(m => m.BalanceDataCode == nodeId);
				if (transferCodeItem != null)
				{
					mappingCodes.Attach(transferCodeItem);
					transferCodeItem.MappingId = targetMapping.Id;
				}
			}
		}
		private void AttachTreeNodes(List<RuleViewModel> models, int categoryId)
		{
			// Id 0 is left out of the lookup because those models get a fixed label below.
			var nodeIds = models.Where(m => m.NodeId != 0).Select(m => m.NodeId).Distinct().ToList();
			var nodes = treeService.GetNodesByIdList(nodeIds, categoryId, false, false);
			foreach (var model in models)
			{
				if (model.NodeId == 0)
				{
					// A model with NodeId 0 gets this fixed name and an empty code.
					model.NodeName = "کل";
					model.NodeCode = string.Empty;
				}
				else
				{
					var currentNode = nodes.FirstOrDefault(m => m.Id == model.NodeId);
					// A node the lookup did not return leaves the name and code empty.
					model.NodeName = currentNode?.DisplayName ?? string.Empty;
					model.NodeCode = currentNode?.DisplayCode ?? string.Empty;
				}
			}
		}
		private void ApplyNodeDefaults(List<RuleViewModel> models)
		{
			models.ForEach(SetRuleAggregation);
		}

		private void FillRuleNamesFor(List<RuleViewModel> models, int categoryId)
		{
			// categoryId is passed on as the balanceSheetId argument of UpdatePartName, which
			// hands it to GetLastApplyState.
			models.ForEach(m => UpdatePartName(m, categoryId));
		}

		private void UpdatePartName(RuleViewModel model, int balanceSheetId)
		{
			model.ApplyState = model.GetLastApplyState(balanceSheetId);
		}
	}
}
