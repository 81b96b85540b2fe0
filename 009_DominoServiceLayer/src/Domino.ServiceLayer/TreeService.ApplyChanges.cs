/*
 * Turns an edited account tree into flat lists of NodeUpdateModel records to save, and gathers the
 * node values that formulas need. ApplyChanges compares an existing node with its view model and
 * records each difference as a ModificationType. CreateUpdateTree, CreateConsolidatedNodes and
 * CopyChildNodes call one another over a node's children and return parents before their children.
 * New nodes take their Id and Code from the front of one shared codes list, and the entries they
 * use are removed from it. BuildSelectItems keeps only nodes whose value really changed. The
 * formula helpers sort the nodes that formulas refer to by assignment type and pass them to a
 * stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Constants;
using Domino.DataLayer.Contracts;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.Utility.Helper;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        #region privates
        /// <summary>
        /// Flags differences rather than applying them: n keeps node's name, code, value and other
        /// fields, and only ModificationTypes records where nodeViewModel differs. ValueType is the
        /// one field that is copied across.
        /// </summary>
        private NodeUpdateModel ApplyChanges(NodeUpdateModel node, NodeViewModel nodeViewModel)
        {
            NodeUpdateModel n = mapper.Map<NodeUpdateModel>(node);
            if (n.AccountType != nodeViewModel.AccountType)
            {
                n.ModificationTypes.Add(ModificationType.AccountType);
            }
            if (nodeViewModel.AssignmentType == AssignmentType.Value)
            {
                // The empty checks make null and "" count as the same value. For example, a stored
                // null and an incoming "" add no Value flag, where a plain != would add one.
                if ((!string.IsNullOrEmpty(n.Value) || !string.IsNullOrEmpty(nodeViewModel.Value)) &&
                    n.Value != nodeViewModel.Value)
                {
                    n.ModificationTypes.Add(ModificationType.Value);
                }
            }
            // Priority is flagged whenever it is positive, whether or not it changed. A priority
            // of 0 or less never adds the flag.
            if (n.Priority > 0)
            {
                n.ModificationTypes.Add(ModificationType.Priority);
            }
            // Name and Code use plain inequality, unlike Value and Description, so null against ""
            // does count as a change here.
            if (n.Name != nodeViewModel.DisplayName)
            {
                n.ModificationTypes.Add(ModificationType.Name);
            }
            if (n.Code != nodeViewModel.DisplayCode)
            {
                n.ModificationTypes.Add(ModificationType.Code);
            }
            if ((!string.IsNullOrEmpty(n.Description) || !string.IsNullOrEmpty(nodeViewModel.Description)) &&
                n.Description != nodeViewModel.Description)
            {
                n.ModificationTypes.Add(ModificationType.Description);
            }

            // CashFlowCalculation is compared only for cash-flow trees, so a difference in any
            // other tree type is ignored.
            if (nodeViewModel.TreeType == TreeType.CashFlowTree && n.CashFlowCalculation != nodeViewModel.CashFlowCalculation)
            {
                n.ModificationTypes.Add(ModificationType.CashFlowCalculation);
            }
            // Formula is checked only when the node is assigned by formula, in the same way Value
            // is checked only for value assignment.
            if (nodeViewModel.AssignmentType == AssignmentType.Formula)
            {
                if ((!string.IsNullOrEmpty(n.Formula) || !string.IsNullOrEmpty(nodeViewModel.Formula)) &&
                    n.Formula != nodeViewModel.Formula)
                {
                    n.ModificationTypes.Add(ModificationType.Formula);
                }
            }
            n.ValueType = nodeViewModel.ValueType;
            return n;
        }


        /// <summary>
        /// Builds the new records for node and its whole subtree in pre-order, passing each child
        /// its new parent's Id, depth and account type. The codes list is shared by every recursive
        /// call, so the order of traversal decides which code each node gets.
        /// </summary>
        private List<NodeUpdateModel> CreateUpdateTree(NodeUpdateModel node, NodeEditModel vm, List<SelectItem> codes, int parentId, int depth, AccountType parentAccountType)
        {
            var nodesToSave = new List<NodeUpdateModel>();
            // When new nodes may not be created, the existing subtree is returned unchanged except
            // for a ValueChanged flag on every node. No codes are used, and no ids or depths are
            // reassigned.
            if (!vm.CanCreateNewNode)
            {
                nodesToSave.Add(node);
                nodesToSave.AddRange(node.Descendents());
                nodesToSave.ForEach(a =>
                {
                    a.ModificationTypes.Add(ModificationType.ValueChanged);
                });
                return nodesToSave;
            }
            // The first code supplies both the new Id (its Value) and the new Code (its Text).
            var code = CollectionHelpers.GetFirstItem(codes);
            // The code the node arrived with is kept as AliasCode, and an empty string becomes
            // null.
            var nodeCode = string.IsNullOrEmpty(node.Code) ? null : node.Code;
            var n = mapper.Map<NodeUpdateModel>(node);
            n.Id = code.Value;
            n.ParentId = parentId;
            n.Code = code.Text;
            n.CreatedByCategoryId = vm.CompanyId;
            n.CreatedByUserId = vm.UserId;
            n.TimeCreated = DateTime.Now;
            n.AliasCode = nodeCode;
            // Depth is one more than the depth passed in, so each recursion level adds one.
            n.Depth = depth + 1;
            n.Priority = node.Priority;
            // In a cash-flow tree a Mapping node with None becomes Identic, and a Mapping node
            // with another setting keeps it. Every other node, in any tree, gets None.
            n.CashFlowCalculation = (vm.Root.TreeType == TreeType.CashFlowTree
                        && node.NodeType == NodeType.Mapping)
                        ? (node.CashFlowCalculation == CashFlowCalculation.None
                            ? CashFlowCalculation.Identic
                            : node.CashFlowCalculation)
                        : CashFlowCalculation.None; //Handling CashFlowCalculation's Default value.

            // A node takes parentAccountType only when the root has an account type and the node
            // itself has none. Otherwise its own value stays.
            n.AccountType = (vm.Root.AccountType != AccountType.None &&
                n.AccountType == AccountType.None)
                ? parentAccountType
                : n.AccountType;
            // Every new node is marked Added. Value or Formula is also flagged when the root uses
            // that assignment type and the field is not blank.
            n.ModificationTypes.Add(ModificationType.Added);
            if (vm.Root.AssignmentType == AssignmentType.Value && !string.IsNullOrWhiteSpace(n.Value))
            {
                n.ModificationTypes.Add(ModificationType.Value);
            }
            if (vm.Root.AssignmentType == AssignmentType.Formula && !string.IsNullOrWhiteSpace(n.Formula))
            {
                n.ModificationTypes.Add(ModificationType.Formula);
            }

            nodesToSave.Add(n);
            // The code is removed only after this node has used it and before the children are
            // visited, so the children receive the entries that follow.
            codes.RemoveAt(0);
            if (CollectionHelpers.HasItems(node.Children))
            {
                // Each child first inherits the new parent's ValueType. It is then copied if its
                // ClientId is listed in NodesToCopy, expanded into consolidated nodes if its
                // template is Mapping, and otherwise handled recursively.
                foreach (var child in node.Children)
                {
                    child.ValueType = n.ValueType;
                    if (vm.NodesToCopy != null && vm.NodesToCopy.Any(a => a.ClientId == child.ClientId))
                    {
                        var copyNode = vm.NodesToCopy.FirstOrDefault(a => a.ClientId == child.ClientId);
                        nodesToSave.AddRange(CopyChildNodes(vm, child, copyNode, codes, n.Id, n.Depth));
                    }
                    else if (child.NodeTemplate == NodeTemplate.Mapping)
                    {
                        nodesToSave.AddRange(CreateConsolidatedNodes(child, vm, codes, n.Id, n.Depth));
                    }
                    else
                    {
                        nodesToSave.AddRange(CreateUpdateTree(child, vm, codes, n.Id, n.Depth, n.AccountType));
                    }

                }
            }
            return nodesToSave;
        }


        /// <summary>
        /// Builds a new record for a mapping-template node, then one child for each entry in
        /// ConsolidatedCompanies. A child is placed under the record already built for its parent
        /// company, or under the head record when there is none. Each record uses one code, so the
        /// call needs ConsolidatedCompanies.Count + 1 codes.
        /// </summary>
        private List<NodeUpdateModel> CreateConsolidatedNodes(NodeUpdateModel node, NodeEditModel vm, List<SelectItem> codes,
           int parentId, int depth)
        {
            var nodesToSave = new List<NodeUpdateModel>();
            // Without permission to create, only the node itself is marked Added and given its
            // alias. No per-company children are built, and no codes are used.
            if (!vm.CanCreateNewNode)
            {
                node.ModificationTypes.Add(ModificationType.Added);
                node.AliasCode = string.IsNullOrEmpty(node.Code) ? null : node.Code;
                nodesToSave.Add(node);
                return nodesToSave;
            }

            var code = CollectionHelpers.GetFirstItem(codes);
            var nodeCode = string.IsNullOrEmpty(node.Code) ? null : node.Code;

            var n = mapper.Map<NodeUpdateModel>(node);
            n.ParentId = parentId;
            n.Id = code.Value;
            n.Code = code.Text;
            n.CreatedByCategoryId = vm.CompanyId;
            n.CreatedByUserId = vm.UserId;
            n.TimeCreated = DateTime.Now;
            n.AliasCode = nodeCode;
            n.Depth = depth + 1;
            n.Priority = node.Priority;
            // The head record belongs to no company. The lookup below therefore finds only
            // per-company records, and falls back to this record when nothing matches.
            n.ConsolidateCompany = null;
            n.ModificationTypes.Add(ModificationType.Added);
            nodesToSave.Add(n);
            codes.RemoveAt(0);


            foreach (var cc in vm.ConsolidatedCompanies)
            {
                // The lookup searches only records built so far. A company whose parent company
                // appears later in ConsolidatedCompanies is attached to the head record instead.
                var parentNode = nodesToSave.FirstOrDefault(a => a.ConsolidateCompany == cc.ParentId);
                var c = mapper.Map<NodeUpdateModel>(node);

                parentNode = parentNode ?? n;

                // Category companies become plain Node records, and all other company types become
                // Mapping records.
                c.NodeType = cc.CompanyType == CompanyType.Category ? NodeType.Node : NodeType.Mapping;
                var code1 = CollectionHelpers.GetFirstItem(codes);
                c.CreatedByCategoryId = vm.CompanyId;
                c.CreatedByUserId = vm.UserId;
                c.TimeCreated = DateTime.Now;
                c.Code = code1.Text;
                c.Id = code1.Value;
                c.Name = null;
                c.ParentId = parentNode.Id;
                // Priority numbers siblings in the order they are built. For example, if two
                // records already sit under the chosen parent, the next one gets 3.
                c.Priority = nodesToSave.Count(a => a.ParentId == parentNode.Id) + 1;
                c.ConsolidateCompany = cc.Id;
                // Depth follows the chosen parent, so a company nested under another company sits
                // one level deeper than that company's record.
                c.Depth = parentNode.Depth + 1;
                c.ModificationTypes.Add(ModificationType.Added);
                nodesToSave.Add(c);
                codes.RemoveAt(0);
            }

            return nodesToSave;
        }

        /// <summary>
        /// Creates the record from copyNode's data, taking its Id, Code, Value and Formula through
        /// the mapper. It keeps the tree-position fields from node: type, account type,
        /// description, priority, parent and depth. No entry from codes is used for this record
        /// itself, but its children may use them.
        /// </summary>
        private List<NodeUpdateModel> CopyChildNodes(NodeEditModel vm, NodeUpdateModel node,
            NodeViewModel copyNode, List<SelectItem> codes, int parentId, int depth)
        {
            var nodesToSave = new List<NodeUpdateModel>();

            var n = mapper.Map<NodeUpdateModel>(copyNode);
            n.NodeType = node.NodeType;
            n.AccountType = node.AccountType;
            n.ParentId = parentId;
            n.Depth = depth + 1;
            // AliasCode is null when node's code matches the copied code or is blank, and
            // otherwise keeps node's code. For example, "A1" against "A1" gives null, and "B2"
            // against "A1" gives "B2".
            n.AliasCode = node.Code == copyNode.Code ? null : string.IsNullOrWhiteSpace(node.Code) ? null : node.Code;
            n.Description = node.Description;
            n.Priority = node.Priority;
            n.TimeCreated = DateTime.Now;
            n.ModificationTypes.Add(ModificationType.Added);
            if (vm.Root.AssignmentType == AssignmentType.Value && !string.IsNullOrWhiteSpace(n.Value))
            {
                n.ModificationTypes.Add(ModificationType.Value);
            }
            if (vm.Root.AssignmentType == AssignmentType.Formula && !string.IsNullOrWhiteSpace(n.Formula))
            {
                n.ModificationTypes.Add(ModificationType.Formula);
            }
            nodesToSave.Add(n);
            if (CollectionHelpers.HasItems(node.Children))
            {
                foreach (var child in node.Children)
                {
                    // Children take the copied record's ValueType and its Id as their parent. They
                    // are then handled by the same three-way choice as in CreateUpdateTree.
                    child.ValueType = n.ValueType;
                    if (vm.NodesToCopy != null && vm.NodesToCopy.Any(a => a.ClientId == child.ClientId))
                    {
                        nodesToSave.AddRange(CopyChildNodes(vm, child, vm.NodesToCopy.FirstOrDefault(a => a.ClientId == child.ClientId), codes, n.Id, n.Depth));
                    }
                    else if (child.NodeTemplate == NodeTemplate.Mapping)
                    {
                        nodesToSave.AddRange(CreateConsolidatedNodes(child, vm, codes, n.Id, n.Depth));
                    }
                    else
                    {
                        nodesToSave.AddRange(CreateUpdateTree(child, vm, codes, n.Id, n.Depth, n.AccountType));
                    }
                }
            }
            return nodesToSave;
        }

        /// <summary>
        /// Returns (Id, Value) pairs for nodes whose value changed compared with the old view
        /// models, treating empty and zero as equal. For GroupAChart trees every node is returned
        /// with its raw value and no comparison.
        /// </summary>
        private List<SelectItem> BuildSelectItems(List<NodeUpdateModel> nodes, List<NodeViewModel> oldViewModels, TreeViewModel root)
        {
            var result = new List<SelectItem>();
            if (root.TreeType == TreeType.GroupAChart)
            {
                nodes.ForEach(a => result.Add(new SelectItem() { Value = a.Id, Text = a.Value }));
                return result;
            }
            foreach (var node in nodes)
            {
                var old = oldViewModels.FirstOrDefault(a => a.Id == node.Id);
                if (old != null)
                {
                    // Because && binds tighter than ||, the first test means both sides are empty.
                    // A node is skipped when both sides are empty, or when one side is empty and
                    // the other parses to zero. For example, old "" and new "0.00" is skipped.
                    // decimal.Parse uses the current culture and throws on text that is not a
                    // number.
                    if (string.IsNullOrEmpty(old.Value) && string.IsNullOrEmpty(node.Value) ||
                        (string.IsNullOrEmpty(old.Value) && decimal.Parse(node.Value) == 0) ||
                        (string.IsNullOrEmpty(node.Value) && decimal.Parse(old.Value) == 0))
                    {
                        continue;
                    }
                    // Empty values are set to "0" on the caller's old view model and node objects
                    // themselves, so those objects keep "0" after this method returns.
                    if (string.IsNullOrEmpty(old.Value))
                    {
                        old.Value = "0";
                    }
                    if (string.IsNullOrEmpty(node.Value))
                    {
                        node.Value = "0";
                    }
                    // The comparison is numeric, so "5" and "5.0" count as unchanged.
                    if (decimal.Parse(node.Value) == decimal.Parse(old.Value))
                    {
                        continue;
                    }
                }
                // A node with no old counterpart by Id is always included, and an empty value is
                // sent as "0".
                if (string.IsNullOrEmpty(node.Value))
                {
                    node.Value = "0";
                }
                result.Add(new SelectItem() { Value = node.Id, Text = node.Value });
            }
            return result;
        }
        /// <summary>
        /// Checks nodes for invalid codes in the formula
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="oldViewModels"></param>
        /// <param name="compType"></param>
        /// <returns></returns>
        private List<NodeErrorMessage> ValidateNodeCodes(List<NodeUpdateModel> nodes, List<NodeViewModel> oldViewModels, CompanyType compType)
        {
            var response = new List<NodeErrorMessage>();
            // Reassigning nodes changes only the local list. Each invalid code adds its own
            // NodeErrorMessage, so a node with two invalid codes gives two entries with the same
            // NodeId.
            nodes = nodes.PrepareNodeFormulasToSave(oldViewModels, compType);
            foreach (var node in nodes.Where(a => !string.IsNullOrEmpty(a.Formula)).ToList())
            {
                foreach (var invalidCode in node.InvalidCodes)
                {
                    var singleResponse = new NodeErrorMessage() { NodeId = node.ClientId };
                    var errorMessage = new ErrorMessage() { Code = ErrorCodes.NodeWithRequestedCodeIsNotExisted, PropertyName = "Code" };
                    errorMessage.KeyValues.Add(new KeyValuePair() { Key = "InvalidOperand", Value = invalidCode });
                    singleResponse.Errors.Add(errorMessage);
                    response.Add(singleResponse);
                }
            }
            return response;
        }

        private List<NodeValueForFormulaModel> BuildFormulaValues(List<NodeUpdateModel> nodes, NodeEditModel editModel, List<NodeViewModel> oldViewModels)
        {
            // Collects the referenced nodes first, then adds the period and tree context.
            // CashFlowTreeId is 0 for any tree other than a cash-flow tree. Every node with a
            // non-empty formula is listed as a destination.
            var nodeValuesForFormula = CollectFormulaNodes(nodes, oldViewModels, editModel.CompanyId, editModel.CompanyType);
            nodeValuesForFormula.PeriodId = editModel.PeriodId;
            nodeValuesForFormula.CompanyType = editModel.CompanyType;
            nodeValuesForFormula.IsCashFlowTree = editModel.Root.TreeType == TreeType.CashFlowTree;
            nodeValuesForFormula.CashFlowTreeId = editModel.Root.TreeType == TreeType.CashFlowTree ? editModel.Root.Id : 0;
            nodeValuesForFormula.DestinationNodes = nodes.Where(a => !string.IsNullOrEmpty(a.Formula)).Select(a => a.Id).ToList();
            return CallNodeValuesProcedure(nodeValuesForFormula);
        }

        /// <summary>
        /// Gathers the ownership entries from all formulas into one list and makes a single
        /// ownershipService call with it. Nodes with empty formulas, or formulas without ownership
        /// entries, add nothing to the list.
        /// </summary>
        private Dictionary<string, string> FilterImportRows(List<NodeUpdateModel> nodes, int periodId, int companyId, int orgHId)
        {
            var formulas = new List<KeyValuePair<string, Tuple<int, string, int>>>();
            foreach (var node in nodes)
            {
                if (string.IsNullOrEmpty(node.Formula))
                    continue;
                var percentNumbers = FormulaExtractor.ExtractOwnerships(node.Formula);
                if (CollectionHelpers.HasItems(percentNumbers))
                {
                    percentNumbers.ForEach(a => formulas.Add(a));
                }
            }
            return ownershipService.GetPercentages(companyId, periodId, formulas, orgHId);
        }

        /// <summary>
        /// Prepares nodes' values to be sent DB.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="oldViewModels"></param>
        /// <param name="companyId"></param>
        /// <param name="compType"></param>
        /// <returns></returns>
        private GetNodeValuesModel CollectFormulaNodes(List<NodeUpdateModel> nodes, List<NodeViewModel> oldViewModels, int companyId, CompanyType compType)
        {
            // Each code in a formula is matched to the first old view model with that Code. Its Id
            // is then added to the mapping, integrated or formulated list according to that node's
            // assignment type, and each list keeps no duplicates. A company type other than
            // Category or ThyType adds nothing.
            var result = new GetNodeValuesModel();

            foreach (var node in nodes)
            {
                //If it has no formula or formula is null handle another node
                if (string.IsNullOrEmpty(node.Formula))
                {
                    continue;
                }
                switch (compType)
                {
                    case CompanyType.Category://Category type company formula extracted here.
                        {
                            var result1 = FormulaExtractor.ExtractCodeDetails(node.Formula);
                            foreach (var nodeItem in result1)
                            {
                                // For Category companies each extracted entry holds the code at
                                // index 0 and the company id as text at index 1. int.Parse throws
                                // if that text is not an integer.
                                var a = new { code = nodeItem.Value[0], company = int.Parse(nodeItem.Value[1]) };
                                // Every referenced code is expected to match an old view model.
                                // The first match by Code decides the assignment type.
                                var oldNode = oldViewModels.FirstOrDefault(b => b.Code == a.code);
                                var method = oldNode.AssignmentType;
                                switch (method)
                                {
                                    case AssignmentType.Mapping:
                                        if (!result.MappingNodes.Contains(oldNode.Id))
                                        {
                                            result.MappingNodes.Add(oldNode.Id);
                                        }
                                        break;

                                    case AssignmentType.Value:
                                        // Integrated entries are kept unique per node and company
                                        // pair. The same node referenced for two companies
                                        // therefore gives two entries.
                                        if (!result.IntegratedNodes.Any(a1 => a1.NodeId == oldNode.Id && a1.CompanyId == a.company))
                                        {
                                            result.IntegratedNodes.Add(new SpGroupNodeUpdate() { NodeId = oldNode.Id, CompanyId = a.company });
                                        }
                                        break;

                                    case AssignmentType.Formula:
                                        if (!result.FormulatedNodes.Contains(oldNode.Id))
                                        {
                                            result.FormulatedNodes.Add(oldNode.Id);
                                        }
                                        break;

                                }
                            }
                            break;
                        }
                    case CompanyType.ThyType://Single company formula extracted here.
                        {
                            // For ThyType companies formulas carry codes only, so every integrated
                            // entry uses the editing companyId.
                            var result1 = FormulaExtractor.ExtractCodes(node.Formula);
                            foreach (var code in result1)
                            {
                                var oldNode = oldViewModels.FirstOrDefault(b => b.Code == code.Value);
                                var method = oldNode.AssignmentType;
                                switch (method)
                                {
                                    case AssignmentType.Mapping:
                                        if (!result.MappingNodes.Contains(oldNode.Id))
                                        {
                                            result.MappingNodes.Add(oldNode.Id);
                                        }
                                        break;

                                    case AssignmentType.Value:
                                        // Integrated entries here are kept unique by node alone,
                                        // because every entry shares the same company.
                                        if (!result.IntegratedNodes.Any(a => a.NodeId == oldNode.Id))
                                        {
                                            result.IntegratedNodes.Add(new SpGroupNodeUpdate() { NodeId = oldNode.Id, CompanyId = companyId });
                                        }
                                        break;

                                    case AssignmentType.Formula:
                                        if (!result.FormulatedNodes.Contains(oldNode.Id))
                                        {
                                            result.FormulatedNodes.Add(oldNode.Id);
                                        }
                                        break;

                                }
                            }
                            break;
                        }
                }

            }
            return result;
        }

        /// <summary>
        /// Turns the collected id lists into the database list types and runs
        /// SpGetNodeValuesForFormula through unitOfWork. The result is read into a list before it
        /// is returned.
        /// </summary>
        private List<NodeValueForFormulaModel> CallNodeValuesProcedure(GetNodeValuesModel model)
        {
            var input = new SpGetNodeValuesForFormulaInput()
            {
                PeriodId = model.PeriodId,
                CompanyType = model.CompanyType,
                IsCashFlowTree = model.IsCashFlowTree,
                CashFlowTreeId = model.CashFlowTreeId,
                MappingNodeIdList = model.MappingNodes.Select(a => new DbIdListModel() { Id = a }).ToList(),
                IntegratedNodeIdList = model.IntegratedNodes.Select(a => new DbGroupNodeUpdate() { NodeId = a.NodeId, CompanyId = a.CompanyId }).ToList(),
                FormulaNodeIdList = model.FormulatedNodes.Select(a => new DbIdListModel() { Id = a }).ToList(),
                DestNodeIdList = model.DestinationNodes.Select(a => new DbIdListModel() { Id = a }).ToList()
            };
            return unitOfWork.CallProcedure<NodeValueForFormulaModel>(Domino.DataLayer.Constants.SqlStoreProcedures.SpGetNodeValuesForFormula, input, false).ToList();
        }

        #endregion

    }
}
