using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore.Search
{
    /// <summary>
    /// The rest of the search request, as the search expression contexts build it: the queries of
    /// the objects' context (attributes of linked objects), the type filter and the sort criteria.
    /// </summary>
    public partial class SearchRequest
    {
        public SearchRequest(string searchString, string fileSearchString, List<string> contextSearchStrings,
            string typeFilter, bool isContextSearch, IReadOnlyList<SortCriterion> sortCriteria)
            : this(searchString, fileSearchString, isContextSearch)
        {
            ContextSearchStrings = contextSearchStrings ?? new List<string>();
            TypeFilter = typeFilter;
            SortCriteria = sortCriteria;
        }

        public List<string> ContextSearchStrings { get; } = new List<string>();

        public string TypeFilter { get; }

        /// <summary>
        /// Null when the expression names no sorting.
        /// </summary>
        public IReadOnlyList<SortCriterion> SortCriteria { get; }
    }
}
