using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Common.Utils
{
    /// <summary>
    /// A read-only sequence filled chunk by chunk (e.g. one chunk a page of search results), its
    /// items kept in blocks of at most chunkSize, in the order they were added.
    /// </summary>
    public class ChunkedCollection<T> : IReadOnlyCollection<T>
    {
        private readonly int _chunkSize;
        private readonly List<List<T>> _chunks = new List<List<T>>();

        public ChunkedCollection(int chunkSize)
        {
            if (chunkSize < 1)
                throw new ArgumentOutOfRangeException(nameof(chunkSize));
            _chunkSize = chunkSize;
        }

        public int Count { get; private set; }

        public void AddChunk(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                var last = _chunks.LastOrDefault();
                if (last == null || last.Count == _chunkSize)
                {
                    last = new List<T>(_chunkSize);
                    _chunks.Add(last);
                }
                last.Add(item);
                Count++;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _chunks.SelectMany(chunk => chunk).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
