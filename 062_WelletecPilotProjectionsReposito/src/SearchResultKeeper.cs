/*
 * Merges local and remote search updates into one id set and pushes it to a weakly held search
 * listener. Each update diffs the new result against the previous one from the same source: it
 * adds new ids, drops ids that are gone from both sources, then stores the new set for that
 * source. The merged keys are copied before dispatch. A second keeper forwards file search results
 * as received, without merging.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Merges local and remote results into one set; an id stays while either source still reports
    /// it.
    /// </summary>
    internal class SearchResultKeeper : DispatchingNotifier, ISearchResultsKeeper
    {
        /// <summary>
        /// Held weakly so the keeper does not keep its listener alive; once the listener is
        /// collected, the merge and notification are skipped.
        /// </summary>
        private readonly WeakReference _listener;
        private HashSet<Guid> _localSearchResults = new HashSet<Guid>();
        private HashSet<Guid> _remoteSearchResults = new HashSet<Guid>();
        /// <summary>
        /// Only the keys matter; the byte value is always 0.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, byte> _mergedSearchResults = new ConcurrentDictionary<Guid, byte>();

        public SearchResultKeeper(ISearchListener listener)
        {
            _listener = new WeakReference(listener);
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            // A null Found is treated as an empty result, which removes every id that only this
            // source contributed.
            var newSearchResult = new HashSet<Guid>(searchResult.Found ?? new Guid[0]);
            UpdateSearchResult(searchResult.SearchDefinitionId, _localSearchResults, newSearchResult,
                                searchResult.TotalResults, SearchResultKind.Local);
            // Assigned after UpdateSearchResult, because the diff needs the previous set passed in
            // as oldSearchResult.
            _localSearchResults = newSearchResult;
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            var newSearchResult = new HashSet<Guid>(searchResult.Found ?? new Guid[0]);
            UpdateSearchResult(searchResult.SearchDefinitionId, _remoteSearchResults, newSearchResult,
                                searchResult.TotalResults, SearchResultKind.Remote);
            _remoteSearchResults = newSearchResult;
        }

        private void UpdateSearchResult(Guid searchDefinitionId, HashSet<Guid> oldSearchResult,
                                        HashSet<Guid> newSearchResult, long total, SearchResultKind kind)
        {
            if (_listener.Target is ISearchListener target == false)
                return;

            // Example: old {A,B}, new {B,C}: C is added, A removed, B untouched. A stays while the
            // other source still has it.
            foreach (var id in newSearchResult.Where(x => !oldSearchResult.Contains(x)))
            {
                _mergedSearchResults[id] = 0;
            }
            var otherSearchResult = kind == SearchResultKind.Local ? _remoteSearchResults : _localSearchResults;
            foreach (var id in oldSearchResult.Where(x => !newSearchResult.Contains(x) && !otherSearchResult.Contains(x)))
            {
                _mergedSearchResults.TryRemove(id, out _);
            }

            var items = _mergedSearchResults.Keys.ToList();
            // total is passed through from the latest result, so it need not equal items.Count.
            AsDispatching(target, () => target.UpdateSearchResult(searchDefinitionId, items, total, kind));
        }
    }

    /// <summary>
    /// Ignores local results and hands remote ones straight to the listener, with no merging and no
    /// dispatching.
    /// </summary>
    internal class FileSearchResultsKeeper : ISearchResultsKeeper
    {
        private readonly WeakReference _listener;

        public FileSearchResultsKeeper(ISearchListener listener)
        {
            _listener = new WeakReference(listener);
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
           
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            if (_listener.Target is ISearchListener target == false)
                return;

            // Runs on the calling thread with kind Files; a null Found becomes an empty array.
            target.UpdateSearchResult(searchResult.SearchDefinitionId, searchResult.Found ?? new Guid[0], searchResult.TotalResults,
                SearchResultKind.Files);
        }
    }

}
