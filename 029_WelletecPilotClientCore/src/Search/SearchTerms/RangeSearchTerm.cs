/*
 * Wraps an SDK range term as a client ISearchTerm and rejects null at construction. ToLuceneString
 * is implemented explicitly, so it can only be called through an ISearchTerm reference.
 */
using Welletec.Pilot.Common.Search;
using SDK = Welletec.Pilot.SDK;

namespace Welletec.Pilot.ClientCore.Search.SearchTerms
{
    internal class RangeSearchTerm : ISearchTerm
    {
        private readonly SDK.ISearchTerm _searchTerm;

        public string FieldName => _searchTerm.FieldName;

        public RangeSearchTerm(SDK.ISearchTerm searchTerm)
        {
            if (searchTerm == null)
                throw new System.ArgumentNullException(nameof(searchTerm));

            _searchTerm = searchTerm;
        }
        
        string ISearchTerm.ToLuceneString() => _searchTerm.ToLuceneString();
    }
}
