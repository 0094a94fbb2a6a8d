/*
 * Declares a string-keyed trie that stores values under keys and retrieves them for a query,
 * together with the kinds of match.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Data.Trie {
    public interface ITrie<TValue> {
        IEnumerable<TValue> Retrieve(string query);
        void Add(string key, TValue value);
    }

    public enum MatchKind {
        ExactMatch, Contains, IsContained, Partial
    }
}
