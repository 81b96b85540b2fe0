/*
 * Writes validated node edits to the database and holds the database-backed checks and the tree
 * walk used while preparing them. UpdateNodes saves priorities, names and codes, account types and
 * cash-flow settings through SpNodeCrud. UpdateNodeValues and UpdateNodeFormula hand their nodes
 * to other helpers. All three first screen the batch with the NodeErrorMessage list from
 * validation. CollectNodeUpdates walks the submitted tree against the nodes ExtractInfoToUpdate
 * loaded, and ReplaceSelectItemGroups regenerates node codes until its check returns none. The
 * check methods turn rows from Account and Tree procedures into NodeErrorMessage entries.
 */
namespace Domino.ServiceLayer
{
    using System.Collections.Generic;
    using System.Linq;

    using AutoMapper;
    using Domino.DataLayer.Constants;
    using Domino.DataLayer.Contracts;
    using Domino.DataLayer.ProcedureInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;
    using Domino.ViewModels;
    using Domino.ViewModels.Utility;
    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.CommonResource.Enums;
    using Domino.CommonResource.Constants;

    /// <summary>
    /// The tree service.
    /// </summary>
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// The update nodes.
        /// </summary>
        /// <param name="nodes">
        /// The nodes.
        /// </param>
        /// <param name="model">
        /// The model.
        /// </param>
        /// <param name="errors">
        /// The errors.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        public List<int> UpdateNodes(List<NodeUpdateModel> nodes, NodeEditModel model, List<NodeErrorMessage> errors)
        {
            // Every later step works only on nodes that have a Priority, so when none has one
            // nothing at all is saved, not even renames or account types.
            List<int> response = new List<int>();
            List<NodeUpdateModel> priorityUpdateNodes = nodes.Where(a => a.Priority != null).ToList();
            if (!CollectionHelpers.HasItems(priorityUpdateNodes))
            {
                return response;
            }

            // Priorities are saved before the error filter below, so they are written even when
            // the batch carries a OneNodeCannotHaveTwoParent error.
            List<int> updateNodePriorityResult = this.UpdatePriorityConnections(priorityUpdateNodes, model.PeriodId);
            response.AddRange(updateNodePriorityResult);

            // Only errors tied to a node are considered.
            List<string> errorCodes = errors.Where(a => a.NodeId != null).SelectMany(a => a.Errors).Select(e => e.Code).Distinct().ToList();
            // The predicate never looks at the node itself. If any node-bound error carries
            // OneNodeCannotHaveTwoParent, every node is dropped and only the priority ids are
            // returned; otherwise all nodes pass.
            List<NodeUpdateModel> nodesToUpdate = priorityUpdateNodes.Where(a =>
                errorCodes.All(b => b != ErrorCodes.OneNodeCannotHaveTwoParent))
                .ToList();
            if (!CollectionHelpers.HasItems(nodesToUpdate))
            {
                return response;
            }

            // CompanyId is the value SaveRenamedNodes compares with each node's
            // CreatedByCategoryId, and NodesToUpdate supplies the stored version of each node.
            List<int> updatedNodsResult = this.SaveRenamedNodes(nodesToUpdate, model.NodesToUpdate, model.CompanyId, model.PeriodId);
            response.AddRange(updatedNodsResult);

            List<int> propertiesUpdate = UpdateAccountTypeConnections(nodesToUpdate, model.PeriodId);
            response.AddRange(propertiesUpdate);

            // Cash-flow settings are saved only for CashFlow trees.
            if (model.Root.TreeType == TreeType.CashFlow)
            {
                List<int> cashFlowResult = this.UpdateTreeNodeLinks(nodesToUpdate, model.PeriodId);
                response.AddRange(cashFlowResult);
            }

            // The result concatenates the ids returned by each procedure call, so an id can appear
            // more than once.
            return response;
        }

        /// <summary>
        /// The update node values.
        /// </summary>
        /// <param name="nodes">
        /// The nodes.
        /// </param>
        /// <param name="model">
        /// The model.
        /// </param>
        /// <param name="errors">
        /// The errors.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        public List<int> UpdateNodeValues(List<NodeUpdateModel> nodes, NodeEditModel model, List<NodeErrorMessage> errors)
        {
            List<int> response = new List<int>();
            // Values are written only for trees assigned by value, and not for Master companies on
            // BalanceSheetAssets or BalanceSheetLiabilities trees.
            if (model.Root.AssignmentType != AssignmentType.Value)
            {
                return response;
            }

            var shouldRestrict = new List<TreeType> { TreeType.BalanceSheetAssets, TreeType.BalanceSheetLiabilities };
            if (shouldRestrict.Contains(model.Root.TreeType) && model.CompanyType == CompanyType.Master)
            {
                return response;
            }

            List<string> errorCodes = errors.Where(a => a.NodeId != null).SelectMany(a => a.Errors).Select(e => e.Code).ToList();
            // Same all-or-nothing filter as in UpdateNodes, but over every node rather than only
            // those with a Priority.
            List<NodeUpdateModel> nodesToUpdateValue = nodes.Where(a => errorCodes.All(b => b != ErrorCodes.OneNodeCannotHaveTwoParent)).ToList();
            if (!CollectionHelpers.HasItems(nodesToUpdateValue))
            {
                return response;
            }

            // The Value of each returned item is reported as updated, and the list is then handed
            // to RefreshNodeValues with the company and tree.
            List<SelectItem> updateNodeValuesResult = this.BuildSelectItems(nodesToUpdateValue, model.NodesToUpdate, model.Root);

            if (CollectionHelpers.HasItems(updateNodeValuesResult))
            {
                response.AddRange(updateNodeValuesResult.Select(a => a.Value));
                RefreshNodeValues(updateNodeValuesResult, model.PeriodId, model.CompanyId, model.CompanyType, model.TreeId);
            }

            return response;
        }

        /// <summary>
        /// The update node formula.
        /// </summary>
        /// <param name="nodes">
        /// The nodes.
        /// </param>
        /// <param name="model">
        /// The model.
        /// </param>
        /// <param name="errors">
        /// The errors.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        public List<int> UpdateNodeFormula(List<NodeUpdateModel> nodes, NodeEditModel model, List<NodeErrorMessage> errors)
        {
            List<int> response = new List<int>();
            // Only formula-assigned trees are written here.
            if (model.Root.AssignmentType != AssignmentType.Formula)
            {
                return response;
            }

            List<string> errorCodes = errors.Where(a => a.NodeId != null).SelectMany(a => a.Errors).Select(e => e.Code).Distinct().ToList();
            // An InvalidFormulaIntersection error on any node also blocks the whole batch, since
            // the predicate ignores the node.
            List<NodeUpdateModel> nodesToUpdateFormula = nodes.Where(a => errorCodes.All(b =>
                b != ErrorCodes.OneNodeCannotHaveTwoParent &&
                b != ErrorCodes.InvalidFormulaIntersection)).ToList();
            if (!CollectionHelpers.HasItems(nodesToUpdateFormula))
            {
                return response;
            }

            // Referenced nodes are looked up from the codes in all nodes passed in. Because the
            // filter keeps all or none, this set equals the filtered one whenever this line runs.
            List<NodeViewModel> formulaNodes = GetNodesByCodeList(nodes.ExtractFormulaCodes(model.CompanyType), model.PeriodId);
            ApplyNodeUpdates(nodesToUpdateFormula, model, formulaNodes);

            // The Ids of all written nodes are returned, and CalculateGroupNodeAncestors is run
            // for them in this tree and period.
            response.AddRange(nodesToUpdateFormula.Select(a => a.Id));
            if (CollectionHelpers.HasItems(response))
            {
                CalculateGroupNodeAncestors(response, model.TreeId, model.PeriodId);
            }

            return response;
        }

        /// <summary>
        /// The update nodes if exists.
        /// </summary>
        /// <param name="userNodeUpdates">
        /// The user node updates.
        /// </param>
        /// <param name="parentNodes">
        /// The parent nodes.
        /// </param>
        /// <param name="masterCategoryId">
        /// The master category id.
        /// </param>
        /// <param name="periodId">
        /// The period id.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        private List<int> SaveRenamedNodes(List<NodeUpdateModel> userNodeUpdates, List<NodeViewModel> parentNodes, int masterCategoryId, int periodId)
        {
            List<int> response = new List<int>();

            // New nodes (Id 0) are skipped, as are nodes not found among the stored nodes passed
            // in.
            List<NodeUpdateModel> nodeToMap = userNodeUpdates.Where(a => a.Id > 0).ToList();
            if (!CollectionHelpers.HasItems(nodeToMap))
            {
                return response;
            }

            var dbNodes = new List<DbNode>();

            foreach (NodeUpdateModel userNodeUpdateInput in nodeToMap)
            {
                NodeUpdateModel nodeUpdateModel = userNodeUpdateInput;
                NodeViewModel nodeWithUserCategory = parentNodes.FirstOrDefault(a => a.Id == nodeUpdateModel.Id);
                if (nodeWithUserCategory == null)
                {
                    continue;
                }

                DbNode dbNodeToAdd = mapper.Map<DbNode>(nodeUpdateModel);

                // If the node was created by the given category, the new name replaces the stored
                // one. Otherwise the stored name is kept and the new name goes into AliasName
                // below.
                dbNodeToAdd.Name = nodeWithUserCategory.CreatedByCategoryId == masterCategoryId ? nodeUpdateModel.Name : nodeWithUserCategory.Name;
                // Example with stored Code A1 and DisplayCode B1: new code C1 gives C1, new code
                // A1 or B1 keeps B1, and an empty new code gives null. With Code and DisplayCode
                // both A1, new code A1 gives null.
                dbNodeToAdd.AliasCode = nodeUpdateModel.Code != nodeWithUserCategory.Code && nodeUpdateModel.Code != nodeWithUserCategory.DisplayCode
                    ? string.IsNullOrEmpty(nodeUpdateModel.Code)
                        ? null
                        : nodeUpdateModel.Code
                    : nodeWithUserCategory.Code != nodeWithUserCategory.DisplayCode
                        ? nodeWithUserCategory.DisplayCode
                        : null;
                dbNodeToAdd.AliasName = nodeWithUserCategory.CreatedByCategoryId != masterCategoryId ? nodeUpdateModel.Name : null;
                // DateTime.Now is the server's local time.
                dbNodeToAdd.TimeCreated = System.DateTime.Now;

                dbNodes.Add(dbNodeToAdd);
            }

            // All mapped nodes go to SpNodeCrud in one Save call; the call is made even when every
            // node was skipped and the list is empty.
            response = this.unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud, new SpNodeCrudInput { ActionType = NodeActionType.Save, Nodes = dbNodes, PeriodId = periodId }).ToList();

            return response;
        }

        /// <summary>
        /// The update property by id.
        /// </summary>
        /// <param name="nodesToAdd">
        /// The nodes to add.
        /// </param>
        /// <param name="periodId">
        /// The period id.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        private List<int> UpdateAccountTypeConnections(List<NodeUpdateModel> nodesToAdd, int periodId)
        {
            List<int> response = new List<int>();

            // Only nodes carrying an AccountType are sent, which lets the enum be cast to its int
            // value below.
            List<NodeUpdateModel> validItems = nodesToAdd.Where(a => a.AccountType != null).ToList();
            if (!CollectionHelpers.HasItems(validItems))
            {
                return response;
            }

            List<ValueConnection> nodeTypeConnection = new List<ValueConnection>();
            ValueConnection conn;
            foreach (NodeUpdateModel nodeUpdateModel in validItems)
            {
                conn = new ValueConnection
                {
                    FirstItem = nodeUpdateModel.Id,
                    SecondItem = (int)nodeUpdateModel.AccountType
                };
                nodeTypeConnection.Add(conn);
            }

            // Goes through the ValueConnection overload of BuildCompanyNodeValues, which saves the
            // id/account-type pairs with the AccountTypeUpdate action.
            response = this.BuildCompanyNodeValues(nodeTypeConnection, periodId);
            return response;
        }

        /// <summary>
        /// The update account type by id.
        /// </summary>
        /// <param name="convertedList">
        /// The converted list.
        /// </param>
        /// <param name="periodId">
        /// The period id.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        private List<int> BuildCompanyNodeValues(List<ValueConnection> convertedList, int periodId)
        {
            // Each pair is copied into DbValueConnection, the type SpNodeCrud takes, and all pairs
            // are sent in one AccountTypeUpdate call for the period.
            return this.unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud, new SpNodeCrudInput { ActionType = NodeActionType.AccountTypeUpdate, NodeSpecialInfo = convertedList.Select(a => new DbValueConnection { FirstItem = a.FirstItem, SecondItem = a.SecondItem }).ToList(), PeriodId = periodId }).ToList();
        }

        /// <summary>
        /// The update node values.
        /// </summary>
        /// <param name="nodeList">
        /// The node list.
        /// </param>
        /// <param name="periodId">
        /// The period id.
        /// </param>
        /// <param name="isMasterCategory">
        /// The is master category.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        private List<int> SaveNodeCommonInfo(List<SelectItem> nodeList, int periodId, bool isMasterCategory)
        {
            // isMasterCategory selects ValueUpdate, otherwise ValueUpdateWithForeign; each
            // SelectItem is sent as a Text/Value pair in one call.
            return this.unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud, new SpNodeCrudInput { ActionType = isMasterCategory ? NodeActionType.ValueUpdate : NodeActionType.ValueUpdateWithForeign, NodeCommonInfo = nodeList.Select(a => new DbSelectItem { Text = a.Text, Value = a.Value }).ToList(), PeriodId = periodId }).ToList();
        }

        /// <summary>
        /// The get nodes with error codes.
        /// </summary>
        /// <param name="nodeIds">
        /// The node ids.
        /// </param>
        /// <param name="treeId">
        /// The tree id.
        /// </param>
        /// <param name="periodId">
        /// The period id.
        /// </param>
        /// <param name="companyType">
        /// The company type.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        private List<NodeErrorMessage> CheckAccountTypeChangeErrors(List<int> nodeIds, int treeId, int periodId, CompanyType companyType)
        {
            List<NodeErrorMessage> response = new List<NodeErrorMessage>();
            // The procedure returns LeafUsage rows. Each row becomes its own message, so a node
            // appearing in several rows gets several messages.
            List<LeafUsage> listResult = this.unitOfWork.CallProcedure<LeafUsage>(
                "Account.SpCheckNodeBeforeAccountTypeChange",
                new SpCheckNodeBeforeAccountTypeChangeInput
                {
                    TreeId = treeId,
                    PeriodId = periodId,
                    CompanyType = companyType,
                    Nodes = nodeIds.Select(b => new DbIdListModel { Id = b }).ToList()
                }).ToList();
            if (!CollectionHelpers.HasItems(listResult))
            {
                return response;
            }

            NodeErrorMessage nodeError;
            ErrorMessage error;
            foreach (LeafUsage oneResult in listResult)
            {
                nodeError = new NodeErrorMessage
                {
                    NodeId = oneResult.NodeId.ToString()
                };

                error = new ErrorMessage
                {
                    Code = ErrorCodes.ForbiddenAccountTypeChangeDueToFormula,
                    PropertyName = Fields.AccountType
                };
                // Example: NodeName Cash and NodeCode 100 give the Item value 'Cash (100)'.
                error.KeyValues.Add(new KeyValuePair { Key = Fields.Item, Value = oneResult.NodeName + " (" + oneResult.NodeCode + ")" });
                error.KeyValues.Add(new KeyValuePair { Key = Fields.Leaf, Value = oneResult.ItemName });
                nodeError.Errors.Add(error);
                response.Add(nodeError);
            }

            return response;
        }

        /// <summary>
        /// The update node priority.
        /// </summary>
        /// <param name="updatedNodesModel">
        /// The updated nodes model.
        /// </param>
        /// <param name="periodId">
        /// The period id.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        private List<int> UpdatePriorityConnections(List<NodeUpdateModel> updatedNodesModel, int periodId)
        {
            List<int> response = new List<int>();
            // Filtering again keeps the method correct for callers that pass nodes without a
            // Priority; UpdateNodes has already filtered its list.
            List<NodeUpdateModel> validItems = updatedNodesModel.Where(a => a.Priority != null).ToList();
            if (!CollectionHelpers.HasItems(validItems))
            {
                return response;
            }

            List<DbValueConnection> nodePriorityConnection = new List<DbValueConnection>();
            DbValueConnection conn;
            foreach (NodeUpdateModel nodeUpdateModel in validItems)
            {
                conn = new DbValueConnection
                {
                    FirstItem = nodeUpdateModel.Id,
                    SecondItem = nodeUpdateModel.Priority
                };
                nodePriorityConnection.Add(conn);
            }

            // Every (node Id, Priority) pair is saved in a single PriorityUpdate call.
            response = this.unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud, new SpNodeCrudInput { ActionType = NodeActionType.PriorityUpdate, NodeSpecialInfo = nodePriorityConnection, PeriodId = periodId }).ToList();

            return response;
        }

        /// <summary>
        /// The update flow type.
        /// </summary>
        /// <param name="updateModel">
        /// The update model.
        /// </param>
        /// <param name="periodId">
        /// The period id.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        private List<int> UpdateTreeNodeLinks(List<NodeUpdateModel> updateModel, int periodId)
        {
            List<int> response = new List<int>();
            // Only nodes flagged with the CashFlowCalculation modification are sent, each paired
            // with its CashFlowCalculation cast to int.
            List<NodeUpdateModel> validItems = updateModel.Where(a => a.ModificationTypes.Contains(ModificationType.CashFlowCalculation)).ToList();
            if (!CollectionHelpers.HasItems(validItems))
            {
                return response;
            }

            response = this.unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud, new SpNodeCrudInput { ActionType = NodeActionType.FlowTypeUpdate, PeriodId = periodId, NodeSpecialInfo = validItems.Select(a => new DbValueConnection { FirstItem = a.Id, SecondItem = (int) a.CashFlowCalculation }).ToList() }).ToList();

            return response;
        }

        /// <summary>
        /// The search cash flow period errors.
        /// </summary>
        /// <param name="nodesToCheck">
        /// The nodes to check.
        /// </param>
        /// <param name="periodId">
        /// The period id.
        /// </param>
        /// <param name="modificationType">
        /// The modification type.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        private List<NodeErrorMessage> CheckPeriodChangeErrors(List<int> nodesToCheck, int periodId, ModificationType modificationType)
        {
            List<NodeErrorMessage> response = new List<NodeErrorMessage>();

            // Each returned item becomes one message. Its Value is the NodeId and its Text the
            // Node key value, and CheckFormulas parses that NodeId back to an int.
            IList<SelectItem> cfResult = this.unitOfWork.CallProcedure<SelectItem>(
                "Tree.SpChecksOnTree",
                new SpChecksOnTreeInput
                {
                    CheckType = TreeCheckType.CheckCashFlowChangesForPeriod,
                    PeriodId = periodId,
                    NodeIdList = nodesToCheck.Select(a => new DbIdListModel { Id = a }).ToList()
                });

            if (cfResult.Any())
            {
                foreach (SelectItem oneResult in cfResult)
                {
                    NodeErrorMessage nodeError = new NodeErrorMessage { NodeId = oneResult.Value.ToString() };
                    // Only CashFlowTypeFromProfile gets ForbiddenCashFlowTypeChangeDueToPeriod.
                    // Every other type, including the Delete and Formula passed by the callers
                    // here, gets ForbiddenCashFlowFormulaChangeDueToPeriod.
                    ErrorMessage error = new ErrorMessage
                    {
                        PropertyName = Fields.CashFlowType,
                        Code = modificationType == ModificationType.CashFlowTypeFromProfile ? ErrorCodes.ForbiddenCashFlowTypeChangeDueToPeriod : ErrorCodes.ForbiddenCashFlowFormulaChangeDueToPeriod
                    };
                    error.KeyValues.Add(new KeyValuePair { Key = Fields.Node, Value = oneResult.Text });
                    nodeError.Errors.Add(error);
                    response.Add(nodeError);
                }
            }

            return response;
        }

        /// <summary>
        /// The map inputs to view models.
        /// </summary>
        /// <param name="createModelInput">
        /// The create model input.
        /// </param>
        /// <param name="createModelList">
        /// The create model list.
        /// </param>
        /// <param name="companyCode">
        /// The company code.
        /// </param>
        /// <param name="collectedNodes">
        /// The nodes already collected, among them new parents of new nodes.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        private List<NodeUpdateModel> CollectNodeUpdates(NodeUpdateModel createModelInput, NodeEditModel createModelList, List<SelectItem> companyCode, List<NodeUpdateModel> collectedNodes)
        {
            // Handles one submitted node in one of three ways, tested in order: an existing node
            // found in NodesToUpdate, a copy found in NodesToCopy, or a new node with Id 0. A node
            // with a positive Id found in neither list yields nothing.
            List<NodeUpdateModel> response = new List<NodeUpdateModel>();
            NodeViewModel parentToAssign;
            if (createModelInput.Id > 0 && createModelList.NodesToUpdate.Any(a => a.Id == createModelInput.Id))
            {
                NodeViewModel currentNode = createModelList.NodesToUpdate.FirstOrDefault(a => a.Id == createModelInput.Id);
                // Only this branch recurses into the children; the copy and new-node branches pass
                // the node to CopyChildNodes, CreateConsolidatedNodes or CreateUpdateTree without
                // recursing here.
                response.Add(this.ApplyChanges(createModelInput, currentNode));
                if (CollectionHelpers.HasItems(createModelInput.Children))
                {
                    foreach (NodeUpdateModel oneChild in createModelInput.Children)
                    {
                        // The same collectedNodes list is passed down unchanged; nodes produced
                        // inside this call join it only after the top-level call returns to
                        // CompleteNodesToUpdate.
                        response.AddRange(this.CollectNodeUpdates(oneChild, createModelList, companyCode, collectedNodes));
                    }
                }
            }
            else if (createModelInput.Id > 0 && createModelList.NodesToCopy.Any(a => a.Id == createModelInput.Id))
            {
                // Id here is the source id that ExtractInfoToUpdate copied from GroupId. The
                // parent is expected in ParentsOfNewNodesList, because its Id and Depth are read
                // directly.
                NodeViewModel directParent = createModelList.ParentsOfNewNodesList.FirstOrDefault(a => a.Id == createModelInput.ParentId);

                NodeViewModel copiedNode = createModelList.NodesToCopy.FirstOrDefault(a => a.Id == createModelInput.Id);
                response.AddRange(this.CopyChildNodes(createModelList, createModelInput, copiedNode, companyCode, directParent.Id, directParent.Depth));
            }
            else if (createModelInput.Id == 0)
            {
                // The parent is looked for first among the loaded parents, then by ClientParentId
                // among already collected nodes, for a parent that is itself new in this batch.
                parentToAssign = createModelList.ParentsOfNewNodesList.FirstOrDefault(a => a.Id == createModelInput.ParentId);
                if (parentToAssign == null)
                {
                    parentToAssign =
                        this.mapper.Map<NodeViewModel>(collectedNodes.FirstOrDefault(a => a.ClientId == createModelInput.ClientParentId));
                }

                // New nodes take the tree's value type.
                createModelInput.ValueType = createModelList.Root.ValueType;

                // Blank-template nodes go to CreateConsolidatedNodes; all others go to
                // CreateUpdateTree, which also receives the parent's AccountType.
                response.AddRange(createModelInput.NodeTemplate == NodeTemplate.Blank
                    ? this.CreateConsolidatedNodes(createModelInput, createModelList, companyCode, parentToAssign.Id, parentToAssign.Depth)
                    : this.CreateUpdateTree(createModelInput, createModelList, companyCode, parentToAssign.Id, parentToAssign.Depth, parentToAssign.AccountType));
            }

            return response;
        }

        /// <summary>
        /// Replaces the items found again by their new codes until none are found.
        /// </summary>
        /// <param name="updatedNodes">
        /// Nodes to search
        /// </param>
        /// <param name="periodId">
        /// Period Id
        /// </param>
        /// <param name="companyId">
        /// Company Id
        /// </param>
        private void ReplaceSelectItemGroups(List<SelectItem> updatedNodes, int periodId, int companyId)
        {
            // The second argument is handed to GenerateNodeCodes and the third to the SelectItem
            // overload of BuildCompanyNodeValues. CompleteNodesToUpdate passes the root pattern
            // and the period id in those places.
            if (!CollectionHelpers.HasItems(updatedNodes))
            {
                return;
            }

            // Texts are trimmed and upper-cased for the check, while updatedNodes keeps them as
            // generated.
            List<SelectItem> validTexts = updatedNodes.Select(
                    a => new SelectItem
                    {
                        Text = a.Text != null ? a.Text.Trim().ToUpper() : null,
                        Value = a.Value
                    }).ToList();

            List<SelectItem> result = this.BuildCompanyNodeValues(validTexts, companyId);
            while (CollectionHelpers.HasItems(result))
            {
                List<string> textItems = result.Select(a => a.Text).ToList();
                // Every item whose Text equals a returned text is removed, and as many new codes
                // are generated as texts were returned. The whole list is then checked again, and
                // the loop ends only when the check returns nothing.
                updatedNodes.RemoveAll(a => textItems.Any(b => b == a.Text));
                updatedNodes.AddRange(this.GenerateNodeCodes(textItems.Count, periodId));
                validTexts = updatedNodes.Select(
                    a => new SelectItem
                    {
                        Text = a.Text != null ? a.Text.Trim().ToUpper() : null,
                        Value = a.Value
                    }).ToList();

                result = this.BuildCompanyNodeValues(validTexts, companyId);
            }
        }
    }
}
