using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.FileStorage;
using Domino.Utility;
using Domino.ViewModels;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelDataReader;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class NodeService : INodeService
    {
        #region Recalculate Formula

        public async Task<RecalculationModel> GetRecalculationModelAsync(List<KeyValuePair<int, int>> nodesAndParents,
            int periodId, int referencePeriodId, int companyId, CompanyType companyType, int treeId)
        {
            var model = new RecalculationModel();

            model.FinalTree = await WorkContext.CacheManager.Adjustment.GetFinalTreeAsync(periodId, companyType, companyId);

            var payload = await WorkContext.MongoStore.GetPayloadDocumentByTreeIdAsync(treeId, periodId, companyType,
                new List<string>() { "_id", "TargetCompanyId" });
            var parentsFormulaKeys = await GetFormulaKeysAsync(payload.TargetCompany, nodesAndParents.Select(c => c.Value).ToList());
            var graph = BuildGraph(model.FinalTree.ToList(), nodesAndParents, companyType);
            model.AllFormulaKeys = graph.GetNodeKeys();
            if (!payload.CompanyReferenceDataCollected)
            {
                return model;
            }
            var periodFormulaKeys = await WorkContext.CacheManager.Adjustment.FinalKeyDictionaryAsync(periodId, companyType, companyId);
            var referenceFormulaKeys = await WorkContext.CacheManager.Adjustment.FinalKeyDictionaryAsync(referencePeriodId, companyType, companyId);
            foreach (var key in parentsFormulaKeys)
            {
                periodFormulaKeys[key] = null;
                referenceFormulaKeys[key] = null;
            }

            var excludingKeys = new HashSet<string>();
            var forcedExcludingKeys = new HashSet<string>();
            foreach (var model1 in model.FinalTree)
            {
                var childNumberKey = companyType != CompanyType.Country ? model1.Node.Code + "-N" :
                    $"{model1.Node.Code}-{model1.Node.TargetCompany}-{FormulaValueSource.FinalValue}";

                if (!referenceFormulaKeys.ContainsKey(childNumberKey))
                {
                    excludingKeys.Add(childNumberKey);
                    continue;
                }
                if ((referenceFormulaKeys[childNumberKey] == null || referenceFormulaKeys[childNumberKey].Contains("?")
                    || (companyType == CompanyType.Country && FormulaHelper.ReferencesOutsideCompany(model1.Node.TargetCompany, referenceFormulaKeys[childNumberKey])))
                    &&
                   (periodFormulaKeys[childNumberKey] == null || periodFormulaKeys[childNumberKey].Contains("?")
                    || (companyType == CompanyType.Country && FormulaHelper.ReferencesOutsideCompany(model1.Node.TargetCompany, periodFormulaKeys[childNumberKey]))))
                {
                    forcedExcludingKeys.Add(childNumberKey);
                }
            }

            model.ExcludingFormulaKeys = excludingKeys;
            model.ForceExcludingFormulaKeys = forcedExcludingKeys;
            var rootNode = graph.GetNode(CompanyResourceParser.ReplaceNode(companyType == CompanyType.Country ? AppSettings.Instance.CountryRoot : AppSettings.Instance.CompanyRoot));
            model.TopologicalSort(rootNode);

            return model;
        }

        private async Task<List<string>> GetFormulaKeysAsync(string treeId, int periodId, int companyId, CompanyType companyType)
        {
            var formulaKeys = new List<string>();
            if (companyType != CompanyType.Country)
            {
                var nodes = (await WorkContext.CacheManager.Node.FetchAllNodesAsync(nodeId: 0, periodId: periodId, treeId: treeId, companyId: companyId, payloadFieldNames: new List<string> { "Id" })).DistinctBy(t => t.Id).ToList();
                formulaKeys.AddRange(nodes.Select(t => t.Id + "-N"));
                formulaKeys.AddRange(nodes.Select(t => t.Id + "-N" + "-P"));
            }
            else
            {
                var nodes = (await WorkContext.CacheManager.Node.FetchAllNodesAsync(nodeId: 0, periodId: periodId, treeId: treeId, companyId: companyId, payloadFieldNames: new List<string> { "Id" })).DistinctBy(t => t.Id).ToList();
                var countryCompany = await WorkContext.CacheManager.Company.GetCountryCompanyPayloadAsync(treeId: treeId, periodId: periodId, payloadFieldNames: new List<string> { "Id" });
                formulaKeys.AddRange(nodes.Select(t => t.Id + "-N" + "-" + countryCompany.Id + "-" + FormulaValueSource.FinalValue));
                formulaKeys.AddRange(nodes.Select(t => t.Id + "-N" + "-P" + "-" + countryCompany.Id + "-" + FormulaValueSource.FinalValue));
            }
            return formulaKeys.ToList();
        }
        private async Task<List<string>> GetFormulaKeysAsync(Company targetCompany, List<int> targetNodes)
        {
            var formulaKeys = new List<string>();

            var nodes = targetNodes;
            if (targetCompany.CompanyType != "Country")
            {
                formulaKeys.AddRange(nodes.Select(t => t + "-N"));
                formulaKeys.AddRange(nodes.Select(t => t + "-N" + "-P"));
            }
            else
            {
                await WorkContext.CacheManager.Company.GetCountryCompanyPayloadAsync(treeId: targetCompany.TreeId,
                   periodId: targetCompany.PeriodId, payloadFieldNames: new List<string> { "Id" });
                formulaKeys.AddRange(nodes.Select(t => t + "-N" + "-" + targetCompany.Id + "-" + FormulaValueSource.FinalValue));
                formulaKeys.AddRange(nodes.Select(t => t + "-N" + "-P" + "-" + targetCompany.Id + "-" + FormulaValueSource.FinalValue));
            }
            return formulaKeys.ToList();
        }
        public async Task<List<string>> BuildFormulaKeys(int periodId, int companyId, CompanyType companyType, List<int> nodeIdList)
        {
            var nodes = (from idItem in nodeIdList
                         select new { Id = idItem }).ToList();

            var childFormulaKeys = nodes.Select(t => $"{t.Id}-N").ToList<String>();

            if (companyType == CompanyType.Country)
            {
                childFormulaKeys = childFormulaKeys.Select(t => $"{t}-{companyId}-{FormulaValueSource.FinalValue}").ToList();
            }
            else
            {
                var percentFormulaKeys = nodes.Select(t => $"{t.Id}-N-P").ToList<String>();
                childFormulaKeys.AddRange(percentFormulaKeys);
            }
            return childFormulaKeys;
        }

        public async Task CompleteRecalculationModelByVarianceItem(RecalculationModel model, AdjustmentItem varianceItem,
            List<AdjustmentItem> siblings, List<AdjustmentItemViewModel> updatedSiblings,
            bool? toDeleteFormula = null)
        {
            if (updatedSiblings == null || updatedSiblings.Count == 0)
            {
                return;
            }

            var virtualNodeId = WorkContext.AppSettings.VirtualNodeId;
            var node = await WorkContext.CacheManager.Node.GetNodeAsync(nodeId: varianceItem.NodeId, periodId: varianceItem.PeriodId, treeId: varianceItem.TreeId, companyId: varianceItem.CompanyId);
            var tempVarianceItem = new AdjustmentItemAddModel(varianceItem);

            foreach (var item in siblings.Where(c => c.Id == 0)) //if item's id is 0 it's just added item
            {
                tempVarianceItem.Id = item.Id;
                tempVarianceItem.ClientId = item.ClientId;
                model.FormulasToAdd.Add(await BuildNodeFormulaModelFromVarianceAdjustmentItem(tempVarianceItem, siblings.Except(new List<AdjustmentItem>() { item }).Select(c => new AdjustmentItemViewModel(c)).ToList())); //finally we add origianl sibling with new target company to variance item (in this case),
                model.NewlyAddedAdjustmentIdList.Add(item.ClientId);
            }

            string refDataNodeIdLowerCase = virtualNodeId.ToLower();

            foreach (var item in updatedSiblings)
            {
                var originalNodeFormulaModel = model.FormulasToAdd.FirstOrDefault(c => c.TargetNode.ToString().ToLower() == refDataNodeIdLowerCase
                    && c.TargetCompany == tempVarianceItem.CompanyId && c.ItemId == item.Id);

                if (originalNodeFormulaModel != null)
                {
                    model.FormulasToDelete.Add(new NodeFormulaModel()
                    {
                        TargetNode = model.NodeIdDictionary[refDataNodeIdLowerCase].Id,
                        TargetCompany = node.TargetCompanyId,
                        FormulaType = originalNodeFormulaModel.FormulaType,
                        ItemId = item.Id
                    });
                }
            }

            foreach (var item in updatedSiblings)
            {
                string siblingAttribute = item.BaseFormula + item.LeftSidePhrase + item.RightSidePhrase + item.IfTrueFormula + item.IfFalseFormula;
                bool reCalculate = !toDeleteFormula.HasValue || toDeleteFormula == false; //In case toDeleteFormula is unspecified or set to false we'll recalculate the formulas
                //In case in updatedSilings which are equal to item collection we have an item with blank formulas we send ToDeleteFormula=true in our request;
                if (model.ConditionalVarianceItemIds.Contains(item.Id) || model.NonConditionalVarianceItemIds.Contains(item.Id) || !reCalculate)
                {
                    model.DeletedVarianceItemIds.Add(item.Id);
                }
                else if (reCalculate && string.IsNullOrWhiteSpace(siblingAttribute)
                    && (!string.IsNullOrWhiteSpace(varianceItem.BaseFormula) ||
                    !string.IsNullOrWhiteSpace(varianceItem.LeftSidePhrase) ||
                    !string.IsNullOrWhiteSpace(varianceItem.RightSidePhrase) ||
                    !string.IsNullOrWhiteSpace(varianceItem.IfTrueFormula) ||
                    !string.IsNullOrWhiteSpace(varianceItem.IfFalseFormula)))//Here we don't deleted child item but variance item has formula
                {
                    model.DeletedVarianceItemIds.Add(item.Id);

                    Adjustment adjustment = await WorkContext.CacheManager.Adjustment.FindAsync(varianceItem.AdjustmentId);
                    if (adjustment != null)
                    {
                        model.DeleteFormulaCandidateAdjustments.Add(adjustment);
                    }
                }
            }
        }

        public async Task CompleteRecalculationModelByVarianceItem(RecalculationModel model, List<Adjustment> adjustments,
            List<AdjustmentItem> siblings, List<AdjustmentItem> updatedItems, bool toDeleteFormula)
        {
            if (siblings != null && siblings.Count > 0)
            {
                var virtualNodeId = WorkContext.AppSettings.VirtualNodeId;

                var varianceItem = adjustments.First().Items.First();

                var node = await WorkContext.CacheManager.Node.GetNodeAsync(nodeId: varianceItem.NodeId, periodId: varianceItem.PeriodId, treeId: varianceItem.TreeId, companyId: varianceItem.CompanyId);
                var tempVarianceItem = new AdjustmentItemAddModel(varianceItem);

                varianceItem.BaseFormula = varianceItem.RightSidePhrase = varianceItem.BaseFormula = varianceItem.LeftSidePhrase =
                 varianceItem.IfTrueFormula = varianceItem.IfFalseFormula = "";

                foreach (var item in siblings.Where(c => c.Id == 0))
                {
                    tempVarianceItem.Id = item.Id;
                    tempVarianceItem.ClientId = item.ClientId;
                    model.FormulasToAdd.Add(await BuildNodeFormulaModelFromVarianceAdjustmentItem(tempVarianceItem, siblings.Except(new List<AdjustmentItem>() { item }).Select(c => new AdjustmentItemViewModel(c)).ToList())); //finally we add origianl sibling with new target company to variance item (in this case),
                    model.NewlyAddedAdjustmentIdList.Add(item.ClientId);
                }

                string refDataNodeIdLowerCase = virtualNodeId.ToLower();

                foreach (var item in updatedItems)
                {
                    var originalNodeFormulaModel = model.FormulasToAdd.FirstOrDefault(c => c.TargetNode.ToString().ToLower() == refDataNodeIdLowerCase
                    && c.TargetCompany == tempVarianceItem.CompanyId && c.ItemId == item.Id);

                    if (originalNodeFormulaModel != null)
                    {
                        model.FormulasToDelete.Add(new NodeFormulaModel()
                        {
                            TargetNode = model.NodeIdDictionary[refDataNodeIdLowerCase].Id,
                            TargetCompany = node.TargetCompanyId,
                            FormulaType = originalNodeFormulaModel.FormulaType,
                            ItemId = item.Id
                        });
                    }
                }

                bool reCalculateFormulas = !toDeleteFormula; //In case toDeleteFormula is set to false we'll recalculate the formulas
                foreach (var item in updatedItems)
                {
                    string siblingAttribute = item.BaseFormula + item.LeftSidePhrase + item.RightSidePhrase + item.IfTrueFormula + item.IfFalseFormula;
                    if (model.ConditionalVarianceItemIds.Contains(item.Id) || model.NonConditionalVarianceItemIds.Contains(item.Id) || !reCalculateFormulas)
                    {
                        model.DeletedVarianceItemIds.Add(item.Id);
                    }
                    else if (reCalculateFormulas && string.IsNullOrWhiteSpace(siblingAttribute) && (
                     !string.IsNullOrWhiteSpace(varianceItem.BaseFormula) ||
                      !string.IsNullOrWhiteSpace(varianceItem.LeftSidePhrase) ||
                       !string.IsNullOrWhiteSpace(varianceItem.RightSidePhrase) ||
                        !string.IsNullOrWhiteSpace(varianceItem.IfTrueFormula) ||
                         !string.IsNullOrWhiteSpace(varianceItem.IfFalseFormula)
                         ))
                    {
                        model.DeletedVarianceItemIds.Add(item.Id);
                        model.DeleteFormulaCandidateAdjustments.AddRange(adjustments);
                    }
                }
            }
        }

        private void UpdateRecalculationModel(RecalculationModel model,
            NodeUpdateModel requestModel, NodeViewModel node, CompanyType companyType, int targetCompanyId, int payload)
        {
            var formulaKey = companyType != CompanyType.Country ? (node == null ? requestModel.Code : node.Code) ?? string.Empty :
                 $"{(node == null ? requestModel.Code : node.Code)}-{targetCompanyId}-{FormulaValueSource.FinalValue}";

            if (requestModel.ModificationTypes.Contains(ModificationType.Added) || requestModel.ModificationTypes.Contains(ModificationType.Deleted) ||
                requestModel.ModificationTypes.Contains(ModificationType.Moved) || requestModel.ModificationTypes.Contains(ModificationType.AddedDeleted))
            {
                model.FinalModifiedKeys.Add(formulaKey);
                var treeRecalculationModel = model.TreeRecalculationModels.FirstOrDefault(c => c.PayloadId == payload);
                if (treeRecalculationModel != null)
                {
                    treeRecalculationModel.ModifiedNodes.Add(requestModel.Id);
                }
            }

            if (requestModel.ModificationTypes.Contains(ModificationType.Moved))
            {
                if (node != null)
                {
                    model.FormulasToDelete.Add(CreateNodeFormulaModel(node.Id, targetCompanyId, node.Formula));
                }
                model.FormulasToAdd.Add(CreateNodeFormulaModel(requestModel.Id, targetCompanyId, requestModel.Formula));
            }
        }

        private NodeFormulaModel CreateNodeFormulaModel(int targetNodeId, int targetcompanyId, string formula)
        {
            return new NodeFormulaModel
            {
                FormulaType = FormulaType.NodeFormula,
                Formula = formula,
                ItemId = 0,
                TargetCompany = targetcompanyId,
                TargetNode = targetNodeId
            };
        }


        //determine direct target nodes from direct sibling (where it is not conditional)

        public async Task<NodeFormulaModel> BuildNodeFormulaModelFromVarianceAdjustmentItem(AdjustmentItemAddModel adjustmentItem,
                                                                                    List<AdjustmentItemViewModel> effectiveSiblings)
        {
            List<NodeFormulaModel> nodeFormulaModelList = BuildNodeFormulaModels(adjustmentItem);

            if (adjustmentItem.CompanyId == effectiveSiblings.First().CompanyId)
            {
                return nodeFormulaModelList.FirstOrDefault();
            }

            var formulaReferenceKeys = new List<String>();
            formulaReferenceKeys.AddRange((await BuildNodeFormulaModelsFromItem(adjustmentItem.BaseFormula)).Select(c => c.TargetNode.ToString() + "-" + c.TargetCompany.ToString()));
            formulaReferenceKeys.AddRange((await BuildNodeFormulaModelsFromItem(adjustmentItem.LeftSidePhrase)).Select(c => c.TargetNode.ToString() + "-" + c.TargetCompany.ToString()));
            formulaReferenceKeys.AddRange((await BuildNodeFormulaModelsFromItem(adjustmentItem.RightSidePhrase)).Select(c => c.TargetNode.ToString() + "-" + c.TargetCompany.ToString()));
            formulaReferenceKeys.AddRange((await BuildNodeFormulaModelsFromItem(adjustmentItem.IfTrueFormula)).Select(c => c.TargetNode.ToString() + "-" + c.TargetCompany.ToString()));
            formulaReferenceKeys.AddRange((await BuildNodeFormulaModelsFromItem(adjustmentItem.IfFalseFormula)).Select(c => c.TargetNode.ToString() + "-" + c.TargetCompany.ToString()));

            formulaReferenceKeys = formulaReferenceKeys.Distinct().ToList();

            var forceUpdateKeys = new List<NodeFormulaModel>();

            foreach (var item in effectiveSiblings.Where(c => formulaReferenceKeys.Contains(c.NodeId.ToString() + "-" + c.CompanyId.ToString())))
            {
                forceUpdateKeys.Add(await BuildNodeFormulaModelFromVarianceAdjustmentItem(item, effectiveSiblings.Where(t => t != item).ToList()));
            }

            forceUpdateKeys = forceUpdateKeys.Where(c => c != null).ToList();

            if (forceUpdateKeys.Any())
            {
                return forceUpdateKeys.FirstOrDefault();
            }
            else if (
                    (!string.IsNullOrWhiteSpace(adjustmentItem.BaseFormula)) ||
                    (!string.IsNullOrWhiteSpace(adjustmentItem.LeftSidePhrase)
                    || !string.IsNullOrWhiteSpace(adjustmentItem.RightSidePhrase)) &&
                    (!string.IsNullOrWhiteSpace(adjustmentItem.IfTrueFormula)
                    || !string.IsNullOrWhiteSpace(adjustmentItem.IfFalseFormula))
                )
            {
                return nodeFormulaModelList.FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        private string FormatNodeKey(int id)
        {
            return string.Format(StringFormat.StringInModel, FormulaSuffixes.Number, id);
        }

        private string FormatCompanyKey(int id)
        {
            return string.Format(StringFormat.StringInModel, FormulaSuffixes.Percent, id);
        }

        private string FormatPeriodKey(int id)
        {
            return string.Format(StringFormat.StringInModel, FormulaSuffixes.Target, id);
        }

        private string FormatItemKey(int id)
        {
            return string.Format(StringFormat.StringInModel, FormulaSuffixes.Adjustment, id);
        }

        private string FormatValueKey(int id)
        {
            return string.Format(StringFormat.StringInModel, FormulaSuffixes.Actual, id);
        }

        private List<NodeFormulaModel> BuildNodeFormulaModels(AdjustmentItemAddModel adjustmentItem)
        {
            var nodeFormulaModelList = new List<NodeFormulaModel>();

            if (adjustmentItem.IsConditional != true)
            {
                if (!string.IsNullOrWhiteSpace(adjustmentItem.BaseFormula) && (adjustmentItem.BaseFormula.Contains(CommonLiteral.Percent) || adjustmentItem.BaseFormula.Contains(CommonLiteral.Number)))
                {
                    nodeFormulaModelList.Add(new NodeFormulaModel()
                    {
                        FormulaType = FormulaType.AdjustmentItemFormula,
                        Formula = adjustmentItem.BaseFormula,
                        ItemId = adjustmentItem.Id,
                        TargetCompany = adjustmentItem.CompanyId ?? adjustmentItem.CreatedByCategoryId,
                        TargetNode = adjustmentItem.NodeId
                    });
                }
            }
            else
            {
                if(!string.IsNullOrWhiteSpace(adjustmentItem.LeftSidePhrase))
                {
                    if(adjustmentItem.LeftSidePhrase.Contains(CommonLiteral.Percent) || (adjustmentItem.LeftSidePhrase.Contains(CommonLiteral.Number)))
                    {
                        nodeFormulaModelList.Add(new NodeFormulaModel()
                        {
                            FormulaType = FormulaType.AdjustmentItemFormula,
                            Formula = adjustmentItem.LeftSidePhrase,
                            ItemId = adjustmentItem.Id,
                            TargetCompany = adjustmentItem.CompanyId ?? adjustmentItem.CreatedByCategoryId,
                            TargetNode = adjustmentItem.NodeId
                        });
                    }
                }

                if (!string.IsNullOrWhiteSpace(adjustmentItem.RightSidePhrase))
                {
                    if(adjustmentItem.RightSidePhrase.Contains(CommonLiteral.Percent) || adjustmentItem.RightSidePhrase.Contains(CommonLiteral.Number))
                    {
                        nodeFormulaModelList.Add(new NodeFormulaModel()
                        {
                            FormulaType = FormulaType.AdjustmentItemFormula,
                            Formula = adjustmentItem.RightSidePhrase,
                            ItemId = adjustmentItem.Id,

                            TargetCompany = adjustmentItem.CompanyId ?? adjustmentItem.CreatedByCategoryId,
                            TargetNode = adjustmentItem.NodeId
                        });
                    }
                }

                if (!string.IsNullOrWhiteSpace(adjustmentItem.IfTrueFormula))
                {
                    if(adjustmentItem.IfTrueFormula.Contains(CommonLiteral.Percent) || adjustmentItem.IfTrueFormula.Contains(CommonLiteral.Number))
                    {
                        nodeFormulaModelList.Add(new NodeFormulaModel()
                        {
                            FormulaType = FormulaType.AdjustmentItemFormula,
                            Formula = adjustmentItem.IfTrueFormula,
                            ItemId = adjustmentItem.Id,
                            TargetCompany = adjustmentItem.CompanyId ?? adjustmentItem.CreatedByCategoryId,
                            TargetNode = adjustmentItem.NodeId
                        });
                    }
                }

                if (!string.IsNullOrWhiteSpace(adjustmentItem.IfFalseFormula))
                {
                    if(adjustmentItem.IfFalseFormula.Contains(CommonLiteral.Percent) || adjustmentItem.IfFalseFormula.Contains(CommonLiteral.Number))
                    {
                        nodeFormulaModelList.Add(new NodeFormulaModel()
                        {
                            FormulaType = FormulaType.AdjustmentItemFormula,
                            Formula = adjustmentItem.IfFalseFormula,
                            ItemId = adjustmentItem.Id,
                            TargetCompany = adjustmentItem.CompanyId ?? adjustmentItem.CreatedByCategoryId,
                            TargetNode = adjustmentItem.NodeId
                        });
                    }
                }
            }
            return nodeFormulaModelList;

        }

        private void CollectAllPaths(Graph<NodeFormulaModel> graph, List<KeyValuePair<string, string>> edges)
        {
            foreach (var edge in edges)
            {
                if (graph.GetNode(edge.Key) != null)
                {
                    graph.DeleteDirectedEdge(edge.Key, edge.Value);
                }
            }
        }

        private ErrorMessage CreateErrorMessage(NodeViewModel node, string code, NodeViewModel relatedNode, NodeFormulaModel formula)
        {
            string nodeName = (node.DisplayName ?? node.Name) + StringLookup.a(-737418424) + (node.DisplayCode ?? node.Code) + StringLookup.a(-737412022);
            var errorMessage = new ErrorMessage() { Code = code, PropertyName = StringLookup.a(-737412058) };
            errorMessage.KeyValues.Add(new KeyValuePair() { Key = StringLookup.a(-737412056), Value = nodeName });
            errorMessage.KeyValues.Add(new KeyValuePair()
            {
                Key = StringLookup.a(-737411896),
                Value = (node.Id == 0 ? node.ClientId : node.Id.ToString()) ?? string.Empty
            });

            if (formula != null)
            {
                string formulaDescription = formula.FormulaType == FormulaType.NodeFormula
                    ? string.Format(StringLookup.a(-737422637), formula.TargetNode, formula.Formula)
                    : string.Format(StringLookup.a(-737411326), formula.ItemId);
                errorMessage.KeyValues.Add(new KeyValuePair() { Key = StringLookup.a(-737417272), Value = formulaDescription });
            }

            if (relatedNode == null)
            {
                return errorMessage;
            }

            string relatedNodeName = (relatedNode.DisplayName ?? relatedNode.Name) + StringLookup.a(-737418424) + (relatedNode.DisplayCode ?? relatedNode.Code) + StringLookup.a(-737412022);
            errorMessage.KeyValues.Add(new KeyValuePair() { Key = StringLookup.a(-737422619), Value = relatedNodeName });
            return errorMessage;
        }

        private Graph<NodeFormulaModel> BuildFormulaGraph(List<NodeViewModel> nodes, List<NodeFormulaModel> formulas, CompanyType companyType, int targetCompanyId)
        {
            var graph = new Graph<NodeFormulaModel>();

            foreach (var formula in formulas)
            {
                if (companyType == CompanyType.Country && formula.FormulaType != FormulaType.ValueFormula
                    && !CollectionHelpers.HasItems(formula.NodesInFormula(companyType)) && !CollectionHelpers.HasItems(formula.PercentsInFormulas()))
                {
                    continue;
                }
                if (companyType == CompanyType.Group && formula.FormulaType != FormulaType.ValueFormula
                    && !CollectionHelpers.HasItems(formula.NodesInFormula(companyType)))
                {
                    continue;
                }

                var node = nodes.FirstOrDefault(c => c.Id == formula.TargetNode);
                if (node == null)
                {
                    continue;
                }

                var key = companyType != CompanyType.Country ? node.Code ?? string.Empty :
                    $"{node.Code}-{formula.TargetCompany}-{FormulaValueSource.FinalValue}";

                var graphNode = graph.GetNode(key);
                if (graphNode == null)
                {
                    graphNode = new GraphNode<NodeFormulaModel>(key, formula);
                    graph.AddNode(graphNode);
                }
                else
                {
                    graphNode.UpdateData(formula);
                }

                foreach (var nodeKey in formula.NodesInFormula(companyType))
                {
                    TryAddNodeEdge(nodes, formulas, companyType, graph, nodeKey, graphNode, new List<NodeViewModel>());
                }

                if (companyType == CompanyType.Country)
                {
                    foreach (var percentKey in formula.PercentsInFormulas())
                    {
                        AddEdgeFromKey(graph, percentKey, graphNode);
                    }
                    if (formula.TargetCompany != targetCompanyId)
                    {
                        var companyKey = $"{node.Code}-{targetCompanyId}-{FormulaValueSource.FinalValue}";
                        AddDependencyEdge(graph, companyKey, graphNode);
                    }
                }

                if (node.ParentId != node.RootId)
                {
                    TryLinkParentChain(nodes, formulas, companyType, node, formula, graph, graphNode, new List<NodeViewModel>());
                }
            }

            return graph;
        }

        private bool TryAddNodeEdge(List<NodeViewModel> nodes, List<NodeFormulaModel> formulas, CompanyType companyType,
            Graph<NodeFormulaModel> graph, string key, GraphNode<NodeFormulaModel> targetNode, List<NodeViewModel> additionalNodes)
        {
            var graphNode = graph.GetNode(key);
            if (graphNode == null)
            {
                int nodeId;
                if (companyType != CompanyType.Country)
                {
                    nodeId = nodes.FirstOrDefault(c => c.Code == key)?.Id ?? 0;
                }
                else
                {
                    nodeId = nodes.FirstOrDefault(c => c.Code == key.Split('-')[0])?.Id ?? 0;
                }

                if (nodeId == 0 && CollectionHelpers.HasItems(additionalNodes))
                {
                    if (companyType != CompanyType.Country)
                    {
                        nodeId = additionalNodes.FirstOrDefault(c => c.Code == key)?.Id ?? 0;
                    }
                    else
                    {
                        nodeId = additionalNodes.FirstOrDefault(c => c.Code == key.Split('-')[0])?.Id ?? 0;
                    }
                }

                var companyId = companyType == CompanyType.Country ? int.Parse(key.Split('-')[1]) : 0;
                var formula = formulas.FirstOrDefault(c => c.TargetNode == nodeId && c.TargetCompany == companyId)
                    ?? new NodeFormulaModel { TargetNode = nodeId, TargetCompany = companyId };

                graphNode = new GraphNode<NodeFormulaModel>(key, formula);
                graph.AddNode(graphNode);
            }

            if (graph.HasReversePath(graphNode, targetNode))
            {
                return false;
            }
            graph.AddDirectedEdge(graphNode, targetNode);

            var node = nodes.FirstOrDefault(c => c.Id == graphNode.GetData().TargetNode);
            if (node != null && node.ParentId != node.RootId
                && !TryLinkParentChain(nodes, formulas, companyType, node, graphNode.GetData(), graph, graphNode, additionalNodes))
            {
                return false;
            }
            return true;
        }

        private void AddEdgeFromKey(Graph<NodeFormulaModel> graph, string key, GraphNode<NodeFormulaModel> targetNode)
        {
            var graphNode = graph.GetNode(key);
            if (graphNode == null)
            {
                graphNode = new GraphNode<NodeFormulaModel>(key);
                graph.AddNode(graphNode);
            }
            graph.AddDirectedEdge(graphNode, targetNode);
        }

        private bool TryLinkParentChain(List<NodeViewModel> nodes, List<NodeFormulaModel> formulas, CompanyType companyType,
            NodeViewModel node, NodeFormulaModel formula, Graph<NodeFormulaModel> graph, GraphNode<NodeFormulaModel> graphNode,
            List<NodeViewModel> additionalNodes)
        {
            var parent = nodes.FirstOrDefault(c => c.Id == node.ParentId) ?? additionalNodes.FirstOrDefault(c => c.Id == node.ParentId);

            while (parent != null)
            {
                var key = companyType != CompanyType.Country ? parent.Code ?? string.Empty :
                    $"{parent.Code}-{formula.TargetCompany}-{FormulaValueSource.FinalValue}";

                var parentGraphNode = graph.GetNode(key);
                if (parentGraphNode == null)
                {
                    var parentId = parent.Id;
                    var companyId = companyType == CompanyType.Country ? formula.TargetCompany : 0;
                    var parentFormula = formulas.FirstOrDefault(c => c.TargetNode == parentId && c.TargetCompany == companyId)
                        ?? new NodeFormulaModel { TargetNode = parentId, TargetCompany = companyId };

                    parentGraphNode = new GraphNode<NodeFormulaModel>(key, parentFormula);
                    graph.AddNode(parentGraphNode);
                }

                if (graph.HasReversePath(graphNode, parentGraphNode))
                {
                    return false;
                }
                graph.AddDirectedEdge(graphNode, parentGraphNode);
                graphNode = parentGraphNode;

                if (parent.ParentId != parent.RootId)
                {
                    parent = nodes.FirstOrDefault(c => c.Id == parent.ParentId) ?? additionalNodes.FirstOrDefault(c => c.Id == parent.ParentId);
                }
                else
                {
                    parent = null;
                }
            }

            return true;
        }

        #endregion
    }
}
