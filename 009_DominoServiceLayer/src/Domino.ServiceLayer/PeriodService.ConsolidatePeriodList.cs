/*
 * Runs a period consolidation for one group period. Stored procedures integrate mapping trees and
 * check a period, while ConsolidatePeriodListAsync builds one ConsolidatedPeriod row for each
 * newly consolidated company period and hands the rows to unitOfWork. FinalizePeriodListAsync then
 * loads the group's consolidated periods, builds ownership models, runs the consolidation, updates
 * steps and makes the only commit call in this file.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;

namespace Domino.ServiceLayer
{
	public partial class PeriodService : IPeriodService
	{
		public async Task IntegrateMappingTreesAsync(int periodId, int companyId, string userId, List<int> companiesToAdd, List<int> companiesToDelete)
		{
			await unitOfWork.CallProcedureAsync("SpIntegrateMappingTrees", new SpIntegrateMappingTreesInput
			{
				PeriodId = periodId,
				CompanyId = companyId,
				UserId = userId,
				CompaniesToAdd = companiesToAdd.Select(x => new DbIdListModel(x)).ToList(),
				CompaniesToDelete = companiesToDelete.Select(x => new DbIdListModel(x)).ToList()
			});
		}
		public async Task CheckPeriodAsync(int periodId, int companyId)
		{
			await unitOfWork.CallProcedureAsync("SpCheckPeriod", new SpPeriodIdCompanyIdInput
			{
				PeriodId = periodId,
				CompanyId = companyId
			});
		}
		public async Task ConsolidatePeriodListAsync(ConsolidationProcessModel model)
		{
			// Picks entries that start as NotConsolidated but now carry another step and gathers
			// their PeriodId values; for example, a move from NotConsolidated to Consolidation is
			// picked, while an entry that started consolidated is not.
			var companyIds = model.PeriodList.Where(x => x.InitialStep == ConsolidationStep.NotConsolidated && x.Step != ConsolidationStep.NotConsolidated).Select(x => x.PeriodId).ToList();

			if (companyIds.Any())
			{
				var companyPeriodList = await GetPeriodListAsync(companyIds);

				var addedConsolidatedPeriodList = new List<ConsolidatedPeriod>();
				foreach (var period in companyPeriodList)
				{
					var item = new ConsolidatedPeriod()
					{
						CompanyId = period.CreatedByCategoryId,
						CompanyPeriodId = period.Id,
						GroupPeriodId = model.GroupPeriodId,
						ConsolidationStep = model.PeriodList.FirstOrDefault(x => x.CompanyId == period.CreatedByCategoryId)?.Step ?? ConsolidationStep.Consolidation,
						CreatedByCategoryId = model.CreatedByCategoryId,
						CreatedByUserId = model.CreatedByUserId,
					};
					addedConsolidatedPeriodList.Add(item);
				}

				addedConsolidatedPeriodList.SetCreatedDate();
				// This method makes no commit call itself.
				unitOfWork.AddThisRange(addedConsolidatedPeriodList);
			}
		}

		public async Task FinalizePeriodListAsync(ConsolidationProcessModel model)
		{
			var consolidatedPeriodList = await GetConsolidatedPeriodsAsync(model.GroupPeriodId);
			CreateOwnershipViewModels(model.PeriodList, consolidatedPeriodList);
			await ProcessConsolidationAsync(model);
			// Steps are updated after processing, on the list loaded before it.
			UpdateConsolidationSteps(model.PeriodList, consolidatedPeriodList);
			await unitOfWork.BulkCommitAsync();
		}

		public async Task<List<ConsolidatedPeriod>> GetConsolidatedPeriodsAsync(int groupPeriodId)
		{
			var consolidatedPeriods = await this.consolidatedPeriods.Where(x => x.GroupPeriodId == groupPeriodId).ToListAsync();
			return consolidatedPeriods;
		}

		public async Task<int> GetConsolidatedPeriodCountAsync(int groupPeriodId)
		{
			var count = await consolidatedPeriods.CountAsync(x => x.GroupPeriodId == groupPeriodId);
			return count;
		}

		public async Task<List<Period>> GetPeriodListAsync(List<int> periodIds)
		{
			var periodList = await periods
				.AsNoTracking()
				.Where(x => periodIds.Contains(x.Id))
				.ToListAsync();
			return periodList;
		}
	}
}
