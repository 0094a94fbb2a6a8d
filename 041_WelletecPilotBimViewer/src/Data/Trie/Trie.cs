/*
 * Maps string keys to values so that every value stored under keys with a given prefix can be
 * fetched at once. Each node holds the values of the exact key that ends there and one child per
 * next character.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimViewer.Data.Trie {
    /// <summary>
    /// Prefix tree: Retrieve returns the values of every key that starts with the query, those of
    /// the query itself first.
    /// </summary>
    public class Trie<TValue> : ITrie<TValue> {
        private readonly Dictionary<char, Trie<TValue>> _children = new Dictionary<char, Trie<TValue>>();
        private readonly List<TValue> _values = new List<TValue>();

        public IEnumerable<TValue> Retrieve(string query) {
            var node = this;
            foreach (var c in query) {
                // One missing character ends the walk with nothing; an empty query skips the loop
                // and returns every value in the tree.
                if (!node._children.TryGetValue(c, out node))
                    return Enumerable.Empty<TValue>();
            }
            return node.Collect();
        }

        public void Add(string key, TValue value) {
            var node = this;
            foreach (var c in key) {
                if (!node._children.TryGetValue(c, out var child)) {
                    child = new Trie<TValue>();
                    node._children.Add(c, child);
                }
                node = child;
            }
            // Duplicate keys append, so Add("a", 1) then Add("a", 2) makes Retrieve("a") yield 1
            // then 2.
            node._values.Add(value);
        }

        private IEnumerable<TValue> Collect() {
            foreach (var value in _values)
                yield return value;
            foreach (var child in _children.Values)
                foreach (var value in child.Collect())
                    yield return value;
        }
    }
}
