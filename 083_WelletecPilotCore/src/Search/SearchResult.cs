/*
 * Wraps an ordered list of object ids from one search together with a total hit count, which may
 * differ from the list's Count. Equality and hashing cover both values, comparing the ids element
 * by element in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core.Search
{
    public class SearchResult : ISearchResult
    {
        private readonly IReadOnlyList<Guid> _list;
        private readonly int _totalHits;

        public SearchResult(IReadOnlyList<Guid> list, int totalHits)
        {
            _list = list;
            _totalHits = totalHits;
        }

        public IEnumerator<Guid> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => _list.Count;

        public int TotalHits => _totalHits;

        public static SearchResult Empty()
        {
            return new SearchResult(new Guid[0], 0);
        }

        public static SearchResult Error()
        {
            // Error differs from Empty only by its total hit count of -1.
            return new SearchResult(new Guid[0], -1);
        }

        protected bool Equals(SearchResult other)
        {
            return _list.SequenceEqual(other._list) && _totalHits == other._totalHits;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SearchResult) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash starts from the total and folds in each id in order with multiplier
                // 397, so reordered ids usually hash differently, which matches the
                // order-sensitive SequenceEqual.
                var hash = _totalHits;
                foreach (var item in _list)
                {
                    hash = (hash * 397) ^ item.GetHashCode();
                }

                return hash;
            }
        }
    }
}
