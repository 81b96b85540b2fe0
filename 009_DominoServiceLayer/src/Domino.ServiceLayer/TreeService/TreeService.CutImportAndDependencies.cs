/*
 * Moves a tree node under a new parent and recalculates the affected ancestors, exports a tree's
 * or branch's node values to Excel and imports them back, and runs tree checks through stored
 * procedures. The import is a sequence of calls on one TreeExcelImportModel:
 * CompeleteImportNodeValueModel fills in the tree fields, ValidationBeforeImportNodeValues checks
 * them, MakeNodeValuesReadyToImport reads and filters the file rows, and ImportNodeValues writes
 * the values. Export and import resolve the incoming id the same way: an id that is not a tree is
 * taken as a branch node, and its root tree is loaded instead. A branch id of 0 means the whole
 * tree. Dependency reporting publishes progress through processService after each report and stops
 * early once the process is no longer running.
 */
using Domino.DataLayer.Constants;
using AutoMapper;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.FileIO.Excel;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Constants = Domino.CommonResource.Constants;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.ViewModels.Contracts;
using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.Utility;
using Domino.ViewModels.Utility;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.Security.Utility;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Returns the ids of the moved node, its old parent and its new parent, so the caller
        /// knows which nodes changed.
        /// </summary>
        public List<int> CutNodes(NodePasteModel model)
        {
            var node = GetNode(model.NodeId, model.PeriodId);
            var parentsWithChanges = new List<NodeViewModel>();

            // When neither parent is the tree root, both are loaded in one call; a parent that is
            // the tree itself is loaded through GetTree instead of GetNode.
            if (node.ParentId != model.TreeId && model.NewParentId != model.TreeId)
                parentsWithChanges = GetNodesByIdList(new List<int> { model.NewParentId, node.ParentId.Value }, model.PeriodId);
            else
            {
                parentsWithChanges.Add(node.ParentId != model.TreeId ? GetNode(node.ParentId.Value, model.PeriodId) : GetTree<NodeViewModel>(node.ParentId.Value, model.PeriodId));
                parentsWithChanges.Add(model.NewParentId == model.TreeId ? GetTree<NodeViewModel>(model.NewParentId, model.PeriodId) : GetNode(model.NewParentId, model.PeriodId));
            }

            // Parents are matched by id, not by list position. This must run before node.ParentId
            // is overwritten below, because it still needs the old parent id.
            var oldParent = parentsWithChanges.FirstOrDefault(f => f.Id == node.ParentId);
            var newParent = parentsWithChanges.FirstOrDefault(f => f.Id == model.NewParentId);

            // The in-memory node is updated so RefreshPasteAncestors sees the new position; for
            // example, a new parent at depth 2 puts the node at depth 3.
            node.ParentId = model.NewParentId;
            node.Depth = newParent.Depth + 1;

            // The old parent id is passed explicitly, because node.ParentId already holds the new
            // parent.
            CutNodeInDatabase(model.NodeId, model.PeriodId, oldParent.Id, model.NewParentId);

            RefreshPasteAncestors(model, node, newParent, oldParent);

            return new List<int> { node.Id, oldParent.Id, newParent.Id };
        }

        /// <summary>
        /// The arguments are the node, the period, the old parent and the new parent, in that
        /// order; c maps to OldParent and d maps to NewParent.
        /// </summary>
        private void CutNodeInDatabase(int a, int b, int c, int d)
        {
            unitOfWork.CallProcedure(SqlStoreProcedures.SpCutNode, new SpCutNodeInput
            {
                NodeId = a,
                PeriodId = b,
                NewParent = d,
                OldParent = c
            });
        }

        /// <summary>
        /// Custom and MainAccountsOneSideBalance trees are left unchanged. For other trees, the
        /// moved node and one id on the old parent's side are recalculated.
        /// </summary>
        private void RefreshPasteAncestors(NodePasteModel model, NodeViewModel node, NodeViewModel newParent, NodeViewModel oldParent)
        {
            if (node.TreeType == TreeType.Custom || node.TreeType == TreeType.MainAccountsOneSideBalance)
                return;
            int parentId;
            var re = new List<int> { node.Id };

            // If GetSingleNodeId returns 0 for the old parent, the old parent gets a value written
            // directly and becomes the second start point. Otherwise the returned id is used as
            // the start point.
            if ((parentId = GetSingleNodeId(oldParent.Id, model.PeriodId)) == 0)
            {
                // The written value is the moved node's code when the node and the new parent
                // share a root, and the new parent's code otherwise.
                SetNodeValue(new NodeSetValue
                {
                    AssignmentType = oldParent.AssignmentType,
                    CompanyId = model.CompanyId,
                    Id = oldParent.Id,
                    PeriodId = model.PeriodId,
                    TreeId = oldParent.RootId.Value,
                    Value = node.RootId == newParent.RootId ? node.Code : newParent.Code,
                    ValueType = oldParent.ValueType
                });
                re.Add(oldParent.Id);
            }
            else
                re.Add(parentId);

            // Both start points are recalculated within the moved node's root tree for the given
            // period.
            CalculateGroupNodeAncestors(re, node.RootId.Value, model.PeriodId);
        }

        /// <summary>
        /// On a validation failure, the result holds the error and an empty Model. Otherwise the
        /// excel writer's result replaces it completely.
        /// </summary>
        public ReturnModel<string> GetTreeExcel(TreeExcelInfo model)
        {
            var re = new ReturnModel<string>
            {
                Model = string.Empty
            };

            // A branch id of 0 exports the whole tree. If model.Id is not a tree, it is treated as
            // a node, and that node's branch is exported from its root tree.
            int branchId = 0;
            var tree = GetTree<TreeViewModel>(model.Id, model.PeriodId);
            if (tree == null)
            {
                var node = GetNode(model.Id, model.PeriodId);
                branchId = model.Id;
                tree = GetTree<TreeViewModel>(node.RootId.Value, model.PeriodId);
            }
            // The input model's Name is overwritten with the tree name.
            model.Name = tree.Name;

            // Only trees with AssignmentType Export pass. The import validation applies the same
            // check.
            var error = ValidateTreeExportable(tree);
            if (error != null)
            {
                re.Errors.Add(error);
                return re;
            }

            var rows = GetTableExportRowsData(model, tree.Id, branchId);

            var profile = new NodeValueExcelProfile();
            // The rows are shaped by the NodeValueExcelProfile columns, and the same profile
            // supplies the sheet's entity type.
            var reportRows = rows.CreateReportRows(profile.ReportColumns);

            var request = new ExcelRequestModel
            {
                ExcelType = profile.ReportEntity,
                ReportColumns = profile.ReportColumns,
                ReportRows = reportRows,
                SheetName = tree.Name
            };

            re = excelWriter.GenerateExcel(request);
            return re;
        }

        /// <summary>
        /// Must run before ValidationBeforeImportNodeValues and MakeNodeValuesReadyToImport, which
        /// read Root, TreeId, BranchId and ValueType from the model. The id is resolved the same
        /// way as in GetTreeExcel.
        /// </summary>
        public void CompeleteImportNodeValueModel(TreeExcelImportModel model)
        {
            int branchId = 0;
            var tree = GetTree<TreeViewModel>(model.Id, model.PeriodId);
            if (tree == null)
            {
                var node = GetNode(model.Id, model.PeriodId);
                branchId = model.Id;
                tree = GetTree<TreeViewModel>(node.RootId.Value, model.PeriodId);
            }

            model.BranchId = branchId;
            model.TreeId = tree.Id;
            model.ValueType = tree.ValueType;
            model.TreeType = tree.TreeType;
            model.Name = tree.Name;
            model.Root = tree;
        }

        /// <summary>
        /// Returns null when the import may go ahead, and otherwise the first error found.
        /// </summary>
        public ErrorMessage ValidationBeforeImportNodeValues(TreeExcelImportModel model)
        {
            if (model.FileBytes == null)
                return new ErrorMessage { Code = Constants.ErrorCodes.UnacceptableFileContent };

            var exportValidation = ValidateTreeExportable(model.Root);
            if (exportValidation != null)
                return exportValidation;

            // The tree's own entry from BuildCompanyNodeValues must have Text that parses as a
            // true boolean. For example, "True" passes, while "False", unparsable text or a
            // missing entry (read as an empty string) all give NoNodeToImport.
            var complete = BuildCompanyNodeValues(new List<int> { model.TreeId }, model.PeriodId).FirstOrDefault(w => w.Value == model.TreeId)?.Text ?? string.Empty;
            bool isComplete;
            if (!bool.TryParse(complete, out isComplete) || !isComplete)
                return new ErrorMessage { Code = Constants.ErrorCodes.NoNodeToImport };

            return null;
        }

        /// <summary>
        /// Item2 holds the error. A read error is returned as-is, together with any rows the reader
        /// produced.
        /// </summary>
        public Tuple<List<NodeExcelRow>, ErrorMessage> MakeNodeValuesReadyToImport(TreeExcelImportModel model)
        {
            var fileInfo = ReadImportFile(model);
            if (fileInfo.Item2 != null)
                return fileInfo;

            // A null or empty filter result is reported as NoRelatedNodeToImport, with an empty
            // row list rather than null.
            var nodes = FilterImportRows(fileInfo.Item1, model.PeriodId, model.TreeId, model.BranchId);
            if (nodes == null || !nodes.Any())
            {
                var erMessage = new ErrorMessage
                {
                    Code = Constants.ErrorCodes.NoRelatedNodeToImport
                };
                return new Tuple<List<NodeExcelRow>, ErrorMessage>(new List<NodeExcelRow>(), erMessage);
            }

            return new Tuple<List<NodeExcelRow>, ErrorMessage>(nodes, null);
        }

        public void ImportNodeValues(TreeExcelImportModel model, List<NodeExcelRow> nodes)
        {
            // Rows with a null Value are left out, so only the cells that have values are sent to
            // RefreshNodeValues, keyed by the node id that FilterImportRows assigned.
            var selectItems = nodes.Where(w => w.Value != null).Select(s => new SelectItem
            {
                Value = s.Id,
                Text = s.Value
            }).ToList();

            RefreshNodeValues(selectItems, model.PeriodId, model.CompanyId, model.CompanyType, model.TreeId);
        }

        private List<NodeExcelRow> GetTableExportRowsData(TreeExcelInfo model, int treeId, int branchId)
        {
            // Starts from the branch when one is given, otherwise from the tree. When GetAll is
            // false, only leaves are kept.
            var nodes = GetNodesDescendents(new List<int> { branchId == 0 ? treeId : branchId }, model.PeriodId, true, true);
            if (!model.GetAll)
                nodes = nodes.Where(n => n.IsLeaf).ToList();

            // The display code and display name are used when they are non-empty, with the plain
            // code and name as fallbacks.
            return nodes.Select(n => new NodeExcelRow
            {
                Id = n.Id,
                ValueType = n.ValueType,
                Code = string.IsNullOrEmpty(n.DisplayCode) ? n.Code : n.DisplayCode,
                Name = string.IsNullOrEmpty(n.DisplayName) ? n.Name : n.DisplayName,
                Path = n.Path,
                Value = n.Value
            }).ToList();
        }

        private ErrorMessage ValidateTreeExportable(TreeViewModel tree)
        {
            // A null tree means the id matched neither a tree nor a node's root, and is reported
            // as RecordNotFound.
            if (tree == null)
                return new ErrorMessage { Code = Constants.ErrorCodes.RecordNotFound };

            if (tree.AssignmentType != AssignmentType.Export)
                return new ErrorMessage { Code = Constants.ErrorCodes.TreeIsNotExportable };

            return null;
        }

        private Tuple<List<NodeExcelRow>, ErrorMessage> ReadImportFile(TreeExcelImportModel model)
        {
            ErrorMessage error;
            // The value type comes from the tree that CompeleteImportNodeValueModel resolved, and
            // is passed to the reader along with the file bytes and type.
            var rows = excelReader.ImportNodeValues(model.FileBytes, model.FileType, model.ValueType, out error);
            return new Tuple<List<NodeExcelRow>, ErrorMessage>(rows, error);
        }

        /// <summary>
        /// Keeps only the rows whose code matches a node of this tree, and sets each kept row's Id
        /// from that node. Returns null when nothing matches.
        /// </summary>
        private List<NodeExcelRow> FilterImportRows(List<NodeExcelRow> rows, int periodId, int treeId, int branchId)
        {
            var codes = rows.Select(s => s.Code).ToList();

            if (branchId != 0)
            {
                // For a branch import, the codes are narrowed to the nodes at the shallowest leaf
                // depth of the branch. For example, if the branch has leaves at depths 3 and 4,
                // only depth-3 codes are accepted.
                var branch = GetNodesDescendents(new List<int> { branchId }, periodId, false, false);
                var minDepth = branch.Where(w => w.IsLeaf).Min(m => m.Depth);
                var branchCodes = branch.Where(w => w.Depth == minDepth).Select(s => s.Code).ToList();
                codes = codes.Intersect(branchCodes).ToList();
            }

            var nodes = GetNodesByCodeList(codes, periodId);
            // A code can match nodes in other trees of the same period, so the matches are limited
            // to those whose root is this tree.
            nodes = nodes.Where(w => w.RootId == treeId).ToList();
            if (!nodes.Any())
                return null;

            rows = rows.Where(f => nodes.Any(ff => ff.Code == f.Code)).ToList();
            // Each row takes the Id of the first node with its code, so rows that repeat a code
            // all get the same Id. The row objects themselves are modified.
            rows.ForEach(f => f.Id = nodes.First(ff => ff.Code == f.Code).Id);
            return rows;
        }

        public bool NodeIsParent(int id, int periodId)
        {
            // The procedure's first integer is converted to a boolean; an empty result gives 0 and
            // therefore false.
            return Convert.ToBoolean(unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpChecksOnTree, new SpChecksOnTreeInput
            {
                CheckType = TreeCheckType.NodeIsParent,
                NodeId = id,
                PeriodId = periodId
            }).FirstOrDefault());
        }

        public List<SelectItem> GetTreesWithIncompleteMapping(int periodId)
        {
            return unitOfWork.CallProcedure<SelectItem>(SqlStoreProcedures.SpChecksOnTree, new SpChecksOnTreeInput
            {
                CheckType = TreeCheckType.GetIncompleteTrees,
                PeriodId = periodId
            }).ToList();
        }

        public List<CommonSelectItem<string>> GetNotExistedNodesInPeriod(int periodId, int currentPeriodId, List<string> currentNodes)
        {
            // Duplicate codes are removed before they are sent as the NodeCodes table parameter.
            return unitOfWork.CallProcedure<CommonSelectItem<string>>(SqlStoreProcedures.SpChecksOnTree, new SpChecksOnTreeInput
            {
                CheckType = TreeCheckType.CheckForNotExistedNodesInPeriod,
                CurrentPeriodId = currentPeriodId,
                PeriodId = periodId,
                NodeCodes = currentNodes.Distinct().Select(s => new DbSelectItem
                {
                    Text = s
                }).ToList()
            }).ToList();
        }

        private List<LeafUsage> GetLeafUsages(int periodId, List<int> nodeIds)
        {
            // Runs the NodeUsedInEducations check on the listed node ids within the period.
            return unitOfWork.CallProcedure<LeafUsage>(SqlStoreProcedures.SpChecksOnTree, new SpChecksOnTreeInput
            {
                CheckType = TreeCheckType.NodeUsedInEducations,
                PeriodId = periodId,
                NodeIdList = nodeIds.Select(s => new DbIdListModel
                {
                    Id = s
                }).ToList()
            }).ToList();
        }

        private List<ValueConnection> GetValueConnections(int periodId, List<int> nodeIds)
        {
            // Runs the GetRelatedAccountTree check on the listed node ids within the period.
            return unitOfWork.CallProcedure<ValueConnection>(SqlStoreProcedures.SpChecksOnTree, new SpChecksOnTreeInput
            {
                CheckType = TreeCheckType.GetRelatedAccountTree,
                NodeIdList = nodeIds.Select(s => new DbIdListModel
                {
                    Id = s
                }).ToList(),
                PeriodId = periodId
            }).ToList();
        }

        /// <summary>
        /// Creates a leaf under the paired parent for each balance group whose code is not yet in
        /// the period. Each group is marked either with its new NodeId and BuiltNode, or with
        /// CanSetMapping false and an error type.
        /// </summary>
        public void CreateLeavesForAutoMapping(List<Tuple<RuleBalanceDataGroup, NodeViewModel>> missingNodes, int periodId)
        {
            // The code pattern comes from the first pair's parent, and falls back to 0 when that
            // parent is null.
            var pattern = missingNodes.First().Item2?.Pattern ?? 0;
            var missingNodeCodes = missingNodes.Select(s => new SelectItem
            {
                Text = s.Item1.GroupCode
            }).Distinct().ToList();
            // Holds the texts of the group codes that already exist in the period. These groups
            // get no new node.
            var currentNodes = BuildCompanyNodeValues(missingNodeCodes, periodId).Select(s => s.Text).ToList();
            // Asks for as many new codes as there are missing groups; for example, 5 group codes
            // with 2 already existing requests 3 codes.
            var ids = GenerateNodeCodes(missingNodeCodes.Count - currentNodes.Count, pattern);
            ReplaceSelectItemGroups(ids, pattern, periodId);
            var idIndex = 0;
            var newNodes = new List<DbNode>();
            foreach (var item in missingNodes)
            {
                var balanceGroup = item.Item1;
                var parent = item.Item2;

                if (currentNodes.Contains(balanceGroup.GroupCode))
                {
                    balanceGroup.CanSetMapping = false;
                    balanceGroup.RuleErrorType = RuleErrorType.NodesAlreadyExistInPeriod;
                }
                else if (idIndex >= ids.Count)
                {
                    balanceGroup.CanSetMapping = false;
                    balanceGroup.RuleErrorType = RuleErrorType.NotEnoughCodeForNewNode;
                }
                else
                {
                    // The new node starts as a mapped copy of the parent. Its identity, naming,
                    // parent link and depth are then overridden.
                    var dbNode = mapper.Map<DbNode>(parent);
                    dbNode.AccountType = (int)balanceGroup.AccountType;
                    dbNode.Id = ids[idIndex].Value;
                    dbNode.Code = ids[idIndex].Text;
                    // The generated code becomes Code, and the balance group's code is kept as
                    // AliasCode.
                    dbNode.AliasCode = balanceGroup.GroupCode;
                    // A group with exactly one balance entry is named after that entry's title;
                    // otherwise it is named after its group code.
                    dbNode.Name = balanceGroup.BalanceDataList.Count == 1 ? balanceGroup.BalanceDataList.FirstOrDefault()?.Title : balanceGroup.GroupCode;
                    dbNode.AliasName = null;
                    dbNode.ParentId = parent.Id;
                    dbNode.NodeType = 2;
                    dbNode.Depth = parent.Depth + 1;
                    dbNode.Description = string.Empty;
                    newNodes.Add(dbNode);
                    // Records the new node on the balance group so the caller can map the group to
                    // it.
                    balanceGroup.NodeId = dbNode.Id;
                    balanceGroup.BuiltNode = true;
                    idIndex++;
                }
            }

            // All new nodes are inserted in a single SpNodeCrud call. The call is made even when
            // every group was rejected.
            unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud, new SpNodeCrudInput
            {
                ActionType = NodeActionType.Insert,
                PeriodId = periodId,
                Nodes = newNodes
            }).ToList();
        }

        private List<string> GetPeriodNodeCodes(int periodId)
        {
            // Returns the node codes of the given period from SpGetPeriodNodeCodes.
            return unitOfWork.CallProcedure<string>(SqlStoreProcedures.SpGetPeriodNodeCodes, new SpPeriodIdInput
            {
                PeriodId = periodId
            }).ToList();
        }

        /// <summary>
        /// Builds one dependency report per requested item. After each report, the whole list built
        /// so far is published, so a reader sees partial results.
        /// </summary>
        public void GetNodeDependencies(NodeDeleteModel model, ProcessingUpdateModel processUpdateModel)
        {
            try
            {
                var result = new List<ReportGroup>();
                // Integer division; for example, 3 items give 33 per step, and the final update
                // sets 100. With no items, the division fails and the catch reports the error
                // code.
                var percent = 100 / model.Items.Count;
                processService.SetIncrementValue(processUpdateModel.Id, percent);
                ReportGroup deleteNodesOrLeaves;
                foreach (var auditItemType in model.Items)
                {
                    // Checked before each item. If the process is no longer running, it is deleted
                    // and the method returns without a final update.
                    if (processService.GetProcessStatus(processUpdateModel.Id) != ProcessStatus.Running)
                    {
                        processService.Delete(processUpdateModel.Id);
                        return;
                    }

                    if (auditItemType == NodeUseType.DeleteLeavesOrNodes)
                    {
                        // DeleteLeavesOrNodes is sent to the procedure as DeleteLeaves. Every
                        // other item type is passed through unchanged.
                        var deleteLeaves = BuildDependencyReport(model.TreeId, model.PeriodId, model.CompanyType, NodeUseType.DeleteLeaves, model.IdList, 0);
                        result.Add(deleteLeaves);
                    }
                    else
                    {
                        deleteNodesOrLeaves = BuildDependencyReport(model.TreeId, model.PeriodId, model.CompanyType, auditItemType, model.IdList, 0);
                        result.Add(deleteNodesOrLeaves);
                    }

                    processUpdateModel.Output.Output = result;
                    processService.UpdateProcess(processUpdateModel);
                }

                processUpdateModel.Percent = 100;
                processService.UpdateProcess(processUpdateModel);
            }
            catch (Exception)
            {
                // Any exception ends the run, and only this error code is recorded; the
                // exception's details are not kept.
                processUpdateModel.Output.Errors.Add(new ErrorMessage { Code = Constants.ErrorCodes.UnknownErrorInNodeDependencies });
                processService.UpdateProcess(processUpdateModel);
            }
        }

        /// <summary>
        /// Runs one SpCheckNodeDependencies check over the given node ids. The usage rows become
        /// the report items, and the report is titled for the check type.
        /// </summary>
        private ReportGroup BuildDependencyReport(int treeId, int periodId, CompanyType companyType, NodeUseType checkItem, List<int> ids, int companyId)
        {
            var usage = unitOfWork.CallProcedure<LeafUsage>(SqlStoreProcedures.SpCheckNodeDependencies, new SpCheckNodeDependenciesInput
            {
                CheckItem = checkItem,
                TreeId = treeId,
                PeriodId = periodId,
                CompanyId = companyId,
                CompanyType = companyType,
                Nodes = ids.Select(s => new DbIdListModel
                {
                    Id = s
                }).ToList()
            }).ToList();

            var rowReportGroup = new ReportGroup
            {
                ReportItems = usage
            };

            rowReportGroup.Title = rowReportGroup.GetTitleForNodes(checkItem);
            return rowReportGroup;
        }
    }
}
