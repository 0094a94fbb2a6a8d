/*
 * Immutable search request holding a main search string, an optional file search string and a
 * context-search flag.
 */
namespace Welletec.Pilot.ClientCore.Search
{
    public partial class SearchRequest
    {
        /// <summary>
        /// Defaults to no file search string, with context search on.
        /// </summary>
        public SearchRequest(string searchString)
            : this(searchString, null, true)
        {
        }

        public SearchRequest(string searchString, string fileSearchString, bool isContextSearch)
        {
            SearchString = searchString;
            FileSearchString = fileSearchString;
            IsContextSearch = isContextSearch;
        }

        public static SearchRequest Empty
        {
            // Returns a new instance on each read, with both strings null.
            get { return new SearchRequest(null); }
        }

        public string SearchString { get; }

        public string FileSearchString { get; }

        public bool IsContextSearch { get; }

        public bool IsEmpty
        {
            // IsContextSearch plays no part in whether the request is empty.
            get { return string.IsNullOrEmpty(SearchString) && string.IsNullOrEmpty(FileSearchString); }
        }
    }
}
