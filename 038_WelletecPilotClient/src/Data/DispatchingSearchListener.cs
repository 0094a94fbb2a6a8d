/*
 * Forwards each search-result update to a wrapped listener by handing the call to a dispatcher's
 * BeginInvoke, instead of calling the listener directly on the caller's thread.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Data
{
    internal class DispatchingSearchListener : ISearchListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ISearchListener _listener;

        public DispatchingSearchListener(IContextThreadDispatcher dispatcher, ISearchListener listener)
        {
            _dispatcher = dispatcher;
            _listener = listener;
        }

        public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults, SearchResultKind searchResultsKind)
        {
            // The arguments are captured as passed, and the found sequence is the same reference,
            // not a copy, so it is enumerated only inside the dispatched call.
            _dispatcher.BeginInvoke(() => _listener.UpdateSearchResult(searchDefinitionId, found, totalResults, searchResultsKind));
        }
    }
}
