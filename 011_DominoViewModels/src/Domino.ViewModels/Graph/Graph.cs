/*
 * Directed graph of keyed nodes kept in one list, with edges stored on each GraphNode as its list
 * of next nodes. Nodes are added first and edges are then linked by node or by key. Key lookups
 * return the first node with that key. FindAllPathsFrom walks depth-first to nodes without next
 * nodes and returns each route as an array of keys. HasReversePath uses those routes to test
 * reachability.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class Graph<T> where T : class
    {
        [JsonProperty("gn")]
        public List<GraphNode<T>> GraphNodes { get; }


        public Graph()
        {
            GraphNodes = new List<GraphNode<T>>();
        }

        public Graph(IEnumerable<GraphNode<T>> nodes)
        {
            GraphNodes = nodes.ToList();
        }

        /// <summary>
        /// Keys are not checked for duplicates; GetNode would then only ever find the first node
        /// with a key, so call IsNodeExists first when that matters.
        /// </summary>
        public void AddNode(GraphNode<T> node)
        {
            GraphNodes.Add(node);
        }

        public void AddNode(string key, T data)
        {
            var node = new GraphNode<T>(key, data);
            AddNode(node);
        }
        public void AddNode(string key, T data, List<GraphNode<T>> nextNodes)
        {
            var node = new GraphNode<T>(key, data, nextNodes);
            AddNode(node);
        }

        public bool IsNodeExists(string key)
        {
            return GraphNodes.Any(a => a.Key == key);
        }

        public GraphNode<T> GetNode(string key)
        {
            return GraphNodes.FirstOrDefault(a => a.Key == key);
        }

        public void AddDirectedEdge(GraphNode<T> from, GraphNode<T> to)
        {
            from.AddNextNode(to);
        }

        public void DeleteDirectedEdge(GraphNode<T> from, GraphNode<T> to)
        {
            from.RemoveNextNode(to);
        }

        /// <summary>
        /// A missing from key makes the call throw, because the null node is dereferenced.
        /// </summary>
        public void AddDirectedEdge(string from, string to)
        {
            GraphNode<T> nodeFrom = GetNode(from);
            GraphNode<T> nodeTo = GetNode(to);
            AddDirectedEdge(nodeFrom, nodeTo);
        }

        /// <summary>
        /// Unlike the key-based AddDirectedEdge, a missing from key is ignored, and the target is
        /// matched by key among the from node's next nodes.
        /// </summary>
        public void DeleteDirectedEdge(string from, string to)
        {
            GraphNode<T> nodeFrom = GetNode(from);
            nodeFrom?.RemoveNextNode(to);
        }

        public void AddDirectedEdges(GraphNode<T> from, List<GraphNode<T>> to)
        {
            from.AddNextNodes(to);
        }

        public void AddDirectedEdges(string from, List<string> to)
        {
            GraphNode<T> nodeFrom = GetNode(from);
            var toNodes = new List<GraphNode<T>>();
            to.ForEach(a => toNodes.Add(GetNode(a)));
            AddDirectedEdges(nodeFrom, toNodes);
        }

        /// <summary>
        /// Gives a new empty list for an unknown key. Otherwise it gives the node's own list, so
        /// changes to it change the graph.
        /// </summary>
        public List<GraphNode<T>> GetNextNodesFrom(string key)
        {
            return GetNode(key)?.GetNextNodes() ?? new List<GraphNode<T>>();
        }

        /// <summary>
        /// Starts at every node, not only at nodes without incoming edges: for edges A to B and B
        /// to C it yields [A,B,C], [B,C] and [C].
        /// </summary>
        public List<string[]> FindAllPaths()
        {
            var paths = new List<string[]>();
            foreach (var node in GraphNodes)
            {
                paths.AddRange(FindAllPathsFrom(node));
            }
            return paths;
        }

        /// <summary>
        /// The key must exist; an unknown key gives a null node, which GeneratePath then
        /// dereferences.
        /// </summary>
        public List<string[]> FindAllPathsFrom(string fromKey)
        {
            GraphNode<T> fromNode = GetNode(fromKey);
            return FindAllPathsFrom(fromNode);
        }

        public List<string[]> FindAllPathsFrom(GraphNode<T> from)
        {
            var paths = new List<string[]>();
            var visitedNodes = new List<string>();
            paths.AddRange(GeneratePath(from, visitedNodes));
            return paths;
        }

        /// <summary>
        /// Each branch gets its own copy of the keys so far, so sibling paths never share a list. A
        /// node with null or no next nodes ends the path with its own key: with edges A to B and A
        /// to C, starting at A yields [A,B] and [A,C]. Nodes are not marked as visited, so the walk
        /// ends only when every route reaches such a node.
        /// </summary>
        private List<string[]> GeneratePath(GraphNode<T> node, List<string> visitedNodes)
        {
            var paths = new List<string[]>();
            List<GraphNode<T>> nextNodes = node.GetNextNodes();
            if (nextNodes == null || !nextNodes.Any())
            {
                visitedNodes.Add(node.Key);
                paths.Add(visitedNodes.ToArray());
            }
            else
            {
                foreach (var nextNode in nextNodes)
                {
                    var newVisitedNodes = new List<string>(visitedNodes) { node.Key };
                    paths.AddRange(GeneratePath(nextNode, newVisitedNodes));
                }
            }
            return paths;
        }

        /// <summary>
        /// True when from is reachable from to, so adding an edge from from to to would close a
        /// cycle. Each path starts with to's key, so the same node on both sides gives true. With
        /// an edge B to A, HasReversePath(A, B) is true.
        /// </summary>
        public bool HasReversePath(GraphNode<T> from, GraphNode<T> to)
        {
            var reversePaths = FindAllPathsFrom(to);
            return reversePaths.Any(a => a.Contains(from.Key));
        }

        public bool HasReversePath(string from, string to)
        {
            var reversePaths = FindAllPathsFrom(to);
            return reversePaths.Any(a => a.Contains(from));
        }

        /// <summary>
        /// Using this, we can update the references of next nodes of the NodeModel where Keys of the Nodes are the same, but data refrerence are different.
        /// This should be used only when the graph history is fetched from the database cache.
        /// </summary>
        public void RefreshNodeReferences()
        {
            // Next nodes are rebuilt in GraphNodes order rather than their earlier order. A next
            // key with no node in GraphNodes is dropped, and AddNextNode keeps only the first node
            // for a repeated key.
            foreach (var node in GraphNodes)
            {
                var nextNodeKeys = node.GetNextNodes().Select(a => a.Key).ToList();
                if (nextNodeKeys.Any())
                {
                    node.ClearNextNodes();
                    var actualNodes = GraphNodes.Where(a => nextNodeKeys.Contains(a.Key)).ToList();
                    node.AddNextNodes(actualNodes);
                }
            }
        }


    }
}
