using System.Collections;
using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// A set of distinct values that cannot be changed after it is made.
    /// </summary>
    public class ReadOnlyHashSet<T> : IReadOnlyCollection<T>
    {
        private readonly HashSet<T> _set;

        public ReadOnlyHashSet(IEnumerable<T> items)
        {
            _set = new HashSet<T>(items);
        }

        public int Count => _set.Count;

        public bool Contains(T item)
        {
            return _set.Contains(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _set.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
