/*
 * Maintains mapping data tied to tree branches: it rolls mapping-result totals up a node tree into
 * balance reports, cleans up templates for deleted nodes, copies templates between periods, and
 * reports whether mappings or results exist. The rollup is recursive: leaves take their totals
 * from mapping results, and each parent sums its direct children's reports after those children
 * are processed. Existing reports are updated in place and marked changed on the unit of work. New
 * reports are returned to the caller. Branch queries first expand the given node ids to their
 * descendants through the tree service.
 */
using Domino.DataLayer.Constants;
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DomainClasses;
using Domino.DomainClasses.BaseModels;
using Domino.Security;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using CommonResource = Domino.CommonResource;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        /// <summary>
        /// Returns the new reports created for this node and every node below it. Reports already
        /// in waitingToSave are changed in place and never appear in the returned list. A
        /// non-Normal node with no children yields an empty list.
        /// </summary>
        private IEnumerable<BalanceReport> GetParentNodesMappingResult(NodeViewModel node, List<MappingResult> mappingResults, List<BalanceReport> waitingToSave)
        {
            // Collects the new reports from the whole subtree, so reports for grandchildren also
            // travel up to the caller.
            var waitForChange = new List<BalanceReport>();

            // This is the node's existing report, if one is already queued, and it is updated
            // rather than duplicated.
            var balanceReport = waitingToSave.FirstOrDefault(x => x.NodeId == node.Id);

            //مقدار هیچ کدام از زیر مجموعه ها موجود نباشد
            if (node.NodeType == CommonResource.Enums.NodeType.Normal && node.Children.Count <= 0)
            {
                var result = mappingResults.FirstOrDefault(x => x.NodeId == node.Id);
                // A leaf without a mapping result gets neither an update nor a new report.
                if (result != null && balanceReport != null)
                { //رکام تغییر یافته است
                    balanceReport.TotalCreditor = result.TotalCreditor;
                    balanceReport.TotalDebtor = result.TotalDebtor;

                    //باید مجددا`برای یه بروز رسانی در انتهای ذخیره سازی نگهداری شود
                    _uow.MarkAsChanged(balanceReport);
                }
                else if (balanceReport == null && result != null)
                {
                    // The new leaf report copies all of its metadata and totals from the matching
                    // mapping result.
                    waitForChange.Add(new BalanceReport()
                    {
                        BalancSheetId = result.BalancSheetId,
                        CreatedByCategoryId = result.CreatedByCategoryId,
                        CreatedByUserId = result.CreatedByUserId,
                        PeriodId = result.PeriodId,
                        TreeId = result.TreeId,
                        NodeId = result.NodeId,
                        TotalDebtor = result.TotalDebtor,
                        TotalCreditor = result.TotalCreditor
                    });
                }
            }
            else if (node.Children.Count > 0)
            {
                var childNodes = node.Children.Select(x => x.Id);

                //بدست آوردن فرزندان
                foreach (var childNode in node.Children)
                {
                    // Children are processed before the sum is taken, so their existing reports
                    // already hold their subtree totals when they are added up here.
                    waitForChange.AddRange(GetParentNodesMappingResult(childNode, mappingResults, waitingToSave));
                }

                // Only direct children are summed, because each child's report already includes
                // its own descendants.
                var desReport = waitForChange.Where(x => childNodes.Contains(x.NodeId)).ToList();
                // Example: child A has a new report with debtor 10 and creditor 0, and child B has
                // a queued report with debtor 5 and creditor 3. The parent then gets debtor 15 and
                // creditor 3.
                desReport.AddRange(waitingToSave.Where(x => childNodes.Contains(x.NodeId)));

                if (balanceReport != null)
                {
                    balanceReport.TotalCreditor = desReport.Sum(x => x.TotalCreditor);
                    balanceReport.TotalDebtor = desReport.Sum(x => x.TotalDebtor);

                    //باید مجددا`برای یه بروز رسانی در انتهای ذخیره سازی نگهداری شود
                    _uow.MarkAsChanged(balanceReport);
                }
                else if (desReport.Any())
                {
                    // A new parent report borrows its sheet, period, tree and creator fields from
                    // the first child report and sets its own node id.
                    var firstBalanceReport = desReport.First();
                    waitForChange.Add(new BalanceReport()
                    {
                        BalancSheetId = firstBalanceReport.BalancSheetId,
                        CreatedByCategoryId = firstBalanceReport.CreatedByCategoryId,
                        CreatedByUserId = firstBalanceReport.CreatedByUserId,
                        PeriodId = firstBalanceReport.PeriodId,
                        TreeId = firstBalanceReport.TreeId,
                        NodeId = node.Id,
                        TotalDebtor = desReport.Sum(x => x.TotalDebtor),
                        TotalCreditor = desReport.Sum(x => x.TotalCreditor)
                    });
                }
            }

            return waitForChange;
        }

        public void DeleteNodeTemplates(int treeId, List<int> nodeIdList, int periodId)
        {
            // Nothing is done unless the tree for this period is a balance-sheet tree.
            var balanceSheet = treeService.GetTree<TreeViewModel>(treeId, periodId);
            if (balanceSheet.TreeType != CommonResource.Enums.TreeType.BalanceSheetTree)
                return;

            //پاک کردن عبارت های تبعی که از حسابی که حذف شده است مقدار بر می داشتند
            _uow.DeleteFromQuery<MappingTemplate>(x =>
                        x.TreeId == treeId && x.PeriodId == periodId && nodeIdList.Contains(x.NodeId));
            // Templates that used a removed node as their substitute are kept, but their
            // SubstituteNodeId is reset to 0.
            _uow.UpdateFromQuery<MappingTemplate>(x =>
                        x.TreeId == treeId && x.PeriodId == periodId && nodeIdList.Contains(x.SubstituteNodeId),
                        x => new MappingTemplate() { SubstituteNodeId = 0 });
        }


        public void CopyPeriodMappingTemplate(int sourcePeriodId, int destinationPeriodId, List<int> excludedNodes)
        {
            // The copy is done by a stored procedure, which receives the excluded node ids
            // together with both period ids.
            _uow.CallProcedure(SqlStoreProcedures.SpCopyPeriodMappingTemplate,
                       new SpPeriodCopyExcludeNodeIdInput(sourcePeriodId, destinationPeriodId, excludedNodes));
        }

        /// <summary>
        /// A null return means no mapping result references the balance sheet. An error code means
        /// the sheet is in use.
        /// </summary>
        public ErrorMessage CheckBalancesheetEffected(int balanceSheetId)
        {
            if (mappingResults.Any(x => x.BalancSheetId == balanceSheetId))
                return new ErrorMessage() { Code = ErrorCodes.BalanceSheetCantBeDeleted };

            return null;
        }

        public bool IsAnyMappingOnTreeBranch(int periodId, int treeId, List<int> nodeIdList)
        {
            // The list is replaced with the ids returned by the tree service for these nodes, and
            // the filters below use those ids.
            nodeIdList = treeService.GetNodesDescendentIdList(nodeIdList, periodId, false);
            var branchMappings = mappings.Include(x => x.MappingCodes).Where(x =>
                    x.TreeId == treeId && x.PeriodId == periodId && nodeIdList.Contains(x.NodeId));
            // A mapping that exists on the branch but has no codes still counts as false.
            if (!branchMappings.Any())
                return false;

            return branchMappings.SelectMany(x => x.MappingCodes).Any();
        }

        public List<string> GetMappingOnTreeBranch(int periodId, int treeId, List<int> nodeIdList)
        {
            nodeIdList = treeService.GetNodesDescendentIdList(nodeIdList, periodId, false);
            var branchMappings = mappings.Include(x => x.MappingCodes).Where(x =>
                    x.TreeId == treeId && x.PeriodId == periodId && nodeIdList.Contains(x.NodeId));

            // Codes from every mapping on the branch are returned flat, and duplicates are kept.
            return branchMappings.SelectMany(x => x.MappingCodes).Select(x => x.BalanceDataCode).ToList();
        }

        /// <summary>
        /// Returns true when any mapping result exists for the period.
        /// </summary>
        public bool HasEffectedFile(int periodId) => mappingResults.Any(x => x.PeriodId == periodId);
    }
}
