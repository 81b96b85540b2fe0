/*
 * Runs a period copy and stores mapping changes. StartPeriodCopyAsync validates and creates the
 * destination period, writes its closed and submit-state history, and records the new period's id
 * and reference period on the model. FinishPeriodCopyAsync reads those model values to copy
 * ownerships from the base period to the destination for the group's child companies.
 * StoreMappingChangesAsync processes each mapped tree, gathers the node updates and saves the
 * rebuilt node formulas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.FileIO;
using Domino.ViewModels;
using Domino.Utility;
using System.Threading.Tasks;
using Domino.ActionLogger;

namespace Domino.ServiceLayer
{
	public partial class WorkflowService : IWorkflowService
	{
		public async Task FinishPeriodCopyAsync(PeriodCopyModel model)
		{
			var consolidateId = model.BasePeriodId;
			// A missing destination id becomes 0; StartPeriodCopyAsync fills it in on the same
			// model.
			var optionalId = model.DestinationPeriodId ?? 0;
			var childCompanyIds = companyService.GetGroupChildren<CompanyViewModel>(model.CompanyId, model.DestinationReferencePeriod).Select(i => i.Id).ToList();

			// Type 0 only copies and commits; any other type first clears the destination's
			// ownerships and then also enables ownership and recomputes indirect ownerships.
			if (model.PeriodCopyType == 0)
			{
				ownershipService.CopyOwnerships(consolidateId, optionalId, model.UserId, childCompanyIds);
				await unitOfWork.BulkCommitAsync();
			}
			else
			{
				ownershipService.DeleteAllOwnershipsFromPeriod(optionalId);
				ownershipService.CopyOwnerships(consolidateId, optionalId, model.UserId, childCompanyIds);

				// The copied ownerships are bulk-committed before the consolidated companies are
				// read, and a second commit persists the indirect ownership updates.
				await unitOfWork.BulkCommitAsync();
				var consolidated = periodService.GetConsolidatedCompanies(optionalId).Select(i => i.Value).ToList();
				await ownershipService.EnableOwnershipAsync(optionalId, consolidated);

				ownershipService.UpdateIndirectOwnerships(optionalId, model.CompanyId, model.UserId);
				await unitOfWork.BulkCommitAsync();
			}
		}
		public async Task<ResponseModel<PeriodViewModel>> StartPeriodCopyAsync(PeriodCopyModel model)
		{
			var response = new ResponseModel<PeriodViewModel>();

			var errors = periodService.ValidateBeforeCreate(model);
			if (errors.Any())
			{
				response.Errors.AddRange(errors);
				return response;
			}
			response.Models.Add(periodService.Create(model));
			var newPeriod = response.Models.FirstOrDefault();

			// The new period's id and reference period are written back so the finish step targets
			// the created period.
			model.DestinationPeriodId = newPeriod?.Id ?? 0;
			model.DestinationReferencePeriod = newPeriod?.ReferencePeriod ?? 0;

			AddClosedHistory(newPeriod.Id, model.CompanyId, model.UserId, false);
			AddSubmitStateHistory(newPeriod.Id, model.CompanyId, model.UserId, SubmitState.Current);
			await unitOfWork.CommitAsync();
			return response;
		}

		public async Task<List<MappingResultMessage>> StoreMappingChangesAsync(MappingResultProcessModel model)
		{
			var messages = new List<MappingResultMessage>();
			var spValues = new List<SpCompanyNodeUpdate>();

			var items = mappingService.GetMappingResultItems(model.List, model.PeriodId);
			if (items == null)
			{
				messages.Add(new MappingResultMessage() { Code = ErrorCodes.NoMappingChangeIsPossible });
				return messages;
			}
			// Values used in formulas are captured before any mapping is processed and later
			// passed with the collected node updates into formula building.
			var valuesBeforeOperation = await nodeService.GetUsedValuesInFormulasAsync(model.PeriodId, CompanyType.Company);

			foreach (var mapping in model.List)
			{
				var mappingValues = await ProcessMappingResultAsync(mapping.TreeId, model, items);
				messages.AddRange(mappingValues.Item1);
				spValues.AddRange(mappingValues.Item2);
			}

			var recalculationSteps = await BuildNodeFormulasAsync(model, valuesBeforeOperation, spValues);

			// A null result from formula building means nothing is saved, but messages are still
			// filtered and returned.
			if (recalculationSteps != null)
			{
				await SaveNodeFormulasAsync(recalculationSteps, model.PeriodId, model.CompanyId, model.CompanyType, model.UserId);
			}
			messages = FilterMappingResultMessages(messages);

			return messages;
		}

		private async Task<List<SpCompanyNodeUpdate>> BuildCompanyNodeUpdatesAsync(MappingResultRequirements model)
		{
			var spValues = new List<SpCompanyNodeUpdate>();
			// When no sheets stay affected, the tree's adjustments are made ineffective, its
			// balance reports removed, and an empty list returned without handling removed or
			// added sheets.
			if (model.EffectedSheetsAfter == 0)
			{
				await adjustmentService.IneffectiveAllAdjustmentsAsync(model.PeriodId, model.Tree.Value);
				mappingService.RemoveBalanceReports(model.PeriodId, model.Tree.Value);
				return spValues;
			}
			else if (model.RemovedSheets?.Any() == true)
			{
				var result = await BuildGroupNodeUpdatesAsync(model);// Reomve or add data sheet changes
				spValues.AddRange(result);
			}
			if (model.AddedSheets?.Any() == true)
			{
				// Going from zero affected sheets to at least one, for example 0 before and 2
				// after, adds -1 to AddedSheets before the tree updates are built.
				if (model.EffectedSheetsBefore == 0 && model.EffectedSheetsAfter >= 1)
					model.AddedSheets.Add(-1);
				var result = await BuildTreeNodeUpdatesAsync(model);// Reomve or add data sheet changes
				spValues.AddRange(result);
			}
			return spValues;
		}
	}
}
