/*
 * Prepares a flat list of NodeViewModel tree nodes for display: it formats and rolls up node
 * values, prunes nodes whose parent is absent, and builds path strings. Nodes point to their
 * parents only through ParentId, so each method finds children or ancestors by searching the list,
 * and most change nodes in place and return the same list. SetNodeValueToDisplay must format
 * leaves before branches and deeper branches before shallower ones, because each branch value is
 * computed from its children's already formatted strings.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels.Utility
{
    public static class NodeViewModeExtensions
    {
        public static List<NodeViewModel> SetNodeValueToDisplay(this List<NodeViewModel> nodes)
        {
            // Leaves come first: "12.500" becomes "12.5", and "0.00" becomes "0" and then null.
            nodes.Where(a => a.NodeType == NodeType.Leaf).ToList()
                .ForEach(leaf => leaf.SetLeafNodeValueToDisplay());

            // Deepest branches come first, so a parent sums children whose own totals are already
            // set.
            nodes.Where(a => a.NodeType != NodeType.Leaf).OrderByDescending(a => a.Depth).ToList()
                .ForEach(branch =>
                {
                    var children = nodes.Where(a => a.ParentId == branch.Id).ToList();

                    branch.SetBranchNodeValueToDisplay(children);
                });

            return nodes;
        }

        /// <summary>
        /// Removes nodes whose ParentId is not in the list and repeats, because each removal can
        /// orphan that node's children. If B's parent is missing and C is under B, the first pass
        /// drops B and the second drops C. Nodes with a null ParentId are kept.
        /// </summary>
        public static List<NodeViewModel> RemoveOrphanNodes(this List<NodeViewModel> nodes, bool conditions = true)
        {
            if (!conditions || !nodes.Any())
            {
                return nodes;
            }

            var idList = nodes.Select(a => a.Id).ToList();
            while (nodes.Any(a => a.ParentId.HasValue && !idList.Contains(a.ParentId.Value)))
            {
                nodes.RemoveAll(a => a.ParentId.HasValue && !idList.Contains(a.ParentId.Value));
                idList = nodes.Select(a => a.Id).ToList();
            }

            return nodes;
        }

        public static List<NodeViewModel> SetPathOfNodes(this List<NodeViewModel> nodes, NodeViewModel master)
        {
            var children = nodes.Where(a => a.ParentId == master.Id).ToList();

            if (!children.Any())
            {
                return nodes;
            }

            foreach (var child in children)
            {
                // A blank master path gives the child just its name, or "" when Name is null;
                // otherwise "Assets" and "Cash" give "Assets=>Cash". The recursion then descends
                // depth-first.
                child.Path = (!string.IsNullOrWhiteSpace(master.Path) ? master.Path + "=>" + child.Name : child.Name ?? "");
                nodes.SetPathOfNodes(child);
            }

            return nodes;
        }

        public static List<NodeViewModel> SetPathOfNodes(this List<NodeViewModel> nodes, Dictionary<int, string> masterBranchesPath, bool conditions = true)
        {
            if (!conditions)
            {
                return nodes;
            }

            var roots = nodes.FindMasterBranches();
            roots.ForEach(node =>
            {
                // A root missing from masterBranchesPath gets a null path, so its children start
                // from their own names.
                node.Path = masterBranchesPath.FirstOrDefault(b => b.Key == node.Id).Value;
            });

            foreach (var root in roots)
            {
                nodes.SetPathOfNodes(root);
            }

            return nodes;
        }

        /// <summary>
        /// Builds comma-separated paths from DisplayName, or from Name when DisplayName is blank.
        /// With R having no parent, G under R and L under G, withRoot false gives L the path "G,L"
        /// and withRoot true gives "R,G,L". A node whose ParentId equals its RootId keeps only its
        /// own name unless withRoot is set.
        /// </summary>
        public static void BuildPathOfNodes(this List<NodeViewModel> nodes, List<NodeViewModel> allNodes, bool withRoot = false)
        {
            foreach (var node in nodes)
            {
                node.Path = string.IsNullOrWhiteSpace(node.DisplayName) ? node.Name : node.DisplayName;
                if (node.ParentId == null || (node.ParentId == node.RootId && !withRoot))
                {
                    continue;
                }

                var parent = allNodes.FirstOrDefault(a => a.Id == node.ParentId);
                while (parent != null)
                {
                    if (!withRoot && parent.ParentId == null)
                    {
                        break;
                    }

                    node.Path = (string.IsNullOrWhiteSpace(parent.DisplayName) ? parent.Name : parent.DisplayName) + "," + node.Path;
                    parent = allNodes.FirstOrDefault(a => a.Id == parent.ParentId);
                }
            }
        }

        public static List<string> GetDescendentsCodeList(this NodeViewModel branch)
        {
            var subBranches = branch.GetDescendents();
            var descendencies = subBranches.Where(a => !string.IsNullOrWhiteSpace(a.DisplayCode)).Select(a => a.DisplayCode).ToList();

            // Nodes without a DisplayCode fall back to Code and are appended after all the display
            // codes, so the result is not in descendant order.
            descendencies.AddRange(subBranches.Where(a => string.IsNullOrWhiteSpace(a.DisplayCode)).Select(a => a.Code).ToList());

            return descendencies;
        }

        private static void SetLeafNodeValueToDisplay(this NodeViewModel node)
        {
            if (!string.IsNullOrEmpty(node.Value) && node.Value.Contains("."))
            {
                // The dot check keeps whole numbers intact; without it "100" would be trimmed to
                // "1".
                node.Value = node.Value.TrimEnd('0').TrimEnd('.');
            }

            node.SetNullNodeValueToDisplay();
        }

        private static void SetNullNodeValueToDisplay(this NodeViewModel node)
        {
            // Only the exact string "0" is cleared, which is why "0.0" has to be trimmed to "0"
            // first.
            node.Value = node.Value == "0" ? null : node.Value;
        }

        private static void SetBranchNodeValueToDisplay(this NodeViewModel branchMaster, List<NodeViewModel> children)
        {
            if (!children.Any())
            {
                if (!string.IsNullOrEmpty(branchMaster.Value) && branchMaster.Value.Contains("."))
                {
                    branchMaster.Value = branchMaster.Value.TrimEnd('0').TrimEnd('.');
                }
            }
            else
            {
                switch (branchMaster.TreeType)
                {
                    case TreeType.Descriptive:
                        break;
                    case TreeType.Account:
                        // Children of the branch's AccountType add and all other children
                        // subtract, each rounded to two places. Type X children "100.25" and "50"
                        // with an other-type child "30.5" give 119.75. Empty values count as 0,
                        // and any other value must parse with decimal.Parse.
                        decimal balance = children.Where(a => a.AccountType == branchMaster.AccountType).Sum(a => string.IsNullOrEmpty(a.Value) ? 0 : decimal.Round(decimal.Parse(a.Value), 2)) - children.Where(a => a.AccountType != branchMaster.AccountType).Sum(a => string.IsNullOrEmpty(a.Value) ? 0 : decimal.Round(decimal.Parse(a.Value), 2));
                        branchMaster.Value = branchMaster.CurrencyType == CurrencyType.Rial ? balance.DecimalToString(0) : balance.RoundDecimalToString(2);
                        break;
                    case TreeType.Budget:
                    case TreeType.BudgetBrand:
                        // Budget trees use the same signed sum without rounding each child.
                        decimal budgetBalance = children.Where(a => a.AccountType == branchMaster.AccountType).Sum(a => string.IsNullOrEmpty(a.Value) ? 0 : decimal.Parse(a.Value)) - children.Where(a => a.AccountType != branchMaster.AccountType).Sum(a => string.IsNullOrEmpty(a.Value) ? 0 : decimal.Parse(a.Value));
                        branchMaster.Value = budgetBalance.DecimalToString(0);
                        break;
                    default:
                        // Other tree types add every child regardless of AccountType; Descriptive
                        // branches with children keep their own value.
                        decimal formulaBalance = children.Sum(a => string.IsNullOrEmpty(a.Value) ? 0 : decimal.Round(decimal.Parse(a.Value), 2));

                        branchMaster.Value = formulaBalance.DecimalToString(2);
                        break;
                }

            }
            branchMaster.SetNullNodeValueToDisplay();
        }
    }
}
