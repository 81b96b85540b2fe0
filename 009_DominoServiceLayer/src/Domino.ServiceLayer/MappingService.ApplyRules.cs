/*
 * Applies priority-ordered mapping rules to balance data and records each outcome as a mapping
 * history. It also builds Excel reports of rule previews and results, and checks whether applying
 * or rolling back rules is allowed. ApplyMappingRules drives the main flow: gather balance data,
 * order the rules, match, attach the matches to the tree's flat nodes, find unmapped branches,
 * then save and bulk commit. GetRuleApplyShortHistory joins the histories of one rule to balance
 * data and tree nodes, and the result report reuses it. The two check methods return an error
 * message, or null, before apply or rollback.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.FileIO.Excel;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
	public partial class MappingService : BaseSqlStoredService, IMappingService
	{
		#region GetMappingRuleMatches
		/// <summary>
		/// Returns the balance data one rule mapped without error for a period, sheet and tree, by
		/// filtering mappingHistories and joining their BalanceDataId values back to
		/// balanceDataSet.
		/// </summary>
		private List<BalanceData> GetMappedBalanceData(int mappingRuleId,
																										int periodId,
																										int balanceSheetId,
																										int treeId)
		{
			var unmappedBalanceData = new List<BalanceData>();
			// A rule id of zero returns an empty list without touching the histories.
			if (mappingRuleId == 0)
			{
				return unmappedBalanceData;
			}

			var unMappedBalanceDataIdList = mappingHistories
					.Where(mapping => mapping.PeriodId == periodId &&
									  mapping.MappingRuleId == mappingRuleId &&
									  mapping.BalanceSheetId == balanceSheetId &&
									  mapping.TreeId == treeId &&
									  mapping.ErrorType == RuleErrorType.None)
					.ToList();

			if (!CollectionHelpers.HasItems(unMappedBalanceDataIdList))
			{
				return unmappedBalanceData;
			}

			var mappingHistoryIdList = unMappedBalanceDataIdList.Select(x => x.BalanceDataId).ToList();

			// The join yields one row per history id, so if two histories name the same balance
			// data, that data appears twice; the sheet filter drops rows from other sheets.
			unmappedBalanceData = balanceDataSet
				.Join(mappingHistoryIdList, balanceData => balanceData.Id, balanceDataId => balanceDataId,
					(balanceData, balanceDataId) => new { balanceData, balanceDataId })
				.Where(joinResult => joinResult.balanceData.BalanceSheetId == balanceSheetId)
				.Select(joinResult => joinResult.balanceData).ToList();

			return unmappedBalanceData;
		}

		public ReturnModel<string> GetMappingRuleReports(ExcelGenerateModel model)
		{
			var requestModel = new ExcelRequestModel();
			var ruleExcelType = model.ForMappingRuleType();
			// The cast gives both branches of the conditional one type; any type other than
			// Preview gets the result profile.
			var excelProfile = ruleExcelType.Type == RuleExcelType.Preview ? (BaseExcelProfile)
				new MappingRulePreviewExcelProfile() : new MappingRuleResultExcelProfile();

			requestModel.ExcelType = excelProfile.ReportEntity;
			requestModel.ReportColumns = excelProfile.ReportColumns;

			switch (ruleExcelType.Type)
			{
				case RuleExcelType.Preview:
					var rulePreviewModel = model.ForMappingRulePreview();
					var outputModel = GetMappingRulePreview(rulePreviewModel);
					requestModel.SheetName = EntityNamesConstants.RulePreview;
					// The rows and the total row use the same profile columns, so their cells line
					// up.
					requestModel.ReportRows = outputModel.List.CreateReportRows(excelProfile.ReportColumns);
					requestModel.TotalSumRow = outputModel.CreateTotalSumRow(excelProfile.ReportColumns);
					break;
				case RuleExcelType.Result:
					var ruleResultModel = model.ForMappingRuleResult();

					// If no rule has this id the code is null, and string.Format then puts empty
					// text into the sheet name.
					var mappingRuleCode = mappingRules.FirstOrDefault(rule => rule.Id == ruleResultModel.MappingRuleId)?.Code;

					var shortHistories = GetRuleApplyShortHistory(ruleResultModel);

					requestModel.ReportRows = shortHistories.CreateReportRows(excelProfile.ReportColumns);
					requestModel.SheetName = string.Format(EntityNamesConstants.RuleResultSheetName, mappingRuleCode);
					break;
			}

			return excelWriter.GenerateExcel(requestModel);
		}

		#endregion GetMappingRuleMatches

		public ErrorMessage CheckBeforeApplyMappingRule(RuleApplyModel model)
		{
			// An existing mapping result for this tree, sheet and period blocks applying; null
			// means no error.
			if (MappingResultExist(model.TreeId, model.BalanceSheetId, model.PeriodId))
			{
				return new ErrorMessage { Code = ErrorCodes.RuleApplyFailedDueToMappingResult };
			}

			return null;
		}

		public ResponseModel<RuleMatchGroup> ApplyMappingRules(RuleApplyModel model)
		{
			var response = new ResponseModel<RuleMatchGroup>();

			var unmappedBalanceDataList = FindMappedBalanceData(_mapper.Map<MappingDataCollectionModel>(model));

			if (!CollectionHelpers.HasItems(unmappedBalanceDataList))
			{
				response.Errors.Add(new ErrorMessage { Code = ErrorCodes.NoUnmappedBalanceDataWasFound });
				return response;
			}

			// Rules are sorted ascending, so lower Priority values come first in the list passed
			// to matching.
			var allRules = CheckAccountTypeMismatch(model.TreeId, model.PeriodId, model.IdList).OrderBy(rule => rule.Priority).ToList();

			var matchResults = FindMatchedBalanceDatas(allRules, unmappedBalanceDataList);

			// Item2 carries warnings, which are passed on to the caller without stopping the
			// apply.
			if (matchResults.Item2 != null && matchResults.Item2.Any())
			{
				response.Warnings.AddRange(matchResults.Item2);
			}

			var ruleMatchGroups = matchResults.Item1;

			// When no group has any data groups, only the warnings are returned: nothing is saved
			// and Models stays unset.
			if (ruleMatchGroups.All(group => !CollectionHelpers.HasItems(group.DataGroups)))
			{
				return response;
			}

			// Nodes are loaded only once there are matches; the same node list and groups feed
			// both tree steps before SaveMappings.
			var allNodes = treeService.GetFlatTreeNodes(model.TreeId, model.PeriodId, model.CompanyId, model.CompanyType, true);

			ApplyMatchGroupsToNodes(allNodes, ruleMatchGroups);

			FindUnmappedBranchIds(allNodes, ruleMatchGroups, model.PeriodId);

			// The commit happens only when SaveMappings returns true, but the groups are returned
			// either way.
			if (SaveMappings(ruleMatchGroups, model))
			{
				_uow.BulkCommit(0);
			}

			response.Models = ruleMatchGroups;

			return response;
		}

		/// <summary>
		/// Writes one history per balance record in each data group. The rule id comes from the
		/// group, and node, error type and built node come from the data group. Two groups with one
		/// data group of three records each give six histories.
		/// </summary>
		public List<MappingHistory> SetApplyMappingRulesHistory(List<RuleMatchGroup> ruleMatchGroups, RuleApplyModel model)
		{
			var mappingHistoryList = new List<MappingHistory>();

			foreach (var group in ruleMatchGroups)
			{
				foreach (var dataGroup in group.DataGroups)
				{
					foreach (var balanceData in dataGroup.BalanceDataList)
					{
						var history = new MappingHistory
						{
							PeriodId = model.PeriodId,
							TreeId = model.TreeId,
							BalanceSheetId = model.BalanceSheetId,
							BalanceDataId = balanceData.Id,
							NodeId = dataGroup.NodeId,
							MappingRuleId = group.Id,
							ErrorType = dataGroup.RuleErrorType,
							BuiltNode = dataGroup.BuiltNode
						};

						mappingHistoryList.Add(history);
					}
				}
			}

			// The rows are only queued on the unit of work here; committing is left to the caller.
			_uow.InsertRange(mappingHistoryList);

			return mappingHistoryList;
		}

		public List<RuleShortHistory> GetRuleApplyShortHistory(RuleResultModel model)
		{
			var histories = mappingHistories.Where(history => history.PeriodId == model.PeriodId &&
																													history.TreeId == model.TreeId &&
																													history.BalanceSheetId == model.BalanceSheetId &&
																													history.MappingRuleId == model.MappingRuleId).ToList();

			var balanceDataList = LoadBalanceDataBySheet(model.BalanceSheetId);

			// The inner join leaves out histories whose balance data isn't in this sheet's loaded
			// list.
			var shortHistories = histories.Join(balanceDataList, history => history.BalanceDataId, data => data.Id, (history, data) => new RuleShortHistory
			{
				Code = data.Code,
				Title = data.Title,
				Creditor = data.Creditor.DecimalToShowFormat(2, true),
				Debtor = data.Debtor.DecimalToShowFormat(2, true),
				MappingState = history.ErrorType == 0 ? ApplyState.Successful.GetDescription() : history.ErrorType.GetDescription(),
				NodeId = history.NodeId
			}).ToList();

			var nodeIds = shortHistories.Select(history => history.NodeId).Distinct().ToList();

			var nodes = treeService.GetNodesByIdList(nodeIds, model.PeriodId, false, true);

			foreach (var history in shortHistories)
			{
				// Histories with NodeId zero have no node, so NodeCode and NodeName stay unset.
				if (history.NodeId == 0)
				{
					continue;
				}

				// If the node wasn't returned by the tree service, code and name become null.
				var node = nodes.FirstOrDefault(nodeModel => nodeModel.Id == history.NodeId);
				history.NodeCode = node?.Code;
				history.NodeName = node?.Name;
			}

			return shortHistories;
		}
		#region MappingRollback
		/// <summary>
		/// The flag is false only when a mapping result exists. A missing history gives
		/// RulesHaveNotBeenApplied with true, and a passing check gives a null error with true.
		/// </summary>
		public Tuple<ErrorMessage, bool> CheckBeforeRollbackMappingRule(RuleApplyModel model)
		{
			var containError = false;
			if (MappingResultExist(model.TreeId, model.BalanceSheetId, model.PeriodId))
			{
				return new Tuple<ErrorMessage, bool>(new ErrorMessage { Code = ErrorCodes.RuleRollbackFailedDueToMappingResult }, containError);
			}

			if (!MappingHistoryExists(model.PeriodId, model.TreeId, model.BalanceSheetId, model.IdList))
			{
				containError = true;
				return new Tuple<ErrorMessage, bool>(new ErrorMessage { Code = ErrorCodes.RulesHaveNotBeenApplied }, containError);
			}
			containError = true;
			return new Tuple<ErrorMessage, bool>(null, containError);
		}

		#endregion MappingRollback
	}
}
