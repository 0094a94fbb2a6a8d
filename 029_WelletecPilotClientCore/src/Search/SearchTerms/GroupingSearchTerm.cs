/*
 * Public wrapper that gives an SDK search term the client ISearchTerm shape for grouping. It
 * forwards FieldName and ToLuceneString to that term and rejects a null term at construction.
 */
using Welletec.Pilot.Common.Search;
using SDK = Welletec.Pilot.SDK;

namespace Welletec.Pilot.ClientCore.Search.SearchTerms
{
    public class GroupingSearchTerm : ISearchTerm
    {
        private readonly SDK.ISearchTerm _searchTerm;

        public string FieldName => _searchTerm.FieldName;

        public GroupingSearchTerm(SDK.ISearchTerm searchTerm)
        {
            if (searchTerm == null)
                throw new System.ArgumentNullException(nameof(searchTerm));

            _searchTerm = searchTerm;
        }
        
        public string ToLuceneString() => _searchTerm.ToLuceneString();
    }
}
