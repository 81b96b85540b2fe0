using System;
using System.Data.Entity;
using System.Collections.Generic;
using System.Linq;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.DataLayer.Context;
using Domino.ViewModels.Contracts;
using System.Linq.Expressions;
using Domino.FileIO.Excel;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.ViewModels.Utility;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

namespace Domino.ServiceLayer
{
	public partial class MappingService : BaseSqlStoredService, IMappingService
	{
		#region Utility

		//CheckAccountTypeMismatch
		/// <summary>
		/// لیست تمام اطفال سطر های انتخاب شده را برمیگرداند
		/// </summary>
		/// <param name="fiscalPeriodId"></param>
		/// <param name="treeId"></param>
		/// <param name="mappingTreeModels"></param>
		/// <returns></returns>
		private List<int> CheckAccountTypeMismatch(int fiscalPeriodId ,int treeId ,List<MappingTreeViewModel> mappingTreeModels)
		{
			// Returns the selected nodes that are mapping sources, plus their descendants in
			// `mappingTreeModels`. Descent continues only through children not flagged `IsMapped`.
			// Example: mapped 5 → 6 → 7 gives {5, 6, 7}. If 6 has `IsMapped` set, 7 is not
			// reached.
			var result = new List<int>();
			var mapping = GetNodeMappings(fiscalPeriodId ,treeId, null);

			// With no mappings, an empty list is returned.
			if (!CollectionHelpers.HasItems(mapping))
				return result;

			var mappedNodes = mapping.SelectMany(c => c.NodeMappingSources).Select(c => c.SourceNodeId).Distinct().ToList();

			result = mappingTreeModels.Select(c => c.Id).Intersect(mappedNodes).ToList();

			var currentParents = mappingTreeModels.Where(c => mappedNodes.Any(a => a == c.Id)).ToList();

			while (CollectionHelpers.HasItems(currentParents))
			{
				var parentModelIds = currentParents.Select(c => c.Id).ToList();

				var childs = mappingTreeModels.Where(c => c.ParentId.HasValue && parentModelIds.Any(w => c.ParentId == w)).ToList();

				if (!CollectionHelpers.HasItems(childs))
					break;

				result.AddRange(childs.Select(c => c.Id));

				// Stopping at mapped children bounds the walk. It also ends the loop when no
				// unmapped children remain.
				currentParents = childs.Where(c => c.IsMapped == false).ToList();
			}

			// A node can be added both directly and as a child, so the result is de-duplicated.
			return result.Distinct().ToList();
		}

		//ApplyMatchGroupsToNodes
		/// <summary>
		/// لیست تمام والد سطر های نگاشت شده را برمیگرداند
		/// </summary>
		/// <param name="mappingTreeModels"></param>
		/// <param name="ids"></param>
		/// <returns></returns>
		private List<int> ApplyMatchGroupsToNodes(List<MappingTreeViewModel> mappingTreeModels, List<int> ids)
		{
			// Collects every ancestor of `ids` found in the list, walking up until a root or a
			// parent absent from the list. Siblings add the same parent more than once. Example: 7
			// → 3 → 1 gives [3, 1]. Parent links must not form a cycle.
			var mappedModels = mappingTreeModels.Where(c => ids.Any(a => a == c.Id)).ToList();

			var totalMappedParent = new List<int>();

			var mappedParents = mappedModels.Where(a => a.ParentId.HasValue).Select(a => a.ParentId.Value).ToList();

			while (CollectionHelpers.HasItems(mappedParents))
			{
				totalMappedParent.AddRange(mappedParents);
				mappedModels = mappingTreeModels.Where(c => mappedParents.Any(a => a == c.Id)).ToList();
				mappedParents = mappedModels.Where(c => c.ParentId != null).Select(c => c.ParentId.Value).ToList();
			}

			return totalMappedParent;
		}

		//DisableNodes
		/// <summary>
		/// سطر های والد مربوط به فرزند نگاشت شده را غیرفعال میکند
		/// </summary>
		/// <param name="mappingTreeModels"></param>
		/// <param name="mappedParents"></param>
		private void DisableNodes(List<MappingTreeViewModel> mappingTreeModels, List<int> mappedParents)
		{
			// Ids not present in the list are skipped.
			foreach (var mappedParent in mappedParents)
			{
				var mappingTree = mappingTreeModels.FirstOrDefault(c => c.Id == mappedParent);

				if (mappingTree != null)
					mappingTree.Disabled = true;
			}
		}

		//MarkAsMapped
		/// <summary>
		/// نشانگر نگاشت را برای سطر های نگاشت شده فعال میکند
		/// </summary>
		/// <param name="mappingTreeModels"></param>
		/// <param name="directLists"></param>
		private void MarkAsMapped(List<MappingTreeViewModel> mappingTreeModels, List<int> directLists)
		{
			foreach (var relatedChild in directLists)
			{
				var mappingTree = mappingTreeModels.FirstOrDefault(c => c.Id == relatedChild);

				if (mappingTree != null)
					mappingTree.IsMapped = true;
			}
		}

		//ApplyMappingSelection
		/// <summary>
		/// سطر های فرزند و والد نگاشت شده را حذف میکند
		/// </summary>
		/// <param name="mappingTreeModels"></param>
		/// <param name="directLists"></param>
		/// <param name="treeId"></param>
		/// <param name="fiscalPeriodId"></param>
		/// <param name="hideAlreadyMappedNode"></param>
		private void ApplyMappingSelection(List<MappingTreeViewModel> mappingTreeModels, List<int> directLists, int treeId
		, int fiscalPeriodId, bool hideAlreadyMappedNode)
		{
			// Both `mappingTreeModels` and `directLists` are changed in place. Callers see the
			// removed nodes and ids afterwards.
			var anyMappedChilds = new List<int>();

			//get mappedparents of mapped childs
			if (mappingTreeModels.Any(c => c.IsMapped))
			{
				anyMappedChilds = FindUnmappedBranchIds(mappingTreeModels, directLists, treeId);
			}

			//get mapped childs
			var mappedChilds = mappingTreeModels.Where(c => directLists.Any(a => a == c.Id)).Select(c => c.Id).ToList();

			var removablecollection = new List<int>();

			//remove parents from RemovableCollection which has at least one mapped child
			if (hideAlreadyMappedNode && directLists.Any(d => mappedChilds.Any(m => m == d)))
			{
				removablecollection.AddRange(directLists.Where(d => mappedChilds.Any(m => m == d)));
				// Ids moved to `removablecollection` are taken out of the caller's `directLists`.
				directLists.RemoveAll(d => mappedChilds.Any(m => m == d));
			}

			//remove mapped nodes from treemodels
			var mappedNodes = mappingTreeModels.Where(c => directLists.Any(d => d == c.Id))
				.Select(c => c.Id).Distinct().ToList();

			// Nodes selected directly are removed from the tree list before the parent walk.
			mappingTreeModels.RemoveAll(c => mappedChilds.Any(d => d == c.Id));

			//get left nodes
			var leftUnMappedNodes = mappingTreeModels
				.Where(c => c.NodeType != NodeType.Leaf && c.IsMapped == false).Select(c => c.Id).Distinct().ToList();

			//result list parent nodes in mapping data
			var remainingParent = mappedNodes.Except(leftUnMappedNodes).Except(removablecollection).Except(anyMappedChilds).ToList();

			// Each pass removes the children of the current parents. The loop ends when no
			// remaining parent qualifies.
			while (CollectionHelpers.HasItems(remainingParent))
			{
				mappedNodes = mappingTreeModels.Where(c => remainingParent.Any(r => r == c.ParentId)).Select(c => c.Id).Distinct().ToList();

				if (hideAlreadyMappedNode && remainingParent.Any(c => c == fiscalPeriodId))
				{
					removablecollection.AddRange(remainingParent.Where(c => c == fiscalPeriodId));
					remainingParent.RemoveAll(c => c == fiscalPeriodId);
				}

				mappingTreeModels.RemoveAll(c => remainingParent.Any(r => r == c.ParentId));

				leftUnMappedNodes = mappingTreeModels
							.Where(c => c.NodeType != NodeType.Leaf && c.IsMapped == false).Select(c => c.Id).Distinct().ToList();

				remainingParent = mappedNodes.Except(leftUnMappedNodes).Except(anyMappedChilds).ToList();
			}

			//remove always mapped parents from treeviewmodels
			if (hideAlreadyMappedNode)
				mappingTreeModels.Where(c => c.NodeType != NodeType.Leaf && c.Id != fiscalPeriodId).ToList().ForEach(c => c.Deleted = true);
		}

		//FindUnmappedBranchIds
		/// <summary>
		/// لیست تمام فرزند سطر های مهدوف شده مربوط به والد نگاشت شده را برمیگرداند
		/// </summary>
		/// <param name="mappingTreeModels"></param>
		/// <param name="directLists"></param>
		/// <param name="treeId"></param>
		/// <returns></returns>
		private List<int> FindUnmappedBranchIds(List<MappingTreeViewModel> mappingTreeModels, List<int> directLists, int treeId)
		{
			// Returns mapped nodes whose branch is not fully covered by `directLists`. That means
			// either a direct child outside `directLists`, or fewer of its branch leaves selected
			// than exist. Example: leaves {10, 11, 12} with 10 and 11 selected gives 2 < 3, so the
			// parent is returned.
			var result = new List<int>();

			if (!mappingTreeModels.Any(c => c.IsMapped))
				return result;

			var newMappedParent = new List<int>();

			foreach (var parent in mappingTreeModels.Where(c => c.IsMapped).ToList())
			{
				if (mappingTreeModels.Any(c => c.Id == parent.Id))
				{
					var mappedChilds = treeService.GetConsolidateBranch<MappingTreeViewModel>(parent.Id, treeId, false, true, false).Where(c => c.NodeType == NodeType.Leaf)
									.Select(c => c.Id).ToList();

					var haventMappedChilds = mappingTreeModels.Where(c => c.ParentId == parent.Id)
										.Select(c => c.Id).ToList().Except(directLists).ToList();
					var alreadyMappedChilds = directLists.Intersect(mappedChilds).Count();

					if (CollectionHelpers.HasItems(haventMappedChilds) || alreadyMappedChilds < mappedChilds.Count)
					{
						newMappedParent.Add(parent.Id);
					}
				}
				else
				{
					newMappedParent.Add(parent.Id);
				}
			}

			return newMappedParent;
		}

		//RemoveNodeMappingSources
		/// <summary>
		/// نگاشت نسبی ایجاد شده را حذف میکند
		/// </summary>
		/// <param name="nodeMapping"></param>
		/// <param name="nodesToHide"></param>
		private void RemoveNodeMappingSources(NodeMapping nodeMapping, List<int> nodesToHide)
		{
			// A mapping with a single source is removed whole instead of being left without
			// sources. `nodesToHide` is not consulted in that case.
			if (nodeMapping.NodeMappingSources.Count == 1)
			{
				nodeMappingSet.Remove(nodeMapping);
				return;
			}

			_uow.DeleteThisRange(nodeMapping.NodeMappingSources.Where(c => nodesToHide.Any(d => d == c.SourceNodeId)));
		}

		/// <summary>
		/// Breadth-first walk from `nodeId` down through every node whose `ParentId` chain leads to
		/// it. The start node is excluded from the result. The links must not form a cycle.
		/// </summary>
		private List<int> AttachTreeNodes(List<NodeViewModel> nodeViewModels, int nodeId)
		{
			var allParents = new List<int>();

			var ids = new Queue<int>();

			ids.Enqueue(nodeId);

			while (ids.Any())
			{
				var id = ids.Dequeue();

				allParents.Add(id);

				var parents = nodeViewModels.Where(c => c.ParentId == id).ToList();

				if (CollectionHelpers.HasItems(parents))
					parents.ForEach(c => ids.Enqueue(c.Id));
			}

			allParents.Remove(nodeId);
			return allParents;
		}

		/// <summary>
		/// Walks upward from `nodeId` through each parent id until a parent of 0 or an unknown
		/// node. Example: 7 → 3 → 1 → 0 gives [3, 1].
		/// </summary>
		private List<int> FillRuleNamesFor(List<NodeViewModel> nodeViewModels, int nodeId)
		{
			var allChilds = new List<int>();

			var ids = new Queue<int>();

			ids.Enqueue(nodeId);

			while (ids.Any())
			{
				var deQueuedId = ids.Dequeue();
				allChilds.Add(deQueuedId);
				var hasChild = nodeViewModels.FirstOrDefault(c => c.Id == deQueuedId)?.ParentId ?? 0;
				if (hasChild != 0 && nodeViewModels.Any(c => c.ParentId == hasChild))
				{
					ids.Enqueue(hasChild);
				}
			}
			allChilds.Remove(nodeId);
			return allChilds;
		}

		//CreateMappingHistory
		/// <summary>
		/// تولید رکورد تاریخچه
		/// </summary>
		/// <param name="periodId"></param>
		/// <param name="treeId"></param>
		/// <param name="mappingApproach"></param>
		/// <returns></returns>
		private NodeMappingHistory CreateMappingHistory(int periodId, int treeId, MappingApproach mappingApproach)
		{
			return new NodeMappingHistory
			{
				PeriodId = periodId,
				TreeId = treeId,
				MappingApproach = mappingApproach
			};
		}

		//CreateHistoriesForNodes
		/// <summary>
		/// تولید رکورد تاریخچه برای هر سطر
		/// </summary>
		/// <param name="nodeMappingHistory"></param>
		/// <param name="destinationNodeId"></param>
		/// <param name="nodes"></param>
		/// <returns></returns>
		private List<NodeMappingHistory> CreateHistoriesForNodes(NodeMappingHistory nodeMappingHistory
		, int destinationNodeId, List<int> nodes)
		{
			// Each node gets its own history copied from the template's period, tree and approach,
			// with a single detail row. The template itself is not returned.
			var nodeMappingHistories = new List<NodeMappingHistory>();

			nodes.ForEach(n =>
			{
				var nodeMappingHistoryCopy = CreateMappingHistory(nodeMappingHistory.PeriodId, nodeMappingHistory.TreeId, nodeMappingHistory.MappingApproach);
				nodeMappingHistoryCopy.DestinationNodeId = destinationNodeId;
				nodeMappingHistoryCopy.NodeMappingHistoryDetails = new List<NodeMappingHistoryDetail>
				{
					new NodeMappingHistoryDetail
				{
					NodeId=n,
					MappingErrorType = NodeMappingErrorType.None
					}
				};
				nodeMappingHistories.Add(nodeMappingHistoryCopy);
			});
			return nodeMappingHistories;
		}

		//CreateErrorHistories
		/// <summary>
		/// تولید رکورد تاریخچه برای هر سطر
		/// </summary>
		/// <param name="nodeMappingHistory"></param>
		/// <param name="errorType"></param>
		/// <param name="nodes"></param>
		/// <returns></returns>
		private List<NodeMappingHistory> CreateErrorHistories(NodeMappingHistory nodeMappingHistory
		, NodeMappingErrorType errorType, List<int> nodes)
		{
			// Error histories leave `DestinationNodeId` at its default. Only the detail carries
			// the error type.
			var nodeMappingHistories = new List<NodeMappingHistory>();

			nodes.ForEach(n =>
			{
				var nodeMappingHistoryCopy = CreateMappingHistory(nodeMappingHistory.PeriodId, nodeMappingHistory.TreeId, nodeMappingHistory.MappingApproach);
				nodeMappingHistoryCopy.NodeMappingHistoryDetails = new List<NodeMappingHistoryDetail>
				{
					new NodeMappingHistoryDetail
				{
					NodeId=n,
					MappingErrorType = errorType
					}
				};
				nodeMappingHistories.Add(nodeMappingHistoryCopy);
			});
			return nodeMappingHistories;
		}

		//GetHistoriesByPeriodAndTree
		/// <summary>
		/// لیست تمام رکورد های نگاشت تاریخچه مربوط به دوره بودجه و ساختار مشخص
		/// </summary>
		/// <param name="periodId"></param>
		/// <param name="treeId"></param>
		/// <returns></returns>
		private List<NodeMappingHistory> GetHistoriesByPeriodAndTree(int periodId, int treeId)
		{
			var result = NodeMappingHistories
						 .Where(c => c.PeriodId == periodId && c.TreeId == treeId)
						 .ToList();
			return result;
		}

		//BuildHistoryModels
		/// <summary>
		/// تولید بندنویسی های مرتبط به نگاشت تاریخچه
		/// </summary>
		/// <param name="nodeMappingHistories"></param>
		/// <param name="treeId"></param>
		/// <param name="periodId"></param>
		/// <param name="allnodes"></param>
		/// <returns></returns>
		private List<NodeMappingHistoryModel> BuildHistoryModels(List<NodeMappingHistory> nodeMappingHistories, int treeId, int periodId, List<NodeViewModel> allnodes)
		{
			var nodeMappingHistoryModels = new List<NodeMappingHistoryModel>();

			if (!CollectionHelpers.HasItems(nodeMappingHistories))
				return nodeMappingHistoryModels;

			// Only the first detail of each history is read. A non-null details list must not be
			// empty, or `First()` throws.
			var ids = nodeMappingHistories.Where(c => c.NodeMappingHistoryDetails != null).Select(c => c.NodeMappingHistoryDetails.First().NodeId).ToList();
			var nodes = treeService.GetNodesByIdList(ids, periodId, false, true);

			// One row is produced per node in `allnodes`, not per history. A node with no history
			// gets destination 0 and a null approach and error type.
			allnodes.ForEach(c =>
			{
				var nodeId = c.Id;
				var model = nodeMappingHistories.FirstOrDefault(d => d.NodeMappingHistoryDetails != null && d.NodeMappingHistoryDetails.First().NodeId == nodeId);

				nodeMappingHistoryModels.Add(new NodeMappingHistoryModel
				{
					SourceNodeId = c.Id,
					SourceCode = c.Code,
					SourceName = c.Name,
					DestinationNodeId = model?.DestinationNodeId ?? 0,
					MappingApproach = model?.MappingApproach,
					ErrorType = MappingStatus(c, model)
				});

			});

			return nodeMappingHistoryModels;
		}

		/// <summary>
		/// وضعیت نگاشت گره در تاریخچه نگاشت
		/// </summary>
		private NodeMappingErrorType? MappingStatus(NodeViewModel node, NodeMappingHistory history)
		{
			// The result is null when there is no history or no detail for this node.
			return history?.NodeMappingHistoryDetails?.FirstOrDefault(d => d.NodeId == node.Id)?.MappingErrorType;
		}

		//ExportHistoryToExcel
		/// <summary>
		/// اکسل ساز
		/// </summary>
		/// <param name="nodeMappingHistoryModels"></param>
		/// <param name="name"></param>
		/// <param name="treeName"></param>
		/// <returns></returns>
		private ReturnModel<string> ExportHistoryToExcel(List<NodeMappingHistoryModel> nodeMappingHistoryModels, string name, string treeName)
		{
			var excelProfile = new NodeMappingExcelProfile();

			var reportRows = nodeMappingHistoryModels.CreateReportRows(excelProfile.ReportColumns);

			var request = new ExcelRequestModel
			{
				ExcelType = excelProfile.ReportEntity,
				ReportColumns = excelProfile.ReportColumns,
				ReportRows = reportRows,
				SheetName = name + "_" + treeName.Replace('/', '_')
			};
			return excelWriter.GenerateExcel(request);
		}

		//FindUnmappedBranchIds
		/// <summary>
		/// سطر های مربوط به نگاشت های موجود را علامت گذاری میکند
		/// </summary>
		/// <param name="mappingTreeModels"></param>
		/// <param name="mappings"></param>
		/// <param name="treeId"></param>
		private void FindUnmappedBranchIds(List<MappingTreeViewModel> mappingTreeModels, List<Mapping> mappings, int treeId)
		{
			// Defaults are applied even when there are no mappings and the method returns early.
			ApplyNodeDefaults(mappingTreeModels);

            if (!CollectionHelpers.HasItems(mappings))
            {
                return;
            }

			//select mapped nodes
			var mappingTreeViewModels = BuildMappingTree(mappings, treeId, null);

			if (!CollectionHelpers.HasItems(mappingTreeViewModels))
			{
                return;
			}

			var mappingTreeViewIds = mappingTreeViewModels.Select(c => c.Id).ToList();
			var mappingTreeViewIsExpandedTrue = mappingTreeModels.Where(c => mappingTreeViewIds.Any(d => d == c.Id)).ToList();

			ApplyMatchGroupsToNodes(mappingTreeViewIsExpandedTrue, mappingTreeViewModels);
		}

		#endregion
	}
}
