/*
 * Wraps an SDK exists term as a client ISearchTerm. FieldName and ToLuceneString come straight
 * from the wrapped term, and the constructor requires that term to be non-null.
 */
using Welletec.Pilot.Common.Search;
using SDK = Welletec.Pilot.SDK;

namespace Welletec.Pilot.ClientCore.Search.SearchTerms
{
    internal class ExistsTerm : ISearchTerm
    {
        private readonly SDK.ISearchTerm _searchTerm;

        public string FieldName => _searchTerm.FieldName;

        public ExistsTerm(SDK.ISearchTerm searchTerm)
        {
            if (searchTerm == null)
                throw new System.ArgumentNullException(nameof(searchTerm));

            _searchTerm = searchTerm;
        }

        public string ToLuceneString() => _searchTerm.ToLuceneString();
    }
}
