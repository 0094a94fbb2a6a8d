/*
 * Receives the progress of a text search: a start notification with the request, state updates
 * with an optional current index and result count, an end-of-document message, and the full result
 * set when the search finishes.
 */
using System.Collections.Generic;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public enum SearchState
    {
        None,
        Searching,
        Found,
    }

    public interface ITextSearchListener
    {
        void OnSearchStarted(TextSearchRequest request);
        void UpdateSearchState(SearchState searchState, int? currentResultIndex, int? resultCount);
        void ShowEndDocumentMessage(string searchText, bool searchUp);
        void OnSearchFinished(IReadOnlyCollection<TextSearchResult> allResults);
    }
}
