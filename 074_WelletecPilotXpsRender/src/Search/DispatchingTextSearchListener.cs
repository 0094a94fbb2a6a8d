/*
 * Wraps another text search listener so that each of its four callbacks is queued onto a context
 * thread through the dispatcher's BeginInvoke instead of running on the caller's thread. Every
 * method captures its arguments in a closure and returns at once, so the wrapped listener receives
 * the calls later, in the order the dispatcher runs them.
 */
using Welletec.Pilot.XpsRender.Viewer;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsRender.Search
{
    class DispatchingTextSearchListener : ITextSearchListener
    {
        /// <summary>
        /// Target thread for every forwarded callback; the wrapped listener is only ever called
        /// through it.
        /// </summary>
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ITextSearchListener _listener;

        public DispatchingTextSearchListener(IContextThreadDispatcher dispatcher, ITextSearchListener listener)
        {
            _dispatcher = dispatcher;
            _listener = listener;
        }

        public void OnSearchStarted(TileRender.TextSearchRequest request)
        {
            _dispatcher.BeginInvoke(() => { _listener.OnSearchStarted(request); });
        }

        public void UpdateSearchState(SearchState searchState, int? currentResultIndex, int? resultCount)
        {
            _dispatcher.BeginInvoke(() => { _listener.UpdateSearchState(searchState, currentResultIndex, resultCount); });
        }

        public void ShowEndDocumentMessage(string searchText, bool searchUp)
        {
            _dispatcher.BeginInvoke(() => { _listener.ShowEndDocumentMessage(searchText, searchUp); });
        }

        public void OnSearchFinished(IReadOnlyCollection<TileRender.TextSearchResult> allResults)
        {
            _dispatcher.BeginInvoke(() => { _listener.OnSearchFinished(allResults); });
        }
    }
}
