/*
 * Marks a term that came from an any-of query. FieldName and ToLuceneString go straight to the
 * wrapped SDK term, so it renders exactly as that term does.
 */
using System;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.SearchTerms
{
    internal class AnyOfSearchTerm : ISearchTerm
    {
        private readonly Welletec.Pilot.SDK.ISearchTerm _searchTerm;

        public AnyOfSearchTerm(Welletec.Pilot.SDK.ISearchTerm searchTerm)
        {
            // Rejects null so that both members can read the wrapped term without checks.
            _searchTerm = searchTerm ?? throw new ArgumentNullException(nameof(searchTerm));
        }

        public string FieldName => _searchTerm.FieldName;

        public string ToLuceneString()
        {
            return _searchTerm.ToLuceneString();
        }
    }
}
