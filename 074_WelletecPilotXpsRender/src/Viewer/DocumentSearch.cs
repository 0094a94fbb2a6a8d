/*
 * Steps through text-search hits that are computed per page as tasks keyed by page index, and
 * reports progress to a listener. The constructor announces the search, and once every page task
 * finishes it publishes the total count and all results. NextResultAsync moves forward or back
 * from the current match, crossing pages as needed. After each step the listener gets the match's
 * position in the whole document.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Viewer
{
    internal class DocumentSearch
    {
        private SearchMatch _currentMatch;
        /// <summary>
        /// Keys are treated as page indices 0 to Count-1, because navigation looks pages up by
        /// number and uses Count as the upper bound.
        /// </summary>
        private readonly IReadOnlyDictionary<int, Task<IReadOnlyList<TextSearchResult>>> _pageSearches;
        private readonly ITextSearchListener _listener;
        private int? _resultsCount;
        public TextSearchRequest Request { get; }
        public ITextSearchListener Listener => _listener;

        public DocumentSearch(
            TextSearchRequest request,
            IReadOnlyDictionary<int, Task<IReadOnlyList<TextSearchResult>>> pageSearches,
            ITextSearchListener listener)
        {
            Request = request;
            _pageSearches = pageSearches;
            _listener = listener;
            _listener.OnSearchStarted(request);
            _listener.UpdateSearchState(SearchState.Searching, 0, null);
            // This continuation is not awaited. Results are added one chunk per page, in Values
            // order, before the finished state is sent.
            Task.WhenAll(_pageSearches.Values).ContinueWith(t =>
            {
                _resultsCount = _pageSearches.Sum(r => r.Value.Result.Count);
                var results = new ChunkedCollection<TextSearchResult>(10);
                foreach (var pageSearch in _pageSearches.Values)
                    results.AddChunk(pageSearch.Result);                
                _listener.OnSearchFinished(results);
                InvalidateSearchStateAsync();
            });
        }

        public async Task<SearchMatch> NextResultAsync(bool searchUp)
        {
            // With no current match the walk starts on page 0. A null result means no further hit
            // in that direction; it leaves the current match unchanged, and there is no
            // wrap-around.
            var match = await NextResultCoreAsync(searchUp, _currentMatch?.PageIndex ?? 0, false);
            if (match != null)
                _currentMatch = match;
            await InvalidateSearchStateAsync();
            return match;
        }

        private async Task<SearchMatch> NextResultCoreAsync(bool searchUp, int pageIndex, bool resetQuadIndex)
        {
            var pageResults = await _pageSearches[pageIndex];
            var result = NextResultOnCurrentPage(pageResults, searchUp, resetQuadIndex);
            if (result != null)
                return new SearchMatch(pageIndex, pageResults[result.Value].Quad, result.Value);

            var nextPage = Next(pageIndex, searchUp);
            if (IsOutside(nextPage, _pageSearches.Count))
                return null;

            // Later pages start from their first hit when going down or their last when going up.
            // For example, after index 4 on a page with 5 hits, index 5 is outside, so the walk
            // moves to index 0 of the next page.
            return await NextResultCoreAsync(searchUp, nextPage, true);
        }

        private int? NextResultOnCurrentPage(IReadOnlyList<TextSearchResult> currentPageResults, bool searchUp, bool resetQuadIndex)
        {
            if (currentPageResults.Count == 0)
                return null;

            var nextIndex = _currentMatch == null | resetQuadIndex ? searchUp ? currentPageResults.Count - 1 : 0 : Next(_currentMatch.QuadIndex, searchUp);
            if (IsOutside(nextIndex, currentPageResults.Count))
                return null;

            return nextIndex;
        }

        private int Next(int current, bool searchUp)
        {
            return !searchUp ? current + 1 : current - 1;
        }

        private bool IsOutside(int index, int lenght)
        {
            // Valid indices run from 0 to length-1, so with an empty list every index is outside.
            return index < 0 || index > lenght - 1;
        }

        private async Task InvalidateSearchStateAsync()
        {
            if (_currentMatch == null && _resultsCount == null)
                return;
            var index =  _currentMatch != null ? await GetMatchIndex(_currentMatch) : (int?)null;
            _listener.UpdateSearchState(SearchState.Found, index, _resultsCount);
        }

        private async Task<int> GetMatchIndex(SearchMatch match)
        {
            // Zero-based position in the whole document: the hit counts of all earlier pages plus
            // the index on this page. For example, pages with 3 and 2 hits and a match at index 1
            // on page 1 give 4. Each earlier page task is awaited.
            var index = match.QuadIndex;
            for (int i = 0; i < match.PageIndex; i++)
            {
                var results = await _pageSearches[i];
                index += results.Count;
            }
            return index;
        }
    }

    public class SearchMatch
    {
        public SearchMatch(int pageIndex, Quad2D quad, int quadIndex)
        {
            PageIndex = pageIndex;
            Quad = quad;
            QuadIndex = quadIndex;
        }

        public int PageIndex { get; }
        public Quad2D Quad { get; }
        public int QuadIndex { get; }
    }
}
