/*
 * Collects search hits reported by local and remote searches and forwards them to a listener held
 * by weak reference; once the listener is gone, updates are dropped. SearchResultKeeper keeps the
 * last set of each kind plus a merged set, which it patches on every update.
 * FileSearchResultsKeeper ignores local results and forwards remote ones unchanged as file
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    class SearchResultKeeper : ISearchResultsKeeper
    {
        private readonly WeakReference _listener;

        private HashSet<Guid> _localSearchResults = new HashSet<Guid>();
        private HashSet<Guid> _remoteSearchResults = new HashSet<Guid>();
        /// <summary>
        /// Union of both kinds. It is patched in place and the same instance is handed to the
        /// listener on every update.
        /// </summary>
        private readonly HashSet<Guid> _mergedSearchResults = new HashSet<Guid>();

        public SearchResultKeeper(ISearchListener listener)
        {
            _listener = new WeakReference(listener);
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            // A null Found counts as an empty result, so earlier local hits are removed unless the
            // remote set still holds them.
            var newResult = new HashSet<Guid>(searchResult.Found ?? new Guid[0]);
            
            UpdateSearchResult(searchResult.SearchDefinitionId, _localSearchResults, newResult, searchResult.TotalResults, SearchResultKind.Local);

            // The new set is stored only after the merge, because UpdateSearchResult needs the
            // previous set to work out the difference.
            _localSearchResults = newResult;
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
            var newResult = new HashSet<Guid>(searchResult.Found ?? new Guid[0]);

            UpdateSearchResult(searchResult.SearchDefinitionId, _remoteSearchResults, newResult, searchResult.TotalResults, SearchResultKind.Remote);

            _remoteSearchResults = newResult;
        }

        /// <summary>
        /// Applies only the change between the old and new result of one kind. Example: old {A,B},
        /// new {B,C} adds C and removes A. An id found by both kinds stays while the other kind
        /// still reports it.
        /// </summary>
        private void UpdateSearchResult(Guid searchDefinitionId, HashSet<Guid> oldSearchResult, HashSet<Guid> newSearchResult, long total, SearchResultKind kind)
        {
            var listener = _listener.Target as ISearchListener;
            if (listener == null)
                return;

            var mergedSearchResults = _mergedSearchResults;

            mergedSearchResults.UnionWith(newSearchResult.Except(oldSearchResult));
            mergedSearchResults.ExceptWith(oldSearchResult.Except(newSearchResult).Except(kind == SearchResultKind.Local ? _remoteSearchResults : _localSearchResults));

            // The listener gets the merged set covering both kinds, but the total and kind of the
            // current update only.
            listener.UpdateSearchResult(searchDefinitionId, mergedSearchResults, total, kind);
        }
    }

    class FileSearchResultsKeeper : ISearchResultsKeeper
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
            var listener = _listener.Target as ISearchListener;
            if (listener == null)
                return;

            // Found is passed on as is, with no merging against earlier results.
            listener.UpdateSearchResult(searchResult.SearchDefinitionId, searchResult.Found ?? new Guid[0], searchResult.TotalResults, SearchResultKind.File);
        }
    }
}
