using System;
using System.Collections;
using System.Collections.Generic;

namespace Welletec.Pilot.Common.Utils
{
    /// <summary>
    /// A list that holds its items through weak references, so it keeps none of them alive.
    /// Collected items are dropped whenever the list is changed or enumerated. Not synchronized.
    /// </summary>
    public class WeakList<T> : IEnumerable<T> where T : class
    {
        private readonly List<WeakReference<T>> _items = new List<WeakReference<T>>();

        public void Add(T item)
        {
            Purge();
            _items.Add(new WeakReference<T>(item));
        }

        /// <summary>
        /// Removes the first entry that holds this very instance.
        /// </summary>
        public bool Remove(T item)
        {
            Purge();
            var index = _items.FindIndex(x => x.TryGetTarget(out var target) && ReferenceEquals(target, item));
            if (index < 0)
                return false;
            _items.RemoveAt(index);
            return true;
        }

        public bool Contains(T item)
        {
            return _items.Exists(x => x.TryGetTarget(out var target) && ReferenceEquals(target, item));
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The live items are copied first, so they stay alive while the caller walks them.
            var alive = new List<T>(_items.Count);
            foreach (var reference in _items)
            {
                if (reference.TryGetTarget(out var target))
                    alive.Add(target);
            }
            return alive.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Purge()
        {
            _items.RemoveAll(x => !x.TryGetTarget(out _));
        }
    }
}
