using System;
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.AppConfig;
using Domino.CommonResource.Color;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.ExtensionMethods;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.ExcelProcess;
using Domino.FileIO;
using Domino.FileStorage;
using Domino.ServiceLayer.Common;
using Domino.Utility;
using Domino.ViewModels;
using MongoDB.Bson;
using Domino.Cache;
using Domino.DataLayer.Common;
using Domino.JWTAuth;
using Domino.Log.Common;
using Domino.Security.Algorithm;
using Domino.Security.AuthorizationModel;
using Domino.ServiceLayer.Utility.GenericInstanceSelection;
using Domino.ViewModels.ApiResult;
using Domino.Utility.GenericInstanceSelection;
using Domino.Utility.UserInfo;
using Loader = Domino.ViewModels.Loader;
using System.Collections.Generic;
using SelectItem = Domino.ViewModels.SelectItem;
using System.Linq;
using System.Threading.Tasks;
using ViewModels;
using Newtonsoft.Json;
using Domino.ServiceLayer.Common.HttpHelper;
using Domino.DataLayer.CRUDOperation;
using SalaryCalculator = Domino.ServiceLayer.Utility.NodeFormulaCalculationHelper.SalaryCalculator;
using CommentHtmlTagHelper = Domino.ServiceLayer.Utility.CommentHtmlTagHelper;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        private async Task<List<int>> GetAffectedIdsAsync(RecalculationModel model)
        {
            var allAdjustmentItems = adjustmentItemService.GetAdjustmentsItems(model.AdjustmentIdList);
            var adjustmentItemsWithFormula = allAdjustmentItems.Where(p => p.Formula != null).ToList();
            var adjustmentItemIds = adjustmentItemsWithFormula.Select(q => q.AdjustmentItemId).ToList();

            if (adjustmentItemsWithFormula.Any())
            {
                foreach (var adjustmentItem in adjustmentItemsWithFormula)
                {
                    var treeOfThisNode =
                        model.TreeRecalculationModels.FirstOrDefault(p => p.TreeId == adjustmentItem.TreeId);

                    var node = await nodeService
                        .GetNodeAsync(adjustmentItem.NodeId, adjustmentItem.PeriodId);

                    var requiredAdjustments = allAdjustmentItems.Where(p => p.TreeId == adjustmentItem.TreeId)
                        .ToList();
                    nodeService.RecalculateVarianceAdjustmentItem(adjustmentItem, requiredAdjustments, node);

                    model.FinalModifiedKeys.Add(adjustmentItem.CompanyId.HasValue
                        ? string.Format(Messages.NodeAdjustment, node.Code,
                            adjustmentItem.CompanyId.Value, FormulaValueSource.FinalValue)
                        : node.Code ?? string.Empty);
                    
                    if (treeOfThisNode.TreeType == TreeType.Var)
                    {
                        treeOfThisNode.ModifiedNodes.Add(adjustmentItem.NodeId);
                    }
                    else if (model.CompanyType == CompanyType.Main)
                    {
                        treeOfThisNode.GroupNodeUpdates.Add(new SpGroupNodeUpdate
                        {
                            CompanyId = adjustmentItem.CompanyId.Value,
                            NodeId = adjustmentItem.NodeId
                        });
                    }
                    else
                    {
                        treeOfThisNode.CompanyNodeUpdates.Add(new SpCompanyNodeUpdate
                        {
                            SheetId = adjustmentItem.BalanceSheetId.Value,
                            NodeId = adjustmentItem.NodeId
                        });
                    }
                }

                await unitOfWork.BulkCommitAsync();
            }

            return adjustmentItemIds;
        }
        
        private async Task<Tuple<List<MappingResultMessage>, List<SpCompanyNodeUpdate>>> ProcessMappingResultAsync(
            int treeId, MappingResultProcessModel model, MappingResultItems items)
        {
            var messageList = new List<MappingResultMessage>();

            var effectedTree = model.List.FirstOrDefault(p => p.TreeId == treeId);

            var req = new MappingResultRequirements
            {
                CreatedByCategoryId = model.CompanyId,
                CreatedByUserId = model.UserId,
                PeriodId = model.PeriodId,
                CompanyType = CompanyType.Consolidated,
                Tree = items.Trees.FirstOrDefault(p => p.Value == treeId),
                EffectedSheetsBefore = mappingService.CountEffectedFilesForTree(effectedTree.TreeId,
                    model.PeriodId)
            };
            
            if (effectedTree.NonMappedFiles != null && effectedTree.NonMappedFiles.Any())
            {
                var nonMappedProcess =
                    CheckMappingEffects(effectedTree, req, items.Sheets);
                messageList.AddRange(nonMappedProcess.Item1);
                req.RemovedSheets.AddRange(nonMappedProcess.Item2);
            }

            if (effectedTree.MappedFiles != null && effectedTree.MappedFiles.Any())
            {
                var mappedProcess = await ApplyMappingResultsAsync(effectedTree, req, items.Sheets);
                messageList.AddRange(mappedProcess.Item1);
                req.AddedSheets.AddRange(mappedProcess.Item2);
            }

            if (req.AddedSheets.Any())
            {
                foreach (var addSheetId in req.AddedSheets)
                {
                    var sheetName = items.Sheets.FirstOrDefault(p => p.Value == addSheetId)?.Text;

                    model.NameList.Add(req.Tree.Text + "-" + sheetName);
                }
            }

            if (req.RemovedSheets.Any())
            {
                foreach (var removedSheet in req.RemovedSheets)
                {
                    var sheetName = items.Sheets.FirstOrDefault(p => p.Value == removedSheet)?.Text;

                    model.NameList.Add(req.Tree.Text + "-" + sheetName);
                }
            }

            req.EffectedSheetsAfter = mappingService.CountEffectedFilesForTree(effectedTree.TreeId,
                req.PeriodId);

            var companyNodeUpdates = await BuildCompanyNodeUpdatesAsync(req);

            return new Tuple<List<MappingResultMessage>, List<SpCompanyNodeUpdate>>(messageList, companyNodeUpdates);
        }
    }
}
