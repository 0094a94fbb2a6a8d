using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Thread-safe set. Enumerating it does not lock and never throws when another thread changes
    /// the set; it may or may not see such changes.
    /// </summary>
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        private readonly ConcurrentDictionary<T, byte> _items = new ConcurrentDictionary<T, byte>();

        /// <summary>
        /// False when the item is already in the set.
        /// </summary>
        public bool TryAdd(T item)
        {
            return _items.TryAdd(item, 0);
        }

        /// <summary>
        /// False when the item was not in the set.
        /// </summary>
        public bool TryRemove(T item)
        {
            return _items.TryRemove(item, out _);
        }

        public bool Contains(T item)
        {
            return _items.ContainsKey(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (var pair in _items)
                yield return pair.Key;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
