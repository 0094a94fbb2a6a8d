using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore.Search
{
    /// <summary>
    /// A search as the search expression contexts build it: the objects' query, the files'
    /// query, the queries of the objects' context (attributes of linked objects), the type filter,
    /// whether the search may run within the current folder, and the sort criteria.
    /// </summary>
    public class SearchRequest
    {
        public SearchRequest(string searchString, string fileSearchString, List<string> contextSearchStrings,
            string typeFilter, bool isContextSearch, IReadOnlyList<SortCriterion> sortCriteria)
        {
            SearchString = searchString;
            FileSearchString = fileSearchString;
            ContextSearchStrings = contextSearchStrings ?? new List<string>();
            TypeFilter = typeFilter;
            IsContextSearch = isContextSearch;
            SortCriteria = sortCriteria;
        }

        /// <summary>
        /// A new empty request on each access: no queries, context search allowed, no sorting.
        /// </summary>
        public static SearchRequest Empty => new SearchRequest(null, null, null, null, true, null);

        public string SearchString { get; }

        public string FileSearchString { get; }

        public List<string> ContextSearchStrings { get; }

        public string TypeFilter { get; }

        public bool IsContextSearch { get; }

        /// <summary>
        /// Null when the expression names no sorting.
        /// </summary>
        public IReadOnlyList<SortCriterion> SortCriteria { get; }

        /// <summary>
        /// True when there is neither an objects' nor a files' query.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(SearchString) && string.IsNullOrEmpty(FileSearchString);
    }
}
