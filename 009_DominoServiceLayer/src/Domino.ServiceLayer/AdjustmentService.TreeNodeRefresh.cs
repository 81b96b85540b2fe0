/*
 * Feeds adjustments into tree-node flow refreshes and confirms the adjustments of a tree and
 * period. Both refresh methods first keep only confirmed adjustments with a positive TreeId,
 * dropping ineffective ones when submitting, and keep only the items of those adjustments. The
 * group variant calls treeService.RefreshMappingNodeFlowsAsync once per tree, while the company
 * variant sends every node in one call. ConfirmNodeAdjustment bulk-updates matching adjustments
 * and their items through _uow.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domino.ActionLogger;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.FileIO;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Domino.Utility;
using Domino.FileStorage;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Data.SqlClient;
using DocumentFormat.OpenXml.Spreadsheet;
using Domino.Cache;
using AutoMapper.Configuration;
using Domino.Security;
using MongoDB.Driver;

namespace Domino.ServiceLayer
{
    public partial class AdjustmentService : BaseSqlStoredService,IAdjustmentService
    {
        public async Task<List<AdjustmentViewModel>> IncreasePriorityAfterDeleteAsync(int periodId, int pinOrderId)
        {
            var query = GetPeriodAdjustmentsQuery(periodId);

            // The helper's sequence is materialized into a list before it is returned.
            return (await IncreasePriorityAfterDeleteAsync<Adjustment,AdjustmentViewModel>(query,pinOrderId, 24)).ToList();
       }

        public async Task<List<SpGroupNodeUpdate>> RefreshAdjustmentByTreeNodeForGroup(List<Adjustment> adjustments, List<AdjustmentItem> items, bool submit,int periodId,int createdByCategoryId,string createdByUserId)
        {

            // Filtering adjustments before items matters because item filtering depends on the
            // surviving adjustment ids.
            adjustments = adjustments.Where(c => c.TreeId > 0 && c.ConfirmationState == ConfirmationState.Confirmed).ToList();
            if (submit)
                adjustments = adjustments.Where(c => !c.Ineffective).ToList();
           
            var adjustmentIds = adjustments.Select(c => c.Id).ToList();
            // Items whose adjustment was filtered out are dropped, even if the item itself would
            // pass the Ineffective check.
            items = items.Where(c => adjustmentIds.Contains(c.AdjustmentId)).ToList();
            if(submit)
                items = items.Where(c => !c.Ineffective).ToList();

            // Each distinct item TreeId becomes one refresh call. For example, items on trees 3, 3
            // and 7 give two calls, with two and one node updates.
            var nodes = items.GroupBy(c => c.TreeId).ToList();

            var updateGroup = new List<SpGroupNodeUpdate>();

            foreach (var node in nodes)
            {
                var worksheetUpdateModel = new WorksheetUpdateModel
                {
                    PeriodId = periodId,
                    CreatedByCategoryId = createdByCategoryId,
                    CreatedByUserId = createdByUserId,
                    CompanyType = CompanyType.Group,
                    TreeId = node.Key,
                    GroupNodeUpdates = node.Select(c => new SpGroupNodeUpdate()
                    {
                        NodeId = c.NodeId
                    }).ToList()
                };
 
                // Calls are awaited one tree at a time. The list added below is read after the
                // call, so it holds whatever the refresh left in GroupNodeUpdates.
                await treeService.RefreshMappingNodeFlowsAsync(worksheetUpdateModel);
                updateGroup.AddRange(worksheetUpdateModel.GroupNodeUpdates);
            }

            // Duplicates are removed using SpGroupNodeUpdate's own equality.
            return updateGroup.Distinct().ToList();
        }
        public async Task<List<SpCompanyNodeUpdate>> RefreshAdjustmentByTreeNodeForCompany(List<Adjustment> adjustments, List<AdjustmentItem> items, int treeId, bool submit,int periodId,int createdByCategoryId,string createdByUserId)
        {

            adjustments = adjustments.Where(c => c.TreeId > 0 && c.ConfirmationState == ConfirmationState.Confirmed).ToList();
            if (submit)
                adjustments = adjustments.Where(c => !c.Ineffective).ToList();

            var adjustmentIds = adjustments.Select(c => c.Id).ToList();
            items = items.Where(c => adjustmentIds.Contains(c.AdjustmentId)).ToList();
            if (submit)
                items = items.Where(c => !c.Ineffective).ToList();

            var updateCompanies = new List<SpCompanyNodeUpdate>();

            foreach (var item in adjustments)
            {
                var itemNodes = items.Where(c => c.AdjustmentId == item.Id).ToList();
                // A missing BalanceSheetId becomes SheetId 0.
                updateCompanies.AddRange(itemNodes.Select(c => new SpCompanyNodeUpdate()
                {
                    NodeId = c.NodeId,
                    SheetId = c.BalanceSheetId ?? 0
                }));
            }
            // Removes repeated node and sheet pairs using SpCompanyNodeUpdate's equality, so the
            // refresh and the caller see the same list.
            updateCompanies = updateCompanies.Distinct().ToList();
            WorksheetUpdateModel worksheetUpdateModel = new WorksheetUpdateModel
            {
                PeriodId = periodId,
                CreatedByCategoryId = createdByCategoryId,
                CreatedByUserId = createdByUserId,
                CompanyType = CompanyType.Default,
                TreeId = treeId,
                CompanyNodeUpdates = updateCompanies
            };
            // The refresh runs even when no nodes remain, with an empty CompanyNodeUpdates.
            await treeService.RefreshMappingNodeFlowsAsync(worksheetUpdateModel);


            return updateCompanies;
        }

        public async Task ConfirmNodeAdjustment(int treeId, int periodId, string createdByUser)
        {
            
            // ToList runs the query now, so the ids are held in memory and passed as a list to the
            // Contains filters below.
            var adjustmentQuery = adjustmentSet.Where(c => c.TreeId == treeId && c.PeriodId == periodId).Select(c => c.Id).ToList();
            var adjustmentItemQuery = adjustmentItemSet.Where(c => adjustmentQuery.Contains(c.AdjustmentId)).Select(c => c.Id).ToList();
            
            // Every adjustment of the tree and period is set to Confirmed, marked Ineffective, and
            // has ConfirmedByUserId cleared, whatever its previous state.
            await _uow.UpdateFromQueryAsync<Adjustment>(c => adjustmentQuery.Contains(c.Id), c => new Adjustment()
            {
                Ineffective = true,
                ConfirmationState = ConfirmationState.Confirmed,
                ConfirmedByUserId = String.Empty
            });

            // Items are selected by the ids collected before the adjustment update, and only their
            // Ineffective flag changes.
            await _uow.UpdateFromQueryAsync<AdjustmentItem>(c => adjustmentItemQuery.Contains(c.Id), c => new AdjustmentItem()
            {
                Ineffective = true,
            });

        }
    }
}
