/*
 * Indexes journey and stop positions under sequences of string symbols in a tree of nested
 * dictionaries, one symbol per level. Adding a node records it on every item along its symbol
 * path, so an item's Nodes hold every node whose sequence starts with that item's prefix. Lookups,
 * depth queries and deletion all start from the single _root dictionary and recurse through
 * private static helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Library
{
    /// <summary>
    /// Value type, so Remove and Union compare nodes by JourneyIndex and StopIndex rather than by
    /// reference.
    /// </summary>
    public struct SearchAssisstantNode
    {
        public int JourneyIndex { get; set; }
        public int StopIndex { get; set; }
    }

    public class SearchAssisstantItem
    {
        /// <summary>
        /// to mark the node for every "key"
        /// </summary>
        public List<SearchAssisstantNode> Nodes { get; set; }

        /// <summary>
        /// you can put next level items that use the string of the current "key" in their own "key"
        /// </summary>
        public Dictionary<string, SearchAssisstantItem> NextLevels { get; set; }

        public SearchAssisstantItem()
        {
            Nodes = new List<SearchAssisstantNode>();
            NextLevels = new Dictionary<string, SearchAssisstantItem>();
        }
    }

    /// <summary>
    /// use double level dictionary to decrease searching complexity
    /// </summary>
    public class SearchAssisstant
    {
        private Dictionary<string, SearchAssisstantItem> _root;

        public SearchAssisstant()
        {
            _root = new Dictionary<string, SearchAssisstantItem>();
        }

        /// <summary>
        /// An empty sequence is ignored, so nothing is ever stored without at least one symbol.
        /// </summary>
        public void AddInto(List<string> symbol, SearchAssisstantNode node)
        {
            if (symbol.Count < 1)
            {
                return;
            }

            _root = AddInto(_root, symbol, node);
        }

        public void DeleteFrom(SearchAssisstantNode id)
        {
            DeleteFrom(_root, id);
        }

        public List<SearchAssisstantNode> GetNodes(List<string> symbol)
        {
            return GetNodes(_root, symbol);
        }

        public List<SearchAssisstantNode> GetTailNodes(int length)
        {
            return GetTailNodes(_root, length);
        }

        private static List<SearchAssisstantNode> GetTailNodes(Dictionary<string, SearchAssisstantItem> root, int length)
        {
            List<SearchAssisstantNode> nodes = new List<SearchAssisstantNode>();

            // Depth 1 merges the Nodes of every top-level item with Union, dropping duplicates;
            // since each node is stored on every prefix, this yields every node with at least one
            // symbol. Lengths of zero or less return an empty list.
            if (length == 1)
            {
                foreach (KeyValuePair<string, SearchAssisstantItem> i in root)
                {
                    nodes = nodes.Union(i.Value.Nodes).ToList();
                }
            }
            else if (length > 1)
            {
                foreach (KeyValuePair<string, SearchAssisstantItem> i in root)
                {
                    // Deeper levels recurse with length reduced by one and Concat the results, so
                    // a node added under several different sequences can appear more than once.
                    nodes = nodes.Concat(GetTailNodes(i.Value.NextLevels, length - 1)).ToList();
                }
            }

            return nodes;
        }

        private static List<SearchAssisstantNode> GetNodes(Dictionary<string, SearchAssisstantItem> root, List<string> symbol)
        {
            List<SearchAssisstantNode> nodes = new List<SearchAssisstantNode>();

            if (symbol.Count < 1 || root.Count < 1)
            {
                return nodes;
            }

            // For a missing key the default pair's Value is null, which the check below turns into
            // an empty result.
            SearchAssisstantItem subRoot = root.FirstOrDefault(r => r.Key == symbol.First()).Value;

            if (subRoot == null)
            {
                return nodes;
            }
            else
            {
                if (symbol.Count > 1)
                {
                    return GetNodes(subRoot.NextLevels, symbol.Skip(1).ToList());
                }
                else
                {
                    // Returns the item's own list rather than a copy, so changing it changes the
                    // index.
                    return subRoot.Nodes;
                }
            }
        }

        private static Dictionary<string, SearchAssisstantItem> AddInto(Dictionary<string, SearchAssisstantItem> root, List<string> symbol, SearchAssisstantNode node)
        {
            if (symbol.Count < 1)
            {
                return root;
            }

            SearchAssisstantItem subRoot;

            // When this level is empty or lacks the first symbol, the rest of the path is built
            // fresh by AddNewInto.
            if (root.Count < 1)
            {
                return AddNewInto(root, symbol, node);
            }

            subRoot = root.FirstOrDefault(r => r.Key == symbol.First()).Value;

            if (subRoot == null)
            {
                return AddNewInto(root, symbol, node);
            }

            // Existing prefix: record the node here and continue with the remaining symbols;
            // adding the same node twice stores it twice.
            subRoot.Nodes.Add(node);
            subRoot.NextLevels = AddInto(subRoot.NextLevels, symbol.Skip(1).ToList(), node);

            return root;
        }

        private static Dictionary<string, SearchAssisstantItem> AddNewInto(Dictionary<string, SearchAssisstantItem> root, List<string> symbol, SearchAssisstantNode node)
        {
            if (symbol.Count < 1)
            {
                return root;
            }

            SearchAssisstantItem item = new SearchAssisstantItem();

            item.Nodes.Add(node);
            item.NextLevels = AddNewInto(new Dictionary<string, SearchAssisstantItem>(), symbol.Skip(1).ToList(), node);

            // Only reached when the key is absent from this level, so Add does not meet a
            // duplicate key.
            root.Add(symbol.First(), item);

            return root;
        }

        private static void DeleteFrom(Dictionary<string, SearchAssisstantItem> root, SearchAssisstantNode node)
        {
            // Recurses into children before removing at this level, and List.Remove drops only the
            // first matching entry per list; emptied items and their keys stay in the tree.
            foreach (KeyValuePair<string, SearchAssisstantItem> i in root)
            {
                DeleteFrom(i.Value.NextLevels, node);

                i.Value.Nodes.Remove(node);
            }
        }
    }
}
