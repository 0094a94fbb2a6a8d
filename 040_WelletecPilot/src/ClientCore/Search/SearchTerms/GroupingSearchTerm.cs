/*
 * Public wrapper that callers can build around any SDK term. Its field name and Lucene text are
 * those of the wrapped term, unchanged.
 */
using System;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.SearchTerms
{
    public class GroupingSearchTerm : ISearchTerm
    {
        private readonly Welletec.Pilot.SDK.ISearchTerm _searchTerm;

        public GroupingSearchTerm(Welletec.Pilot.SDK.ISearchTerm searchTerm)
        {
            // Fails at construction so that later reads never see a null term.
            _searchTerm = searchTerm ?? throw new ArgumentNullException(nameof(searchTerm));
        }

        public string FieldName => _searchTerm.FieldName;

        public string ToLuceneString()
        {
            return _searchTerm.ToLuceneString();
        }
    }
}
