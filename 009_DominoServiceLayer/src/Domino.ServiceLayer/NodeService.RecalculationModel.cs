/*
 * Turns node and adjustment-item edits into a RecalculationModel: the keys of formulas that
 * changed, the trees and nodes touched, and the formulas to delete and re-add. It also builds a
 * dependency graph over node formulas, with edges from each referenced value to the formula that
 * uses it and from each child node to its ancestors. GetRecalculationModelAsync seeds a model,
 * CompleteRecalculationModelByVarianceItem and UpdateRecalculationModel add formulas and keys to
 * it, and BuildFormulaGraph with its helpers builds the graph. For Country companies every key
 * also carries a company id and the FinalValue source; for other company types a key is just the
 * node id or code.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.FileStorage;
using Domino.Utility;
using Domino.Utility.Extensions;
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

        /// <summary>
        /// Seeds a model for one tree with all three flags on. The keys of nodesAndParents become
        /// the tree's modified nodes, and the formula keys of the distinct parents become
        /// FinalModifiedKeys. For example, with pairs (5,2) and (6,2) for a non-Country company,
        /// ModifiedNodes is [5,6] and FinalModifiedKeys is ["2-N","2-N-P"]. For a Country company
        /// with companyId 7 the keys are "2-N-7-FinalValue" and "2-N-P-7-FinalValue".
        /// </summary>
        public async Task<RecalculationModel> GetRecalculationModelAsync(List<KeyValuePair<int, int>> nodesAndParents,
            int periodId, int referencePeriodId, int companyId, CompanyType companyType, int treeId)
        {
            var model = new RecalculationModel
            {
                PeriodId = periodId,
                ReferencePeriod = referencePeriodId,
                CompanyId = companyId,
                CompanyType = companyType,
                ShouldCheckForLoop = true,
                ShouldUpdateGraph = true,
                ShouldGetCalculationStepBefore = true
            };

            // The tree type comes from the tree row that matches both the id and the period. When
            // no row matches, FirstOrDefault leaves the TreeType default.
            var treeRecalculation = new TreeRecalculationModel
            {
                TreeId = treeId,
                TreeType = treeSet.Where(t => t.Id == treeId && t.PeriodId == periodId).Select(t => t.TreeType).FirstOrDefault()
            };
            treeRecalculation.ModifiedNodes.AddRange(nodesAndParents.Select(c => c.Key).Distinct());
            model.TreeRecalculationModels.Add(treeRecalculation);

            // Parent ids are deduplicated first, so two children that share a parent add that
            // parent's keys only once.
            var parentsFormulaKeys = await GetFormulaKeysAsync(companyId, companyType, nodesAndParents.Select(c => c.Value).Distinct().ToList());
            model.FinalModifiedKeys.AddRange(parentsFormulaKeys);

            return model;
        }

        /// <summary>
        /// Builds the same key shapes as the overload below, but for every node of the period whose
        /// RootId, as a string, equals treeId. Nodes are deduplicated by Id before the keys are
        /// made.
        /// </summary>
        private async Task<List<string>> GetFormulaKeysAsync(string treeId, int periodId, int companyId, CompanyType companyType)
        {
            var formulaKeys = new List<string>();
            if (companyType != CompanyType.Country)
            {
                var nodes = (await GetAllNodesOfPeriodAsync(periodId)).Where(t => t.RootId.ToString() == treeId).DistinctBy(t => t.Id).ToList();
                formulaKeys.AddRange(nodes.Select(t => t.Id + "-N"));
                formulaKeys.AddRange(nodes.Select(t => t.Id + "-N" + "-P"));
            }
            else
            {
                var nodes = (await GetAllNodesOfPeriodAsync(periodId)).Where(t => t.RootId.ToString() == treeId).DistinctBy(t => t.Id).ToList();
                formulaKeys.AddRange(nodes.Select(t => t.Id + "-N" + "-" + companyId + "-" + FormulaValueSource.FinalValue));
                formulaKeys.AddRange(nodes.Select(t => t.Id + "-N" + "-P" + "-" + companyId + "-" + FormulaValueSource.FinalValue));
            }
            return formulaKeys.ToList();
        }
        /// <summary>
        /// For every node id it yields a number key and a percent key ("-N" and "-N-P"). For
        /// Country companies both keys also get "-{targetCompanyId}-FinalValue" appended. All
        /// number keys come first, then all percent keys. The method awaits nothing.
        /// </summary>
        private async Task<List<string>> GetFormulaKeysAsync(int targetCompanyId, CompanyType companyType, List<int> targetNodes)
        {
            var formulaKeys = new List<string>();

            var nodes = targetNodes;
            if (companyType != CompanyType.Country)
            {
                formulaKeys.AddRange(nodes.Select(t => t + "-N"));
                formulaKeys.AddRange(nodes.Select(t => t + "-N" + "-P"));
            }
            else
            {
                formulaKeys.AddRange(nodes.Select(t => t + "-N" + "-" + targetCompanyId + "-" + FormulaValueSource.FinalValue));
                formulaKeys.AddRange(nodes.Select(t => t + "-N" + "-P" + "-" + targetCompanyId + "-" + FormulaValueSource.FinalValue));
            }
            return formulaKeys.ToList();
        }
        /// <summary>
        /// Makes the "{id}-N" keys for the given ids. Unlike GetFormulaKeysAsync, a Country company
        /// gets only the number keys, each suffixed with the company and FinalValue, and no "-N-P"
        /// keys. Other company types get the number keys followed by the percent keys.
        /// </summary>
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

        /// <summary>
        /// Merges the current siblings with their edited versions, always queues the variance
        /// item's existing formulas for deletion, and, unless deletion alone is requested, queues
        /// one rebuilt formula for adding. When updatedSiblings is null or empty the model is left
        /// untouched, the flags included.
        /// </summary>
        public async Task CompleteRecalculationModelByVarianceItem(RecalculationModel model, AdjustmentItem varianceItem,
            List<AdjustmentItem> siblings, List<AdjustmentItemViewModel> updatedSiblings,
            bool? toDeleteFormula = null)
        {
            if (updatedSiblings == null || updatedSiblings.Count == 0)
            {
                return;
            }

            var tempVarianceItem = mapper.Map<AdjustmentItemViewModel>(varianceItem);
            var effectiveSiblings = mapper.Map<List<AdjustmentItemViewModel>>(siblings);
            // An edited sibling replaces its stored copy only when it has a nonzero Id that
            // matches. Edited items with Id 0 are new, so they are only appended below.
            effectiveSiblings.RemoveAll(c => updatedSiblings.Any(u => u.Id != 0 && u.Id == c.Id));
            effectiveSiblings.AddRange(updatedSiblings);

            // Every formula that BuildNodeFormulaModels finds on the variance item is removed
            // before any replacement is added, so a re-add never stacks on the old one.
            model.FormulasToDelete.AddRange(BuildNodeFormulaModels(tempVarianceItem));

            bool reCalculate = !toDeleteFormula.HasValue || toDeleteFormula == false; //In case toDeleteFormula is unspecified or set to false we'll recalculate the formulas
            if (reCalculate && effectiveSiblings.Any())
            {
                var varianceFormula = await BuildNodeFormulaModelFromVarianceAdjustmentItem(tempVarianceItem, effectiveSiblings);
                if (varianceFormula != null)
                {
                    model.FormulasToAdd.Add(varianceFormula);
                }
            }
            model.ShouldCheckForLoop = model.ShouldUpdateGraph = true;
        }

        /// <summary>
        /// Finds the variance item among the siblings and passes the call on with that item taken
        /// out of the sibling list. When siblings is null or empty, or holds no VarianceItem,
        /// nothing happens. Only the first VarianceItem is used.
        /// </summary>
        public async Task CompleteRecalculationModelByVarianceItem(RecalculationModel model, List<Adjustment> adjustments,
            List<AdjustmentItem> siblings, List<AdjustmentItem> updatedItems, bool toDeleteFormula)
        {
            if (siblings != null && siblings.Count > 0)
            {
                var varianceItem = siblings.FirstOrDefault(c => c.AdjustmentItemType == AdjustmentItemType.VarianceItem);
                if (varianceItem == null)
                {
                    return;
                }

                await CompleteRecalculationModelByVarianceItem(model, varianceItem, siblings.Where(c => c.Id != varianceItem.Id).ToList(),
                    mapper.Map<List<AdjustmentItemViewModel>>(updatedItems), toDeleteFormula);
            }
        }

        /// <summary>
        /// Records one node edit in the model. Structural edits (Added, Deleted, Moved,
        /// AddedDeleted) mark the node's formula key as modified and add the node to the tree model
        /// whose TreeId equals payload. A move also swaps the node's formula.
        /// </summary>
        private void UpdateRecalculationModel(RecalculationModel model,
            NodeUpdateModel requestModel, NodeViewModel node, CompanyType companyType, int targetCompanyId, int payload)
        {
            // The key is built from the stored node's code and falls back to the request's code
            // when no stored node exists. For non-Country companies it is the bare code, or empty
            // when the code is null. For Country companies it is, for example, "A10-7-FinalValue".
            var formulaKey = companyType != CompanyType.Country ? (node == null ? requestModel.Code : node.Code) ?? string.Empty :
                 $"{(node == null ? requestModel.Code : node.Code)}-{targetCompanyId}-{FormulaValueSource.FinalValue}";

            if (requestModel.ModificationTypes.Contains(ModificationType.Added) || requestModel.ModificationTypes.Contains(ModificationType.Deleted) ||
                requestModel.ModificationTypes.Contains(ModificationType.Moved) || requestModel.ModificationTypes.Contains(ModificationType.AddedDeleted))
            {
                model.FinalModifiedKeys.Add(formulaKey);
                // When no tree model has TreeId equal to payload, the key is still added but the
                // node id is not recorded anywhere.
                var treeRecalculationModel = model.TreeRecalculationModels.FirstOrDefault(c => c.TreeId == payload);
                if (treeRecalculationModel != null)
                {
                    treeRecalculationModel.ModifiedNodes.Add(requestModel.Id);
                }
            }

            // A moved node drops the formula it had before, when it had a stored node, and re-adds
            // the formula from the request under the request's node id.
            if (requestModel.ModificationTypes.Contains(ModificationType.Moved))
            {
                if (node != null)
                {
                    model.FormulasToDelete.Add(CreateNodeFormulaModel(node.Id, targetCompanyId, node.Formula));
                }
                model.FormulasToAdd.Add(CreateNodeFormulaModel(requestModel.Id, targetCompanyId, requestModel.Formula));
            }
        }

        /// <summary>
        /// Node formulas use ItemId 0 because they belong to a node rather than to an adjustment
        /// item.
        /// </summary>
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
            // Picks the single formula to re-add for an adjustment item. When the first sibling
            // has the same company as the item, the item's own first formula is returned at once.
            // Otherwise, any sibling the item's phrases reference is resolved first, recursively.
            // Each level drops the sibling being resolved from the list, so the depth is bounded
            // by the sibling count. The result may be null.
            List<NodeFormulaModel> nodeFormulaModelList = BuildNodeFormulaModels(adjustmentItem);

            // Only the first sibling's company is compared. If the item yielded no formula,
            // FirstOrDefault returns null here.
            if (effectiveSiblings.Any() && adjustmentItem.CompanyId == effectiveSiblings.First().CompanyId)
            {
                return nodeFormulaModelList.FirstOrDefault();
            }

            var formulaReferenceKeys = new List<String>();
            // Each of the five phrases is parsed into "{nodeId}-{companyId}" references, with
            // company 0 when a reference names no company. These keys are matched against the
            // siblings' NodeId and CompanyId below.
            formulaReferenceKeys.AddRange((await BuildNodeFormulaModelsFromItem(adjustmentItem.BaseFormula, adjustmentItem.PeriodId)).Select(c => c.TargetNode.ToString() + "-" + c.TargetCompany.ToString()));
            formulaReferenceKeys.AddRange((await BuildNodeFormulaModelsFromItem(adjustmentItem.LeftSidePhrase, adjustmentItem.PeriodId)).Select(c => c.TargetNode.ToString() + "-" + c.TargetCompany.ToString()));
            formulaReferenceKeys.AddRange((await BuildNodeFormulaModelsFromItem(adjustmentItem.RightSidePhrase, adjustmentItem.PeriodId)).Select(c => c.TargetNode.ToString() + "-" + c.TargetCompany.ToString()));
            formulaReferenceKeys.AddRange((await BuildNodeFormulaModelsFromItem(adjustmentItem.IfTrueFormula, adjustmentItem.PeriodId)).Select(c => c.TargetNode.ToString() + "-" + c.TargetCompany.ToString()));
            formulaReferenceKeys.AddRange((await BuildNodeFormulaModelsFromItem(adjustmentItem.IfFalseFormula, adjustmentItem.PeriodId)).Select(c => c.TargetNode.ToString() + "-" + c.TargetCompany.ToString()));

            formulaReferenceKeys = formulaReferenceKeys.Distinct().ToList();

            var forceUpdateKeys = new List<NodeFormulaModel>();

            // A referenced sibling is resolved against every other effective sibling, which
            // excludes both itself and the current item. A referenced sibling's formula takes
            // precedence over this item's own formula.
            foreach (var item in effectiveSiblings.Where(c => formulaReferenceKeys.Contains(c.NodeId.ToString() + "-" + c.CompanyId.ToString())))
            {
                forceUpdateKeys.Add(await BuildNodeFormulaModelFromVarianceAdjustmentItem(item, effectiveSiblings.Where(t => t != item).ToList()));
            }

            // Siblings that resolved to no formula are dropped, so the item's own formula is used
            // when none of them gave one.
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
                // Because && binds tighter than ||, this is reached when there is a base formula,
                // or when there is a left or right phrase together with a true or false branch. A
                // lone condition side with neither branch returns null.
                return nodeFormulaModelList.FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns one model per code found in the phrase, each typed as an adjustment-item formula
        /// that carries the whole phrase. An empty or whitespace phrase gives an empty list.
        /// </summary>
        private async Task<List<NodeFormulaModel>> BuildNodeFormulaModelsFromItem(string phrase, int periodId)
        {
            var nodeFormulaModelList = new List<NodeFormulaModel>();
            if (string.IsNullOrWhiteSpace(phrase))
            {
                return nodeFormulaModelList;
            }

            var codeDetails = Domino.Utility.Helper.FormulaExtractor.ExtractCodeDetails(phrase);
            // Value[0] of each extracted detail is the node code. The distinct codes are loaded in
            // a single call for the period.
            var nodes = await GetNodesAsync(codeDetails.Select(c => c.Value[0]).Distinct().ToList(), periodId);
            foreach (var codeDetail in codeDetails)
            {
                // Codes with no node in the period are skipped, so a phrase that references only
                // unknown codes gives an empty list.
                var node = nodes.FirstOrDefault(n => n.Code == codeDetail.Value[0]);
                if (node == null)
                {
                    continue;
                }
                // Value[1], when it is present and numeric, is the company id; otherwise the
                // company is 0.
                nodeFormulaModelList.Add(new NodeFormulaModel()
                {
                    FormulaType = FormulaType.AdjustmentItemFormula,
                    Formula = phrase,
                    TargetNode = node.Id,
                    TargetCompany = codeDetail.Value.Length > 1 && int.TryParse(codeDetail.Value[1], out var companyId) ? companyId : 0
                });
            }
            return nodeFormulaModelList;
        }

        /// <summary>
        /// These five helpers all fill the shared StringInModel format with one FormulaSuffixes
        /// constant and an id: Number for nodes, Percent for companies, Target for periods,
        /// Adjustment for items and Actual for values.
        /// </summary>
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

        /// <summary>
        /// A non-conditional item (IsConditional false or null) yields at most one formula, from
        /// BaseFormula. A conditional item yields up to four, in the order left, right, true
        /// branch, false branch, and callers that take FirstOrDefault get the first that qualifies.
        /// A phrase qualifies only if it contains the Percent or Number literal.
        /// </summary>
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

        /// <summary>
        /// Removes each listed edge, keyed source to target, from the graph. It skips pairs whose
        /// source key is not in the graph and adds nothing.
        /// </summary>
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

        /// <summary>
        /// Builds an error for a node, holding its label, its Id (or ClientId when Id is 0), an
        /// optional formula description and an optional related node's label.
        /// </summary>
        private ErrorMessage CreateErrorMessage(NodeViewModel node, string code, NodeViewModel relatedNode, NodeFormulaModel formula)
        {
            // The label uses the display name and display code when they are set, and falls back
            // to Name and Code.
            string nodeName = (node.DisplayName ?? node.Name) + StringLookup.GetString(-737418424) + (node.DisplayCode ?? node.Code) + StringLookup.GetString(-737412022);
            var errorMessage = new ErrorMessage() { Code = code, PropertyName = StringLookup.GetString(-737412058) };
            errorMessage.KeyValues.Add(new KeyValuePair() { Key = StringLookup.GetString(-737412056), Value = nodeName });
            errorMessage.KeyValues.Add(new KeyValuePair()
            {
                Key = StringLookup.GetString(-737411896),
                Value = (node.Id == 0 ? node.ClientId : node.Id.ToString()) ?? string.Empty
            });

            if (formula != null)
            {
                // A node formula is described by its target node and formula text. Any other
                // formula type is described only by its item id.
                string formulaDescription = formula.FormulaType == FormulaType.NodeFormula
                    ? string.Format(StringLookup.GetString(-737422637), formula.TargetNode, formula.Formula)
                    : string.Format(StringLookup.GetString(-737411326), formula.ItemId);
                errorMessage.KeyValues.Add(new KeyValuePair() { Key = StringLookup.GetString(-737417272), Value = formulaDescription });
            }

            // Without a related node, the message ends after the node and formula entries.
            if (relatedNode == null)
            {
                return errorMessage;
            }

            string relatedNodeName = (relatedNode.DisplayName ?? relatedNode.Name) + StringLookup.GetString(-737418424) + (relatedNode.DisplayCode ?? relatedNode.Code) + StringLookup.GetString(-737412022);
            errorMessage.KeyValues.Add(new KeyValuePair() { Key = StringLookup.GetString(-737422619), Value = relatedNodeName });
            return errorMessage;
        }

        /// <summary>
        /// Builds the dependency graph for the given formulas. Each formula whose target node is in
        /// nodes becomes a graph node, and edges run from every value it references to it, and from
        /// its node up through its ancestors.
        /// </summary>
        private Graph<NodeFormulaModel> BuildFormulaGraph(List<NodeViewModel> nodes, List<NodeFormulaModel> formulas, CompanyType companyType, int targetCompanyId)
        {
            var graph = new Graph<NodeFormulaModel>();

            foreach (var formula in formulas)
            {
                // Formulas that depend on nothing are left out of the graph. For Country companies
                // this means no node and no percent references. For Group companies it means no
                // node references. Value formulas are always kept.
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

                // A formula whose target node is not in the list is skipped, so it gets no graph
                // node.
                var node = nodes.FirstOrDefault(c => c.Id == formula.TargetNode);
                if (node == null)
                {
                    continue;
                }

                // Country keys include the formula's own company. The same node under two
                // companies therefore gives two graph nodes, for example "A10-7-FinalValue" and
                // "A10-9-FinalValue".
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
                    // When a key already exists, for instance as a placeholder created while
                    // resolving an earlier reference, its data is replaced by this formula.
                    graphNode.UpdateData(formula);
                }

                // A new empty list of extra nodes is passed each time, so references resolve only
                // against nodes.
                foreach (var nodeKey in formula.NodesInFormula(companyType))
                {
                    TryAddNodeEdge(nodes, formulas, companyType, graph, nodeKey, graphNode, new List<NodeViewModel>());
                }

                // For Country companies, percent references are linked too. A formula for another
                // company also gets an edge from the same node's key under targetCompanyId.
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

                // Nodes directly under the root have no ancestor chain to link.
                if (node.ParentId != node.RootId)
                {
                    TryLinkParentChain(nodes, formulas, companyType, node, formula, graph, graphNode, new List<NodeViewModel>());
                }
            }

            return graph;
        }

        /// <summary>
        /// Adds an edge from the referenced key to targetNode and then links the referenced node's
        /// ancestors. It returns false, leaving any edges already added in place, when
        /// HasReversePath reports a path either for this edge or along the ancestor chain.
        /// </summary>
        private bool TryAddNodeEdge(List<NodeViewModel> nodes, List<NodeFormulaModel> formulas, CompanyType companyType,
            Graph<NodeFormulaModel> graph, string key, GraphNode<NodeFormulaModel> targetNode, List<NodeViewModel> additionalNodes)
        {
            var graphNode = graph.GetNode(key);
            if (graphNode == null)
            {
                int nodeId;
                // Country keys look like "A10-7-FinalValue", so the code is the first '-' segment
                // and the company the second. Other keys are the code itself.
                if (companyType != CompanyType.Country)
                {
                    nodeId = nodes.FirstOrDefault(c => c.Code == key)?.Id ?? 0;
                }
                else
                {
                    nodeId = nodes.FirstOrDefault(c => c.Code == key.Split('-')[0])?.Id ?? 0;
                }

                // A code not in nodes is looked up in additionalNodes. When neither holds it, the
                // node id stays 0.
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

                // int.Parse throws when a Country key has no numeric second segment.
                var companyId = companyType == CompanyType.Country ? int.Parse(key.Split('-')[1]) : 0;
                // An unmatched key gets a placeholder formula with only the node and company set.
                var formula = formulas.FirstOrDefault(c => c.TargetNode == nodeId && c.TargetCompany == companyId)
                    ?? new NodeFormulaModel { TargetNode = nodeId, TargetCompany = companyId };

                graphNode = new GraphNode<NodeFormulaModel>(key, formula);
                graph.AddNode(graphNode);
            }

            // The graph node created just above stays in the graph even when the edge is refused.
            if (graph.HasReversePath(graphNode, targetNode))
            {
                return false;
            }
            graph.AddDirectedEdge(graphNode, targetNode);

            // The parent chain is walked only for a referenced node found in nodes whose parent is
            // not the root.
            var node = nodes.FirstOrDefault(c => c.Id == graphNode.GetData().TargetNode);
            if (node != null && node.ParentId != node.RootId
                && !TryLinkParentChain(nodes, formulas, companyType, node, graphNode.GetData(), graph, graphNode, additionalNodes))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a data-less graph node for a missing key and then adds the edge. Unlike
        /// TryAddNodeEdge, it does not consult HasReversePath.
        /// </summary>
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

        /// <summary>
        /// Walks up from a node, adding an edge from each level to its parent, and stops below the
        /// root. For C under B under A under root R, it adds C→B and B→A and never adds R.
        /// </summary>
        private bool TryLinkParentChain(List<NodeViewModel> nodes, List<NodeFormulaModel> formulas, CompanyType companyType,
            NodeViewModel node, NodeFormulaModel formula, Graph<NodeFormulaModel> graph, GraphNode<NodeFormulaModel> graphNode,
            List<NodeViewModel> additionalNodes)
        {
            // Parents are looked up in nodes first and then in additionalNodes. When a parent is
            // in neither, the walk ends and returns true.
            var parent = nodes.FirstOrDefault(c => c.Id == node.ParentId) ?? additionalNodes.FirstOrDefault(c => c.Id == node.ParentId);

            while (parent != null)
            {
                // Every ancestor key is built with the starting formula's TargetCompany, so a
                // Country chain stays within one company.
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

                // A refused edge ends the walk with false. Edges added lower in the chain stay in
                // the graph.
                if (graph.HasReversePath(graphNode, parentGraphNode))
                {
                    return false;
                }
                graph.AddDirectedEdge(graphNode, parentGraphNode);
                graphNode = parentGraphNode;

                // When the parent's own parent is the root, the walk ends, so a root never enters
                // the chain.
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
