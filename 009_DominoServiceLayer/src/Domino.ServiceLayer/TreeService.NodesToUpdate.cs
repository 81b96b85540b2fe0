/*
 * Prepares and checks a batch of tree node edits before they are saved. ExtractInfoToUpdate sorts
 * the submitted nodes into new, copied and existing ones and estimates how many new node codes are
 * needed. It also loads the stored nodes, their parents and the nodes to copy into the
 * NodeEditModel. CompleteNodesToUpdate reads those model fields to generate codes and flatten the
 * submitted tree into NodeUpdateModel entries. ValidateNodesToUpdate then runs a chain of checks
 * over that list and concatenates the NodeErrorMessage entries each returns. Each step reads model
 * fields set by the step before, so they must run in that order on the same model.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Constants;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using Newtonsoft.Json;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Fills Root, NewNodesCount, NodesToUpdate, ConsolidatedCompanies, ParentsOfNewNodesList
        /// and NodesToCopy on the model. ParentsOfNewNodesList is only assigned when some parent id
        /// was collected. NodesToCopy is only assigned when some node is a copy and the period has
        /// a group period; otherwise both keep whatever the model already held.
        /// </summary>
        public void ExtractInfoToUpdate(NodeEditModel model)
        {
            // Root is loaded first because the consolidated-company test below and the later steps
            // read its TreeType, Pattern and other settings.
            model.Root = GetTree<TreeViewModel>(model.TreeId, model.PeriodId);

            var nodesToAdd = new List<int>();
            var nodesToUpdate = new List<int>();
            var parentIdsOfNodesToAdd = new List<int>();
            int newNodesCount = 0;
            // Companies are only loaded for consolidated companies on Statement trees; otherwise
            // the empty list makes every company-count multiplication below add zero.
            var consolidatedCompanies = model.CompanyType == CompanyType.Consolidated && model.Root.TreeType == TreeType.Statement ? GetConsolidatedCompanies(model.PeriodId,model.ReferencePeriod) : new List<ConsolidatedCompanyInfo>();

            foreach (var node in model.List)
            {
                // SetId runs before the Id and GroupId tests, so the branch taken depends on the
                // ids as SetId leaves them.
                node.SetId();
                node.FixValue();

                // A node with neither Id nor GroupId is brand new: it needs one code for itself
                // plus, depending on its template, codes for its descendants and per-company
                // copies.
                if (node.Id == 0 && node.GroupId == 0)
                {
                    newNodesCount++;
                    parentIdsOfNodesToAdd.Add(node.ParentId);
                    switch (node.NodeTemplate) //how many nodes will be affected
                    {
                        case NodeTemplate.FreeForm:
                            {
                                var descendents = node.Descendents();

                                if (descendents.HasItems())
                                {
                                    // Example: a FreeForm node with 3 descendants, 2 of them
                                    // Monetary, and 4 consolidated companies needs 1 + 3 + 2 * 4 =
                                    // 12 codes.
                                    newNodesCount += descendents.Count;
                                    var consolidatedNodeCount = descendents.Count(n => n.NodeTemplate == NodeTemplate.Monetary);
                                    newNodesCount += consolidatedNodeCount * consolidatedCompanies.Count;
                                }
                            }
                            break;
                        case NodeTemplate.Monetary:
                            {
                                // A new Monetary node gets one extra code per consolidated
                                // company; other templates count only the node itself.
                                newNodesCount += consolidatedCompanies.Count;
                            }
                            break;
                    }

                }
                else if (node.Id == 0 && node.GroupId > 0) //copying and replacing
                {
                    // For a copy, GroupId holds the id of the source node. That id is fetched
                    // later from the group period and serves as the node's Id from here on, which
                    // is how CollectNodeUpdates finds it in NodesToCopy.
                    nodesToAdd.Add(node.GroupId);
                    parentIdsOfNodesToAdd.Add(node.ParentId);

                    node.Id = node.GroupId;
                    var descendents = node.Descendents();

                    if (descendents.HasItems())
                    {
                        // Direct children get ParentId 0, so the next line skips them and only
                        // collects the parent ids of deeper descendants.
                        node.Children.ForEach(n => n.ParentId = 0);
                        parentIdsOfNodesToAdd.AddRange(descendents.Where(n => n.ParentId != 0).Select(n => n.ParentId));
                        // Only descendants without an Id need new codes here, plus one per
                        // consolidated company for each Monetary descendant.
                        newNodesCount += descendents.Count(n => n.Id == 0);
                        var consolidatedNodeCount = descendents.Count(n => n.NodeTemplate == NodeTemplate.Monetary);
                        newNodesCount += consolidatedNodeCount * consolidatedCompanies.Count;
                    }
                }
                else
                {
                    // For an existing node, it and every descendant with an Id are reloaded for
                    // update. Descendants with Id 0 contribute their ParentId so their parents get
                    // loaded too.
                    nodesToUpdate.Add(node.Id);
                    var descendents = node.Descendents();

                    if (descendents.HasItems())
                    {
                        nodesToUpdate.AddRange(descendents.Where(n => n.Id > 0).Select(n => n.Id));
                        parentIdsOfNodesToAdd.AddRange(descendents.Where(n => n.Id == 0).Select(n => n.ParentId));
                        // Descendants with GroupId 0 are the ones counted as needing codes in this
                        // branch.
                        newNodesCount += descendents.Count(n => n.GroupId == 0);

                        var consolidatedNodeCount = descendents.Count(n => n.NodeTemplate == NodeTemplate.Monetary);
                        newNodesCount += consolidatedNodeCount * consolidatedCompanies.Count;
                    }
                }
            }

            // Several new nodes can share a parent, so ids are deduplicated before the lookup.
            parentIdsOfNodesToAdd = parentIdsOfNodesToAdd.Distinct().ToList();

            var nodesToUpdateList = GetNodesByIdList(nodesToUpdate, model.PeriodId);

            model.NewNodesCount = newNodesCount;
            model.NodesToUpdate = nodesToUpdateList;
            model.ConsolidatedCompanies = consolidatedCompanies;

            if (parentIdsOfNodesToAdd.HasItems())
            {
                model.ParentsOfNewNodesList = GetNodesByIdList(parentIdsOfNodesToAdd,model.PeriodId,false,false);

                // When the tree id is among the parent ids, the mapped Root is appended by hand so
                // nodes placed directly under the root find a parent in CollectNodeUpdates.
                if (parentIdsOfNodesToAdd.Contains(model.TreeId)) //add root info in this case
                    model.ParentsOfNewNodesList.Add(mapper.Map<NodeViewModel>(model.Root));
            }
            if (nodesToAdd.HasItems())
            {
                // Nodes to copy are read from the group period of the current period. If the
                // period is not in periodSet or has no group period, NodesToCopy is left as it
                // was.
                var groupPeriod = periodSet.FirstOrDefault(p => p.Id == model.PeriodId)?.GroupPeriod;

                if (groupPeriod.HasValue)
                {
                    model.NodesToCopy = GetNodesByIdList(nodesToAdd, groupPeriod.Value);
                }
            }
        }

        /// <summary>
        /// Codes are generated only when ExtractInfoToUpdate counted new nodes. CanCreateNewNode
        /// becomes true only if at least one code remains, and it is left untouched when no codes
        /// were needed.
        /// </summary>
        public List<NodeUpdateModel> CompleteNodesToUpdate(NodeEditModel model)
        {
            var newCodes = new List<SelectItem>();

            if (model.NewNodesCount > 0)
            {
                newCodes = GenerateNodeCodes(model.NewNodesCount, model.Root.Pattern);

                // ReplaceSelectItemGroups edits newCodes in place, swapping out the codes its
                // check reports, so the list used below holds only codes that check no longer
                // returns.
                ReplaceSelectItemGroups(newCodes, model.Root.Pattern, model.PeriodId);

                model.CanCreateNewNode = newCodes.HasItems();
            }

            var nodesToAdd = new List<NodeUpdateModel>();

            foreach (var node in model.List)
            {
                // The growing result list is passed in so that a new node whose parent is also new
                // can find that parent by ClientParentId among nodes collected from earlier
                // entries of model.List.
                nodesToAdd.AddRange(CollectNodeUpdates(node, model, newCodes, nodesToAdd));
            }

            return nodesToAdd;
        }

        /// <summary>
        /// Runs the checks in a fixed order and concatenates their messages, so one node can
        /// receive several messages. It reads CanCreateNewNode, which CompleteNodesToUpdate sets.
        /// </summary>
        public List<NodeErrorMessage> ValidateNodesToUpdate(NodeEditModel model, List<NodeUpdateModel> nodes)
        {
            var messages = new List<NodeErrorMessage>();
            var tree = model.Root;

            // Only new nodes (Id and GroupId 0) are touched here; copies and existing nodes keep
            // their values.
            if (!model.CanCreateNewNode)
            {
                nodes.Where(n => n.Id == 0 && n.GroupId == 0).ToList()
                    .ForEach(item =>
                    {
                        item.FixValue();
                        item.SetValueDisplayNameIfNecessary();
                    });
            }

            var examineResult1 = BuildCompanyNodeValues(nodes, model.PeriodId);
            messages.AddRange(examineResult1);

            var examineResult2 = CheckAccountTypeChangeErrors(nodes, model.TreeId, model.PeriodId, model.CompanyType);
            messages.AddRange(examineResult2);

            var examineResult3 = CheckOverflowValues(nodes, tree);
            messages.AddRange(examineResult3);

            var examineResult4 = CheckFormulas(nodes, model);
            messages.AddRange(examineResult4);

            // Deleted-node checks apply only to Balance trees.
            if (model.Root.TreeType == TreeType.Balance)
            {
                var examineResult5 = CheckDeletedNodes(nodes, model.PeriodId);
                messages.AddRange(examineResult5);
            }

            return messages;
        }

        /// <summary>
        /// Reports duplicate codes in two passes. The first covers codes repeated within this
        /// batch, keyed by each node's ClientId. The second covers items returned by the SelectItem
        /// overload of BuildCompanyNodeValues. Example: code-changed nodes with codes A, A and B
        /// form one group of two, so both A nodes get a RepeatedNodeCode message.
        /// </summary>
        private List<NodeErrorMessage> BuildCompanyNodeValues(List<NodeUpdateModel> nodes, int periodId)
        {
            var messages = new List<NodeErrorMessage>();
            var codeChangedNodes = nodes.Where(n => n.ModificationTypes.Contains(ModificationType.Code)).ToList();

            if (!codeChangedNodes.HasItems())
                return messages;

            // Empty codes are left out, so blank codes are never reported as repeated.
            var codeGroups = codeChangedNodes.Where(n => !string.IsNullOrEmpty(n.Code)).GroupBy(n => n.Code).ToList();

            if (!codeGroups.HasItems())
                return messages;

            if (codeGroups.Any(g => g.Count() > 1))
            {
                foreach (var group in codeGroups.Where(g => g.Count() > 1).ToList())
                {
                    foreach (var node in group)
                    {
                        var message = new NodeErrorMessage { NodeId = node.ClientId };
                        message.Errors.Add(new ErrorMessage { Code = ErrorCodes.RepeatedNodeCode, PropertyName = nameof(NodeUpdateModel.Code) });
                        messages.Add(message);
                    }
                }
            }

            // The database check receives every code-changed node with a non-empty code, batch
            // duplicates included, each paired with its Id.
            var codeItems = nodes.Where(n => n.ModificationTypes.Contains(ModificationType.Code) && !string.IsNullOrEmpty(n.Code))
                .Select(n => new SelectItem { Value = n.Id, Text = n.Code }).ToList();
            var repeatedCodes = BuildCompanyNodeValues(codeItems, periodId);

            if (repeatedCodes.HasItems())
            {
                foreach (var item in repeatedCodes)
                {
                    // These messages use the returned item's Value as NodeId, unlike the in-batch
                    // messages above, which use ClientId.
                    var message = new NodeErrorMessage { NodeId = item.Value.ToString() };
                    message.Errors.Add(new ErrorMessage { Code = ErrorCodes.RepeatedNodeCode, PropertyName = nameof(NodeUpdateModel.Code) });
                    messages.Add(message);
                }
            }

            return messages;
        }

        /// <summary>
        /// Only nodes whose account type changed are checked; their Ids go to the List&lt;int&gt;
        /// overload, which asks the database.
        /// </summary>
        private List<NodeErrorMessage> CheckAccountTypeChangeErrors(List<NodeUpdateModel> nodes, int treeId, int periodId, CompanyType companyType)
        {
            var messages = new List<NodeErrorMessage>();
            var accountTypeChangedNodes = nodes.Where(n => n.ModificationTypes.Contains(ModificationType.AccountType)).ToList();

            if (!accountTypeChangedNodes.HasItems())
                return messages;

            var nodeIds = accountTypeChangedNodes.Select(n => n.Id).ToList();

            return CheckAccountTypeChangeErrors(nodeIds, treeId, periodId, companyType);
        }

        /// <summary>
        /// Delete is passed as the modification type, so any hit is reported as
        /// ForbiddenCashFlowFormulaChangeDueToPeriod; only CashFlowTypeFromProfile selects the
        /// other code.
        /// </summary>
        private List<NodeErrorMessage> CheckDeletedNodes(List<NodeUpdateModel> nodes, int periodId)
        {
            var messages = new List<NodeErrorMessage>();
            var deletedNodes = nodes.Where(n => n.ModificationTypes.Contains(ModificationType.Delete)).ToList();

            if (!deletedNodes.HasItems())
                return messages;

            var nodeIds = deletedNodes.Select(n => n.Id).ToList();

            return CheckPeriodChangeErrors(nodeIds, periodId, ModificationType.Delete);
        }

        private List<NodeErrorMessage> CheckOverflowValues(List<NodeUpdateModel> nodes, TreeViewModel tree)
        {
            var messages = new List<NodeErrorMessage>();

            // The length check only applies to manually assigned numeric trees.
            if (tree.AssignmentType != AssignmentType.Manual || tree.ValueType != Domino.CommonResource.Enums.ValueType.Numeric)
                return messages;

            var valueChangedNodes = nodes.Where(n => n.ModificationTypes.Contains(ModificationType.Value)).ToList();

            if (!valueChangedNodes.HasItems())
                return messages;

            foreach (var node in valueChangedNodes)
            {
                // Only the part before the first '.' is measured. For example,
                // '123456789012345678901.5' has 21 characters there and is rejected, while 20
                // digits pass.
                if (!string.IsNullOrWhiteSpace(node.Value) && node.Value.Split('.')[0].Length > 20)
                {
                    var message = new NodeErrorMessage { NodeId = node.ClientId };
                    message.Errors.Add(new ErrorMessage { Code = ErrorCodes.OverflowNumeralNodeValue, PropertyName = nameof(NodeUpdateModel.Value) });
                    messages.Add(message);
                }
            }

            return messages;
        }

        private List<NodeErrorMessage> CheckFormulas(List<NodeUpdateModel> nodes, NodeEditModel model)
        {
            var messages = new List<NodeErrorMessage>();
            // Nodes being deleted are checked alongside nodes whose formula changed.
            var formulaNodes = nodes.Where(n => n.ModificationTypes.Contains(ModificationType.Formula) || n.ModificationTypes.Contains(ModificationType.Delete)).ToList();

            if (!formulaNodes.HasItems())
                return messages;

            // The codes the formulas reference are extracted according to the company type and
            // loaded for the period. ValidateNodeCodes then checks the formula nodes against them.
            var referencedNodes = GetNodesByCodeList(formulaNodes.ExtractFormulaCodes(model.CompanyType), model.PeriodId);
            var codeErrors = ValidateNodeCodes(formulaNodes, referencedNodes, model.CompanyType);

            if (codeErrors.HasItems())
            {
                messages.AddRange(codeErrors);
                var invalidClientIds = codeErrors.Select(e => e.NodeId).ToList();
                // Nodes with code errors are dropped, so each later stage only sees nodes that
                // passed the earlier ones.
                formulaNodes = formulaNodes.Where(n => !invalidClientIds.Contains(n.ClientId)).ToList();
            }

            if (!formulaNodes.HasItems())
                return messages;

            if (model.Root.TreeType == TreeType.Balance)
            {
                // For Balance trees the period check covers every node in the batch that is not
                // being added, not only the formula nodes.
                var nodeIds = nodes.Where(n => !n.ModificationTypes.Contains(ModificationType.Add)).Select(n => n.Id).ToList();
                var periodErrors = CheckPeriodChangeErrors(nodeIds, model.PeriodId, ModificationType.Formula);

                if (periodErrors.HasItems())
                {
                    messages.AddRange(periodErrors);
                    // NodeId here comes from CheckPeriodChangeErrors, which fills it from a
                    // numeric Value, so int.Parse succeeds. Nodes being added are kept regardless,
                    // since they were never part of nodeIds.
                    nodeIds = nodeIds.Except(periodErrors.Select(e => int.Parse(e.NodeId))).ToList();
                    formulaNodes = formulaNodes.Where(n => n.ModificationTypes.Contains(ModificationType.Add) || nodeIds.Contains(n.Id)).ToList();
                }
            }

            if (!formulaNodes.HasItems())
                return messages;

            foreach (var node in formulaNodes)
            {
                // Empty formulas are not syntax-checked; the validator is told whether the company
                // is consolidated.
                if (!string.IsNullOrEmpty(node.Formula) && !FormulaValidator.IsValidFormula(node.Formula, model.CompanyType == CompanyType.Consolidated))
                {
                    var message = new NodeErrorMessage { NodeId = node.ClientId };
                    var error = new ErrorMessage { Code = ErrorCodes.InvalidFormula, PropertyName = nameof(NodeUpdateModel.Formula) };
                    message.Errors.Add(error);
                    messages.Add(message);
                }
            }

            return messages;
        }

        /// <summary>
        /// Every node with Id 0 is given the tree id, then all nodes go to SpNodeCrud in one Update
        /// call. The ids the procedure returns are the result.
        /// </summary>
        private List<int> ExecuteNodeCrud(List<DbNode> nodes,int treeId,int periodId)
        {
            nodes.ForEach(node => node.Id = node.Id == 0 ? treeId : node.Id);

            var parameters = new SpNodeCrudInput
            {
                ActionType = NodeActionType.Update,
                PeriodId = periodId,
                Nodes = nodes
            };

            return unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud,parameters,false).ToList();
        }
    }
}
