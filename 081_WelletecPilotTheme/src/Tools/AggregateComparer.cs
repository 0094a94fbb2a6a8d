/*
 * Chains comparers into one ordering. Compare asks each added comparer in insertion order and
 * returns the first nonzero result, so later comparers only break ties left by earlier ones. With
 * no comparers, or when all of them report equality, the items compare equal (0).
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Theme.Tools
{
    public class AggregateComparer<T> : IComparer<T>
    {
        private readonly List<IComparer<T>> _comparers;

        public AggregateComparer()
        {
            _comparers = new List<IComparer<T>>();
        }

        public bool IsEmpty
        {
            get { return !_comparers.Any(); }
        }

        public IEnumerable<IComparer<T>> Comparers
        {
            get { return _comparers; }
        }

        public void Add(IComparer<T> comparer)
        {
            _comparers.Add(comparer);
        }

        public void AddRange(IEnumerable<IComparer<T>> comparers)
        {
            _comparers.AddRange(comparers);
        }

        public void Clear()
        {
            _comparers.Clear();
        }

        /// <summary>
        /// Example: with comparers by last name and then by first name, equal last names make the
        /// first return 0, so the second decides.
        /// </summary>
        public int Compare(T x, T y)
        {
            int r = 0;
            foreach (var comparer in _comparers)
            {
                var tmp = comparer.Compare(x, y);
                if (tmp != 0)
                    return tmp;
            }
            return r;
        }
    }
}
