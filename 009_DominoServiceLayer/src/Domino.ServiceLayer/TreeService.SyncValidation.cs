/*
 * Checks and applies tree sync changes taken from the model's reference nodes. The validators pick
 * the reference nodes by id and collect the parent ids that lie outside the batch, then load those
 * parents with GetNodesByIdList. A node passes if its parent is the sync root (syncModel.Id), an
 * already stored node, or another node being synced. Stored parents of type Folder are passed to
 * ValidateBranchTypeChange for consolidated companies and ValidateLeafTypeChange otherwise.
 * PrepareTreeChange uses the same parent lookup to assign depths and hands the resulting DbNodes
 * to ExecuteNodeCrud.
 */
using Domino.CommonResource.Enums;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Domino.ServiceLayer
{
	public partial class TreeService : ITreeService
	{
		/// <summary>
		/// Returns every problem found for the reference nodes in branchIds, using the add-specific
		/// error codes; an empty list means the batch may be inserted.
		/// </summary>
		private List<ErrorMessage> ValidateDeletedNodes(TreeSyncModel syncModel, List<int> branchIds)
		{
			List<ErrorMessage> list = new List<ErrorMessage>();
			// Ordering by depth matches PrepareTreeChange, so the first consolidate parent found
			// here is the shallowest one.
			List<NodeViewModel> nodeAddModels = (from x in syncModel.ReferenceNodes
			where branchIds.Contains(x.Id)
			orderby x.Depth
			select x).ToList<NodeViewModel>();
			
			// Parent ids that are not themselves in the batch; a null parent becomes 0 and Except
			// also removes duplicates. Example: nodes 5 (parent 3) and 6 (parent 5) give [3].
			List<int> source = nodeAddModels.Select((NodeViewModel x) => x.ParentId.HasValue ? x.ParentId.Value : 0).Except(nodeAddModels.Select((NodeViewModel x) => x.Id)).ToList<int>();
			if (syncModel.Tree.TreeType == TreeType.Consolidated)
			{
				// Only consolidated trees carry consolidate parent nodes, and the check applies
				// only when the batch contains one.
				bool flag = nodeAddModels.Any((NodeViewModel s) => s.NodeType == NodeType.ConsolidateParentNode);
				if (flag)
				{
					// With no node coded "0" in the batch, the first consolidate parent is
					// reported as orphaned.
					if (!nodeAddModels.Where((NodeViewModel x) => x.Code == "0").ToList<NodeViewModel>().Any<NodeViewModel>())
					{
						NodeViewModel nodeViewModel = nodeAddModels.FirstOrDefault((NodeViewModel s) => s.NodeType == NodeType.ConsolidateParentNode);
						
						ErrorMessage errorMessage = new ErrorMessage
						{
							Code = Domino.CommonResource.Constants.ErrorCodes.UnableToSyncAddDueToOrphanConsolidateNode
						};
						errorMessage.KeyValues.Add(new Domino.ViewModels.KeyValuePair
						{
							Key = "FolderName",
							Value = nodeViewModel.DisplayName + "-" + nodeViewModel.DisplayCode
						});
						list.Add(errorMessage);
					}
					else
					{
						// Otherwise a consolidate parent that no other node in the batch names as
						// its parent is reported; at most one such error is added.
						NodeViewModel childlessNode = nodeAddModels.Where((NodeViewModel s) => s.NodeType == NodeType.ConsolidateParentNode).ToList<NodeViewModel>().FirstOrDefault((NodeViewModel s) => !nodeAddModels.Any((NodeViewModel c) => c.ParentId == s.Id));
						if (childlessNode != null)
						{
							ErrorMessage errorMessage = new ErrorMessage
							{
								Code = Domino.CommonResource.Constants.ErrorCodes.UnableToSyncAddDueToOrphanConsolidateNode
							};
							errorMessage.KeyValues.Add(new Domino.ViewModels.KeyValuePair
							{
								Key = "FolderName",
								Value = childlessNode.DisplayName + "-" + childlessNode.DisplayCode
							});
							list.Add(errorMessage);
						}
					}
				}
			}
			List<NodeViewModel> existingAccounts = GetNodesByIdList(source, syncModel.PeriodId, false, false);
			List<int> list2 = new List<int>();
			using (List<NodeViewModel>.Enumerator enumerator = nodeAddModels.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					
					NodeViewModel nav = enumerator.Current;
					// Nodes hanging directly under the sync root need no stored parent. A null
					// ParentId is not equal to the root and matches no loaded or batch node, so it
					// ends in the missed-parent error.
					if (nav.ParentId != (int?)syncModel.Id)
					{
						NodeViewModel nodeViewModel2 = existingAccounts.FirstOrDefault((NodeViewModel s) => s.Id == nav.ParentId);
						// The parent must exist in storage or arrive in this same batch; otherwise
						// the node cannot be attached.
						if (nodeViewModel2 == null && !nodeAddModels.Any((NodeViewModel e) => e.Id == nav.ParentId))
						{
							
							ErrorMessage errorMessage2 = new ErrorMessage
							{
								Code = Domino.CommonResource.Constants.ErrorCodes.UnableToSyncAddDueToMissedParent
							};
							errorMessage2.KeyValues.Add(new Domino.ViewModels.KeyValuePair
							{
								Key = "FolderName",
								Value = (nav.DisplayName + "-" + nav.DisplayCode)
							});
							list.Add(errorMessage2);
						}
						else if (nodeViewModel2 != null && nodeViewModel2.NodeType == NodeType.Folder)
						{
							list2.Add(nodeViewModel2.Id);
						}
					}
				}
			}
			if (!list2.Any<int>())
			{
				return list;
			}
			List<NodeViewModel> nodeAddModels2 = (from s in existingAccounts
			where list2.Contains(s.Id)
			select s).ToList<NodeViewModel>();
			
			// At most one type-change error is added, whichever check the company type selects.
			ErrorMessage errorMessage3 = (syncModel.CompanyType == CompanyType.Consolidated) ? this.ValidateBranchTypeChange(nodeAddModels2, syncModel.Tree, syncModel.PeriodId, syncModel.CompanyId) : this.ValidateLeafTypeChange(nodeAddModels2, syncModel.Tree, syncModel.PeriodId, syncModel.CompanyId);
			if (errorMessage3 != null)
			{
				list.Add(errorMessage3);
			}
			return list;
		}

		
		/// <summary>
		/// Returns the first error found, or null. Each id is looked up in both ReferenceNodes and
		/// CurrentNodes, and both must be present, because their NodeType is read without a null
		/// check.
		/// </summary>
		private ErrorMessage ValidateSyncChanges(TreeSyncModel syncModel, List<int> nodeIds)
		{
			List<NodeViewModel> otherNodes = new List<NodeViewModel>();
			List<NodeViewModel> folderNodes = new List<NodeViewModel>();
			foreach (int id in nodeIds)
			{
				NodeViewModel nodeViewModel = syncModel.ReferenceNodes.FirstOrDefault((NodeViewModel s) => s.Id == id);
				NodeViewModel nodeViewModel2 = syncModel.CurrentNodes.FirstOrDefault((NodeViewModel c) => c.Id == id);
				// An account in the reference that is a folder now is checked as a folder type
				// change; every other pairing goes to the account type check.
				if (nodeViewModel.NodeType == NodeType.Account && nodeViewModel2.NodeType == NodeType.Folder)
				{
					folderNodes.Add(nodeViewModel2);
				}
				else
				{
					otherNodes.Add(nodeViewModel2);
				}
			}
			// Account-type errors take precedence: when one is found, the folder check is not run.
			if (otherNodes.Any<NodeViewModel>())
			{
				ErrorMessage errorMessage = this.CheckAccountTypeChangeErrors(otherNodes, syncModel.Id, syncModel.PeriodId, syncModel.CompanyType);
				if (errorMessage != null)
				{
					return errorMessage;
				}
			}
			if (folderNodes.Any<NodeViewModel>())
			{
				ErrorMessage errorMessage = syncModel.CompanyType == CompanyType.Consolidated ? this.ValidateBranchTypeChange(folderNodes, syncModel.Tree, syncModel.PeriodId, syncModel.CompanyId) : this.ValidateLeafTypeChange(folderNodes, syncModel.Tree, syncModel.PeriodId, syncModel.CompanyId);
				if (errorMessage != null)
				{
					return errorMessage;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Flattens the per-node error groups returned by CheckAccountTypeChangeErrors into one
		/// list, keeping their order.
		/// </summary>
		private List<ErrorMessage> CollectNodeRemovalErrors(TreeSyncModel syncModel, List<int> nodeIds)
		{
			return this.CheckAccountTypeChangeErrors(nodeIds, syncModel.Id, syncModel.PeriodId, syncModel.CompanyType)
			.SelectMany((NodeErrorMessage a) => a.Errors).ToList<ErrorMessage>();
		}
		
		/// <summary>
		/// Same parent check as for added nodes, but with the move error code; the parent may also
		/// be one of addedIds, i.e. a node added in the same sync.
		/// </summary>
		private List<ErrorMessage> ValidateMovedNodes(TreeSyncModel syncModel, List<int> movedIds, List<int> addedIds)
		{
			List<ErrorMessage> list = new List<ErrorMessage>();
			List<NodeViewModel> nodeAddModels = (from x in syncModel.ReferenceNodes
			where movedIds.Contains(x.Id)
			select x).ToList<NodeViewModel>();
			List<int> source = nodeAddModels.Select((NodeViewModel x) => x.ParentId.HasValue ? x.ParentId.Value : 0).Except(nodeAddModels.Select((NodeViewModel x) => x.Id)).ToList<int>();
			List<NodeViewModel> existingAccounts = GetNodesByIdList(source, syncModel.PeriodId, false, false);
			List<int> list2 = new List<int>();
			using (List<int>.Enumerator enumerator = movedIds.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					
					int id = enumerator.Current;
					
					NodeViewModel reference = syncModel.ReferenceNodes.FirstOrDefault((NodeViewModel s) => s.Id == id);
					NodeViewModel current = syncModel.CurrentNodes.FirstOrDefault((NodeViewModel s) => s.Id == id);
					// Ids missing from either node list are skipped silently, as are nodes moved
					// directly under the sync root.
					if (reference != null && current != null && reference.ParentId != (int?)syncModel.Id)
					{
						NodeViewModel nodeViewModel = existingAccounts.FirstOrDefault((NodeViewModel s) => s.Id == reference.ParentId);
						if (nodeViewModel == null && !addedIds.Any((int e) => reference.ParentId == e))
						{
							
							ErrorMessage errorMessage = new ErrorMessage
							{
								Code = Domino.CommonResource.Constants.ErrorCodes.UnableToSyncMoveDueToMissedParent
							};
							errorMessage.KeyValues.Add(new Domino.ViewModels.KeyValuePair
							{
								Key = "FolderName",
								Value = current.DisplayName + "-" + current.DisplayCode
							});
							list.Add(errorMessage);
						}
						else if (nodeViewModel != null && nodeViewModel.NodeType == NodeType.Folder)
						{
							list2.Add(nodeViewModel.Id);
						}
					}
				}
			}
			if (!list2.Any<int>())
			{
				return list;
			}
			List<NodeViewModel> nodeAddModels2 = (from s in existingAccounts
			where list2.Contains(s.Id)
			select s).ToList<NodeViewModel>();
			
			ErrorMessage errorMessage2 = (syncModel.CompanyType == CompanyType.Consolidated) ? this.ValidateBranchTypeChange(nodeAddModels2, syncModel.Tree, syncModel.PeriodId, syncModel.CompanyId) : this.ValidateLeafTypeChange(nodeAddModels2, syncModel.Tree, syncModel.PeriodId, syncModel.CompanyId);
			if (errorMessage2 != null)
			{
				list.Add(errorMessage2);
			}
			return list;
		}
		
		/// <summary>
		/// Pairs each node id with its AccountType as an integer and sends the whole set to
		/// BuildCompanyNodeValues in a single call; every id must be in nodes.
		/// </summary>
		private void AddValueConnections(List<int> nodeIds, int periodId, List<NodeViewModel> nodes)
		{
			List<ValueConnection> list = new List<ValueConnection>();
			foreach (int nodeId in nodeIds)
			{
				NodeViewModel nodeViewModel = nodes.FirstOrDefault((NodeViewModel s) => s.Id == nodeId);
				ValueConnection item = new ValueConnection
				{
					FirstItem = nodeViewModel.Id,
					SecondItem = (int)nodeViewModel.AccountType
				};
				list.Add(item);
			}
			this.BuildCompanyNodeValues(list, periodId);
		}
		
		/// <summary>
		/// Sends every id, paired with its reference NodeType, to CheckDeletedNodes in a single
		/// call. Returns only the ids that are accounts in the reference but folders now.
		/// </summary>
		private List<int> ApplyNodeTypeChanges(List<int> nodeIds, int periodId, List<NodeViewModel> referenceNodes, List<NodeViewModel> currentNodes)
		{
			List<ValueConnection> list = new List<ValueConnection>();
			List<int> list2 = new List<int>();
			using (List<int>.Enumerator enumerator = nodeIds.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					
					int nodeId = enumerator.Current;
					
					NodeViewModel nodeViewModel = referenceNodes.FirstOrDefault((NodeViewModel s) => s.Id == nodeId);
					
					NodeViewModel nodeViewModel2 = currentNodes.FirstOrDefault((NodeViewModel s) => s.Id == nodeId);
					if (nodeViewModel.NodeType == NodeType.Account && nodeViewModel2.NodeType == NodeType.Folder)
					{
						list2.Add(nodeViewModel.Id);
					}
					ValueConnection item = new ValueConnection
					{
						FirstItem = nodeViewModel.Id,
						SecondItem = (int)nodeViewModel.NodeType
					};
					list.Add(item);
				}
			}
			this.CheckDeletedNodes(list, periodId);
			return list2;
		}
		
		/// <summary>
		/// Builds the DbNodes to insert, saves them through ExecuteNodeCrud, and returns its id
		/// list together with a change log mapped from the sync model.
		/// </summary>
		private Tuple<List<int>, TreeChangeLogModel> PrepareTreeChange(TreeSyncModel syncModel, List<int> branchIds)
		{
			// Sorting by depth puts batch parents ahead of their children, which the depth lookup
			// in the final branch of the loop relies on.
			List<NodeViewModel> list = (from s in syncModel.ReferenceNodes
			where branchIds.Contains(s.Id)
			orderby s.Depth
			select s).ToList<NodeViewModel>();
			TreeChangeLogModel treeChangeLogModel = this.mapper.Map<TreeChangeLogModel>(syncModel);
			if (syncModel.Tree.TreeType == TreeType.Consolidated)
			{
				bool flag = list.Any((NodeViewModel a) => a.NodeType == NodeType.ConsolidateParentNode);
				if (flag)
				{
					TreeSetting treeSetting = this.GetTreeSetting(syncModel.PeriodId, TreeSettingType.Consolidated);
					var excludedCompanies = treeSetting.ConsolidatedSetting;
					// In consolidated trees that contain consolidate parent nodes, nodes whose
					// ConsolidateCompany appears in the period's consolidated tree setting are
					// left out of the insert.
					list.RemoveAll((NodeViewModel s) => excludedCompanies.Any(c => c == s.ConsolidateCompany));
				}
			}
			List<int> existingAccountIdsForGetIndex = (from n in list.Select((NodeViewModel x) => x.ParentId.HasValue ? x.ParentId.Value : 0).Except(list.Select((NodeViewModel x) => x.Id))
			select n).ToList<int>();
			
			List<NodeViewModel> existingAccounts = this.GetNodesByIdList(existingAccountIdsForGetIndex.Distinct<int>().ToList<int>(), syncModel.PeriodId, false, false);
			List<int> list2 = new List<int>();
			List<DbNode> nodes = new List<DbNode>();
			// Depth is recomputed from the new parent. Example with root 10: A under 10 gets 1; A
			// under a stored node of depth 3 gets 4; B under A, built earlier in this loop, gets
			// A's depth plus 1.
			foreach (NodeViewModel nodeAddModel in list)
			{
				if (nodeAddModel.ParentId == (int?)syncModel.Id)
				{
					nodeAddModel.Depth = 1;
					nodes.Add(this.mapper.Map<DbNode>(nodeAddModel));
				}
				else
				{
					NodeViewModel nodeViewModel = existingAccounts.FirstOrDefault((NodeViewModel s) => s.Id == nodeAddModel.ParentId);
					if (nodeViewModel != null)
					{
						nodeAddModel.Depth = nodeViewModel.Depth + 1;
						nodes.Add(this.mapper.Map<DbNode>(nodeAddModel));
						// Stored folder parents are collected for the CheckDeletedNodes call and
						// the change log.
						if (nodeViewModel.NodeType == NodeType.Folder)
						{
							list2.Add(nodeViewModel.Id);
						}
					}
					else
					{
						int depth = nodes.FirstOrDefault((DbNode s) => s.Id == nodeAddModel.ParentId).Depth;
						nodeAddModel.Depth = depth + 1;
						nodes.Add(this.mapper.Map<DbNode>(nodeAddModel));
					}
				}
			}
			if (list2.Any<int>())
			{
				// Only FirstItem is set on these connections; the parent folder ids are recorded
				// on the log as a MoveOnFolder change.
				List<ValueConnection> connectionObjects = list2.Select((int x) => new ValueConnection
				{
					FirstItem = x
				}).ToList<ValueConnection>();
				this.CheckDeletedNodes(connectionObjects, syncModel.PeriodId);
				treeChangeLogModel.TreeLogType = TreeLogType.MoveOnFolder;
				treeChangeLogModel.ChangedObjects.Add(list2);
			}
			return new Tuple<List<int>, TreeChangeLogModel>(this.ExecuteNodeCrud(nodes, syncModel.Id, syncModel.PeriodId), treeChangeLogModel);
		}
	}
}
