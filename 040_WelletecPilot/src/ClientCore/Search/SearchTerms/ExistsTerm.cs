/*
 * Thin wrapper around an SDK existence term. The constructor rejects null, and the field name and
 * Lucene text are read from the wrapped term on every call rather than cached.
 */
using System;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.SearchTerms
{
    internal class ExistsTerm : ISearchTerm
    {
        private readonly Welletec.Pilot.SDK.ISearchTerm _searchTerm;

        public ExistsTerm(Welletec.Pilot.SDK.ISearchTerm searchTerm)
        {
            _searchTerm = searchTerm ?? throw new ArgumentNullException(nameof(searchTerm));
        }

        public string FieldName => _searchTerm.FieldName;

        public string ToLuceneString() => _searchTerm.ToLuceneString();
    }
}
