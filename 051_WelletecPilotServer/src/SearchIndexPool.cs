/*
 * Caches one search index per storage file. The first request for a file name creates a
 * SearchIndex, wraps it in a SearchIndexThread and stores it, and later requests return that same
 * wrapper.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core.Search;

namespace Welletec.Pilot.Server
{
    internal class SearchIndexPool : ISearchIndexPool
    {
        /// <summary>
        /// Keyed by the exact storage file string using the default case-sensitive comparison, and
        /// not synchronised.
        /// </summary>
        private readonly Dictionary<string, IDisposableSearchIndex> _searchIndexes = new Dictionary<string, IDisposableSearchIndex>();

        public ISearchIndex GetSearchIndex(string storageFile)
        {
            IDisposableSearchIndex searchIndex;
            if (!_searchIndexes.TryGetValue(storageFile, out searchIndex))
            {
                var index = new SearchIndex(storageFile, false);
                searchIndex = new SearchIndexThread(index, index);
                _searchIndexes.Add(storageFile, searchIndex);
            }

            return searchIndex;
        }

        public void Dispose()
        {
            foreach (var indexThread in _searchIndexes)
            {
                indexThread.Value.Dispose();
            }
        }
    }
}
