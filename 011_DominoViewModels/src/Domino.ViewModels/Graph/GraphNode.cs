/*
 * Node of Graph<T> holding a key, a primary data item, a list of data items and its next nodes.
 * All four fields are serialized under short JSON names, the private ones included. The list-based
 * UpdateData and DeleteData reset the primary item to the first list entry. The single-item
 * UpdateData only appends once a primary item exists.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class GraphNode<T> where T : class
    {
        [JsonProperty("key")]
        public string Key;

        [JsonProperty("dt")]
        private T _data;

        [JsonProperty("dtl")]
        private List<T> _dataList;

        [JsonProperty("nn")]
        private List<GraphNode<T>> _nextNodes;

        /// <summary>
        /// Leaves both lists null, so methods that touch them throw until the fields are filled,
        /// for example by JSON deserialization.
        /// </summary>
        public GraphNode()
        {
        }

        public GraphNode(string key)
        {
            Key = key;
            _data = default(T);
            _dataList = new List<T>();
            _nextNodes = new List<GraphNode<T>>();
        }

        public GraphNode(string key, T data)
        {
            Key = key;
            _data = data;
            _dataList = new List<T>() { data };
            _nextNodes = new List<GraphNode<T>>();
        }

        public GraphNode(string key, T data, IEnumerable<GraphNode<T>> nextNodes)
        {
            Key = key;
            _data = data;
            _dataList = new List<T>() { data };
            _nextNodes = nextNodes.ToList();
        }

        public T GetData()
        {
            return _data;
        }

        public List<T> GetDataList()
        {
            return _dataList;
        }

        public List<GraphNode<T>> GetNextNodes()
        {
            return _nextNodes;
        }

        /// <summary>
        /// Duplicates are judged by key, so a different instance with an existing key is silently
        /// ignored.
        /// </summary>
        public void AddNextNode(GraphNode<T> node)
        {
            if (_nextNodes.Any(a => a.Key == node.Key))
            {
                return;
            }
            _nextNodes.Add(node);
        }

        public void AddNextNodes(List<GraphNode<T>> nodes)
        {
            foreach (var node in nodes)
            {
                AddNextNode(node);
            }
        }

        /// <summary>
        /// For a node built with GraphNode(key), UpdateData(x) makes x primary with list [x]. A
        /// later UpdateData(y) gives [x,y] with x still primary. While the primary is null, any
        /// existing list entries are replaced.
        /// </summary>
        public void UpdateData(T data)
        {
            if (_data == null)
            {
                this._data = data;
                this._dataList = new List<T>() { data };
            }
            else
            {
                this._dataList.Add(data);
            }
        }

        public void UpdateData(List<T> dataList)
        {
            this._dataList.Clear();
            this._dataList.AddRange(dataList);
            this._data = this._dataList.FirstOrDefault();
        }

        /// <summary>
        /// Removes the first equal entry: with [x,y], deleting x makes y primary, and deleting the
        /// last item leaves the primary null.
        /// </summary>
        public void DeleteData(T data)
        {
            this._dataList.Remove(data);
            this._data = this._dataList.FirstOrDefault();
        }

        public bool RemoveNextNode(string key)
        {
            var nodeToRemove = _nextNodes.FirstOrDefault(a => a.Key == key);
            if (nodeToRemove == null)
                return false;
            return RemoveNextNode(nodeToRemove);
        }

        /// <summary>
        /// Matches by reference, since GraphNode does not override Equals, so a separate instance
        /// with the same key is not removed; the key overload handles that case.
        /// </summary>
        public bool RemoveNextNode(GraphNode<T> node)
        {
            return _nextNodes.Remove(node);
        }

        public void ClearNextNodes()
        {
            _nextNodes.Clear();
        }
    }
}
