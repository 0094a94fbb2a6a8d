/*
 * Client search term that adapts any SDK search term by forwarding FieldName and ToLuceneString to
 * it. The wrapped term must be non-null. StringField.ContainsAll returns its result in this type.
 */
using System;

namespace Welletec.Pilot.Client.Search
{
    public class GroupingSearchTerm : ISearchTerm
    {
        private readonly Welletec.Pilot.SDK.ISearchTerm _searchTerm;

        public GroupingSearchTerm(Welletec.Pilot.SDK.ISearchTerm searchTerm)
        {
            if (searchTerm == null)
                throw new ArgumentNullException(nameof(searchTerm));

            _searchTerm = searchTerm;
        }

        public string FieldName => _searchTerm.FieldName;

        public string ToLuceneString()
        {
            return _searchTerm.ToLuceneString();
        }
    }
}
