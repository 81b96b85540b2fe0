using Domino.ViewModels.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels.Utility {
    public static class TreeStructureExtension {
        /// <summary>
        /// Generate a hierarchical structure based on a master node
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <param name="masterNode">The rootnode of source of Tree structure which is master node</param>
        /// <param name="nodes">The flat structure of data</param>
        /// <returns>The hierarchical structure</returns>
        public static T GenerateBranch<T>(this T masterNode, List<T> nodes)
            where T : class, ITreeStructure<T> {
            var childNodes = new List<T>();
            // Each call scans the whole list, so a tree of n nodes costs about n² comparisons.
            // ParentId links must not form a cycle or the recursion never ends.
            var branches = nodes.Where(a => a.ParentId == masterNode.Id).ToList();
            if (branches.Any()) {
                foreach (var branch in branches) {
                    childNodes.Add(branch.GenerateBranch(nodes));
                }
            }
            // Children is replaced, not merged, and nodes are mutated in place. OrderBy is stable,
            // so equal Priority values keep their order in nodes.
            masterNode.Children = childNodes.OrderBy(a => a.Priority).ToList();
            return masterNode;
        }
        /// <summary>
        /// Complete the search results to have the hierarchical structure
        /// </summary>
        /// <typeparam name="T">The initial database object which is extend to the BaseModel</typeparam>
        /// <param name="filteredNodes">The search result of data</param>
        /// <param name="allNodes">The flat structure of all data</param>
        /// <param name="withDescendents">Add missing descendents to the result of search or not</param>
        /// <param name="withAncestors">Add missing ancestors to the result of search or not</param>
        /// <returns>The hierarchical structure of searched reuslts greater than the master node</returns>
        public static List<T> CompleteFilteredNodes<T>(this List<T> filteredNodes, List<T> allNodes, bool withDescendents = true, bool withAncestors = true)
           where T : class, ITreeStructure<T> {
            var result = new List<T>();
            result.AddRange(filteredNodes);
            if (withAncestors) {
                result.AddRange(AddAncestorsToSearchResult(filteredNodes, allNodes));
            }
            if (withDescendents) {
                // Descendants are checked against result so a node already present as a search
                // result or ancestor is not added twice.
                result.AddRange(AddDescendentsToSearchResult(filteredNodes, allNodes).Where(d => result.All(r => r.Id != d.Id)).ToList());
            }
            // Only the first parentless node in allNodes counts as the top root. It is dropped
            // unless the search itself matched it, so the result starts below it; any other
            // parentless nodes stay.
            var grandMaster = allNodes.FirstOrDefault(a => !a.ParentId.HasValue);
            if (grandMaster != null && filteredNodes.All(a => a.Id != grandMaster.Id)) {
                result.RemoveAll(a => a.Id == grandMaster.Id);
            }
            return result;
        }
        /// <summary>
        /// Generate hierarchical branches of nodes based on flat structure data
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <returns>The hierarchical structure</returns>
        public static List<T> GenerateBranches<T>(this List<T> nodes)
            where T : class, ITreeStructure<T> {
            var branches = new List<T>();
            // Every root and every orphaned subtree becomes its own tree; the nodes are mutated,
            // not copied.
            var rootBranches = nodes.FindMasterBranches();
            foreach (var branch in rootBranches) {
                branches.Add(branch.GenerateBranch(nodes));
            }
            return branches;
        }
        /// <summary>
        /// Find the greatest branches from flat structure
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <returns>Find the greatest branches</returns>
        public static List<T> FindMasterBranches<T>(this List<T> nodes)
          where T : class, ITreeStructure<T> {
            var masterBranches = new List<T>();
            if (nodes.Any(a => !a.ParentId.HasValue)) {
                masterBranches.AddRange(nodes.Where(a => !a.ParentId.HasValue));
            }
            if (nodes.Any(a => a.ParentId.HasValue)) {
                var allIds = nodes.Select(a => a.Id).ToList();
                var parentIds = nodes.Where(a => a.ParentId.HasValue).Select(a => a.ParentId.Value).Distinct().ToList();
                var missingParents = parentIds.Except(allIds).ToList();
                // Nodes whose parent is absent from the list also count as roots, so a subset can
                // still be built. Example: ids 2 and 3 with 2→1 and 3→2; Id 1 is missing, so 2
                // becomes a master branch and 3 hangs under it.
                masterBranches.AddRange(nodes.Where(a => a.ParentId.HasValue && missingParents.Contains(a.ParentId.Value)).ToList());
            }
            return masterBranches;
        }
        /// <summary>
        /// Generate Flat structure from a branch including all children
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <returns>Flat structure from a branch</returns>
        public static List<T> FlatStructure<T>(this T branch)
        where T : class, ITreeStructure<T> {
            // Pre-order: the branch itself comes first, then each child's subtree. Null Children
            // is treated as a leaf.
            var allNodes = new List<T> { branch };
            if (branch.Children == null || !branch.Children.Any())
                return allNodes;
            foreach (var child in branch.Children) {
                allNodes.AddRange(child.FlatStructure());
            }
            return allNodes;
        }
        /// <summary>
        /// Find Descendents of a branch
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <returns>All descendents that specified</returns>
        public static List<T> GetDescendents<T>(this T branch)
          where T : class, ITreeStructure<T> {
            List<T> all = new List<T>();
            // Null or empty Children marks a leaf; no flat data is consulted.
            if (branch.Children == null || !branch.Children.Any())
                return all;
            foreach (var child in branch.Children) {
                // Post-order: a child's descendants come before the child itself, and the branch
                // is excluded. Example: A→B→C gives [C, B] for A.
                all.AddRange(child.GetDescendents());
                all.Add(child);
            }
            return all;
        }
        /// <summary>
        /// Find Descendents of a branch
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <returns>All descendents that specified</returns>
        public static List<T> GetDescendents<T>(this T branch, List<T> flatNodes)
          where T : class, ITreeStructure<T> {
            List<T> all = new List<T>();
            // Follows ParentId in flatNodes instead of Children, so it works before Children are
            // filled.
            var children = flatNodes.Where(a => a.ParentId == branch.Id).ToList();
            if (children == null || !children.Any())
                return all;
            foreach (var child in children) {
                all.AddRange(child.GetDescendents(flatNodes));
                all.Add(child);
            }
            return all;
        }
        /// <summary>
        /// Find Descendents of a list of branches
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <returns>All descendents that specified</returns>
        public static List<T> GetDescendents<T>(this List<T> branches)
         where T : class, ITreeStructure<T> {
            List<T> all = new List<T>();
            // No de-duplication: if one branch lies inside another, its nodes appear more than
            // once.
            foreach (var branch in branches) {
                all.AddRange(branch.GetDescendents());
            }
            return all;
        }
        /// <summary>
        /// Find Descendents of a list of branches
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <returns>All descendents that specified</returns>
        public static List<T> GetDescendents<T>(this List<T> branches, List<T> flatNodes)
           where T : class, ITreeStructure<T> {
            List<T> all = new List<T>();
            foreach (var branch in branches) {
                all.AddRange(branch.GetDescendents(flatNodes));
            }
            return all;
        }
        /// <summary>
        /// Return the branch descendents in flat structure
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <param name="branch">The branch that we want to fetch the descendents</param>
        /// <returns>All descendents of branch in flat structure</returns>
        public static List<Int32> GetDescendentsIdList<T>(this T branch)
            where T : class, ITreeStructure<T> {
            return branch.GetDescendents().Select(a => a.Id).ToList();
        }
        /// <summary>
        /// Return the branch descendents in flat structure
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <param name="branch">The branch that we want to fetch the descendents</param>
        /// <returns>All descendents of branch in flat structure</returns>
        public static List<Int32> GetDescendentsIdList<T>(this T branch, List<T> flatNodes)
           where T : class, ITreeStructure<T> {
            return branch.GetDescendents(flatNodes).Select(a => a.Id).ToList();
        }
        /// <summary>
        /// Return the branch descendents in flat structure
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <param name="branches">The branches that we want to fetch the descendents</param>
        /// <returns>All descendents of branch in flat structure</returns>
        public static List<Int32> GetDescendentsIdList<T>(this List<T> branches)
            where T : class, ITreeStructure<T> {
            return branches.GetDescendents().Select(a => a.Id).ToList();
        }
        /// <summary>
        /// Return the branch descendents in flat structure
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <param name="branches">The branches that we want to fetch the descendents</param>
        /// <returns>All descendents of branch in flat structure</returns>
        public static List<Int32> GetDescendentsIdList<T>(this List<T> branches, List<T> flatNodes)
            where T : class, ITreeStructure<T> {
            return branches.GetDescendents(flatNodes).Select(a => a.Id).ToList();
        }
        /// <summary>
        /// Find Ancestors for a child
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <returns>All ancestors that specified</returns>
        public static List<T> GetAncestors<T>(this List<T> nodes, int childId)
          where T : class, ITreeStructure<T> {
            var ancestors = new List<T>();
            var child = nodes.FirstOrDefault(a => a.Id == childId);
            // Returns empty when childId is not in nodes or that node has no parent.
            if (((ITreeStructure<T>)child) == null || !((ITreeStructure<T>)child).ParentId.HasValue)
                return ancestors;
            var parent = nodes.FirstOrDefault(a => a.Id == child.ParentId);
            if (parent == null)
                return ancestors;
            // Nearest parent first, then upward. Example: C→B→A gives [B, A] for C. The walk stops
            // at the first ParentId not found in nodes; cyclic links never end.
            ancestors.Add(parent);
            ancestors.AddRange(nodes.GetAncestors(parent.Id));
            return ancestors;
        }
        /// <summary>
        /// Fill Children of each item in a list
        /// </summary>
        /// <typeparam name="T">The inital database object which is extend the BaseModel</typeparam>
        /// <returns>All nodes with children</returns>
        public static List<T> FillChildren<T>(this List<T> nodes, bool conditions = true)
         where T : class, ITreeStructure<T> {
            // When conditions is false or the list is empty, the list is returned untouched.
            if (!conditions || !nodes.Any())
                return nodes;
            nodes.ForEach(node => {
                // Only direct children from this same list, in list order without Priority
                // sorting, unlike GenerateBranch. Existing Children are overwritten.
                node.Children = nodes.Where(a => a.ParentId == node.Id).ToList();
            });
            return nodes;
        }
        /// <summary>
        /// Complete the search results to have the hierarchical structure for the part of ancestors
        /// </summary>
        /// <typeparam name="T">The initial database object which is extend to the BaseModel</typeparam>
        /// <param name="filteredNodes">The search result of data</param>
        /// <param name="allNodes">The flat structure of all data</param>
        /// <returns>Complete ancestors hierarchical structure</returns>
        private static List<T> AddAncestorsToSearchResult<T>(List<T> filteredNodes, List<T> allNodes)
          where T : class, ITreeStructure<T> {
            // Breadth-first walk upward from every search result; only the added ancestors are
            // returned, not the results themselves.
            Queue<T> ancestorsQueue = new Queue<T>();
            var ancestorsBranch = new List<T>();
            foreach (var item in filteredNodes) {
                ancestorsQueue.Enqueue(item);
            }
            while (ancestorsQueue.Any()) {
                var node = ancestorsQueue.Dequeue();
                if (filteredNodes.All(a => a.Id != node.Id) &&
                    ancestorsBranch.All(a => a.Id != node.Id)) {
                    ancestorsBranch.Add(node);
                }
                // The parent is queued only if it is not already queued, collected or a search
                // result. So each ancestor is visited once, and climbing stops at a matched node,
                // whose own parents are reached when that node is dequeued.
                if (node.ParentId.HasValue &&
                    ancestorsQueue.All(a => a.Id != node.ParentId.Value) &&
                    ancestorsBranch.All(a => a.Id != node.ParentId.Value) &&
                    filteredNodes.All(a => a.Id != node.ParentId.Value)) {
                    var parent = allNodes.FirstOrDefault(a => a.Id == node.ParentId.Value);
                    // A ParentId with no matching node in allNodes silently ends that upward
                    // chain.
                    if (parent != null) {
                        ancestorsQueue.Enqueue(parent);
                    }
                }
            }
            return ancestorsBranch;
        }
        /// <summary>
        /// Complete the search results to have the hierarchical structure for the part of descendents
        /// </summary>
        /// <typeparam name="T">The initial database object which is extend to the BaseModel</typeparam>
        /// <param name="filteredNodes">The search result of data</param>
        /// <param name="allNodes">The flat structure of all data</param>
        /// <returns>Complete descendents hierarchical structure</returns>
        private static List<T> AddDescendentsToSearchResult<T>(List<T> filteredNodes, List<T> allNodes)
           where T : class, ITreeStructure<T> {
            Queue<T> childrenQueue = new Queue<T>();
            var descendentBranch = new List<T>();
            foreach (var item in filteredNodes) {
                childrenQueue.Enqueue(item);
            }
            while (childrenQueue.Any()) {
                var node = childrenQueue.Dequeue();
                // Seeded search results only drive the walk and are never added to the returned
                // list; the Id checks keep each added node once.
                if (filteredNodes.All(a => a.Id != node.Id) &&
                    descendentBranch.All(a => a.Id != node.Id)) {
                    descendentBranch.Add(node);
                }
                // Children are expanded only when the search matched none of this node's direct
                // children. If any child matched, only the matched children (already seeded) are
                // followed, so their unmatched siblings are left out.
                if (!filteredNodes.Any(a => a.ParentId == node.Id) && allNodes.Any(a => a.ParentId == node.Id)) {
                    allNodes.Where(a => a.ParentId == node.Id).ToList().ForEach(child => {
                        childrenQueue.Enqueue(child);
                    });
                }
            }
            return descendentBranch;
        }
        public static T GenerateBranch<T,TM>(this T masterNode, List<T> nodes)
       where T : class, ICommonTreeStructure<T, TM> where TM : System.IEquatable<TM> {
            var childNodes = new List<T>();
            // ParentId is checked for null before Equals is called on it, so parentless nodes
            // never match.
            var branches = nodes.Where(a => a.ParentId != null &&  a.ParentId.Equals(masterNode.Id)).ToList();
            if (branches.Any()) {
                foreach (var branch in branches) {
                    childNodes.Add(branch.GenerateBranch<T, TM>(nodes));
                }
            }
            // Same stable Priority ordering as the int overload.
            masterNode.Children = childNodes.OrderBy(a => a.Priority).ToList();
            return masterNode;
        }
        public static List<T> GenerateBranches<T, TM>(this List<T> nodes)
            where T : class, ICommonTreeStructure<T, TM> where TM : System.IEquatable<TM> {
            var branches = new List<T>();
            var rootBranches = nodes.FindMasterBranches<T, TM>();
            foreach (var branch in rootBranches) {
                branches.Add(branch.GenerateBranch<T, TM>(nodes));
            }
            return branches;
        }

        public static List<T> FindMasterBranches<T,TM>(this List<T> nodes)
         where T : class, ICommonTreeStructure<T, TM> where TM : System.IEquatable<TM> {
            var masterBranches = new List<T>();
            // Parentless nodes come first, then nodes whose ParentId matches no Id in the list.
            // Except and Contains use the default equality of the Id values.
            var withoutParents = nodes.Where(a => a.ParentId == null);
            masterBranches.AddRange(withoutParents);
            if (nodes.Any(a => a.ParentId != null)) {
                var allIds = nodes.Select(a => a.Id).ToList();
                var parentIds = nodes.Where(a => a.ParentId != null).Select(a => a.ParentId).Distinct().ToList();
                var missingParents = parentIds.Except(allIds).ToList();
                masterBranches.AddRange(nodes.Where(a => a.ParentId != null && missingParents.Contains(a.ParentId)).ToList());
            }
            return masterBranches;
        }
    }
}
