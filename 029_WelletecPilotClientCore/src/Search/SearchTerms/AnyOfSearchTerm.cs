/*
 * Wraps an SDK search term as a client ISearchTerm for any-of queries. FieldName and
 * ToLuceneString are forwarded unchanged to the wrapped term, and the constructor rejects a null
 * term.
 */
using Welletec.Pilot.Common.Search;
using SDK = Welletec.Pilot.SDK;

namespace Welletec.Pilot.ClientCore.Search.SearchTerms
{
    internal class AnyOfSearchTerm : ISearchTerm
    {
        private readonly SDK.ISearchTerm _searchTerm;

        public string FieldName => _searchTerm.FieldName;

        public AnyOfSearchTerm(SDK.ISearchTerm searchTerm)
        {
            if (searchTerm == null)
                throw new System.ArgumentNullException(nameof(searchTerm));

            _searchTerm = searchTerm;
        }

        public string ToLuceneString() => _searchTerm.ToLuceneString();
    }
}
