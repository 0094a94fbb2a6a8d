/*
 * Wraps an SDK range term and passes its field name and text through unchanged.
 */
using System;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.SearchTerms
{
    internal class RangeSearchTerm : ISearchTerm
    {
        private readonly Welletec.Pilot.SDK.ISearchTerm _searchTerm;

        public RangeSearchTerm(Welletec.Pilot.SDK.ISearchTerm searchTerm)
        {
            _searchTerm = searchTerm ?? throw new ArgumentNullException(nameof(searchTerm));
        }

        public string FieldName => _searchTerm.FieldName;

        /// <summary>
        /// Explicit implementation: the text is reachable only through ISearchTerm, which is how
        /// QueryBuilderFactory calls it.
        /// </summary>
        string ISearchTerm.ToLuceneString()
        {
            return _searchTerm.ToLuceneString();
        }
    }
}
