/*
 * Queues search results onto the dispatcher before handing them to the wrapped listener. It also
 * exposes that dispatcher through the Dispatcher property required by IDispatchingListener. The
 * result arguments are captured as given.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    class DispatchingSearchListener : ISearchListener, IDispatchingListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ISearchListener _listener;

        public DispatchingSearchListener(IContextThreadDispatcher dispatcher, ISearchListener listener)
        {
            _dispatcher = dispatcher;
            _listener = listener;
        }

        /// <summary>
        /// Returns the same dispatcher that the search results are queued on.
        /// </summary>
        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults, SearchResultKind searchResultsKind)
        {
            _dispatcher.BeginInvoke(() => _listener.UpdateSearchResult(searchDefinitionId, found, totalResults, searchResultsKind));
        }
    }
}
