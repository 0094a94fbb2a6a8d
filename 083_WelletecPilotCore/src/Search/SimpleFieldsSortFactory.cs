/*
 * Builds a Lucene Sort with one string field per definition, in list order, so earlier definitions
 * decide first; with no definitions, results keep index order.
 */
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Sorts on plain fields only, each compared as a string; unlike ComplexFieldsSortFactory it
    /// needs no people or user-state lookups.
    /// </summary>
    public class SimpleFieldsSortFactory : ISortFactory
    {
        private readonly IReadOnlyList<DSortDefinition> _sortDefinitions;

        public SimpleFieldsSortFactory(IReadOnlyList<DSortDefinition> sortDefinitions)
        {
            _sortDefinitions = sortDefinitions;
        }

        public Sort Create()
        {
            // A null or empty list gives Sort.INDEXORDER.
            if (_sortDefinitions == null || !_sortDefinitions.Any())
                return Sort.INDEXORDER;

            var fields = new List<SortField>();
            foreach (var sortDefinition in _sortDefinitions)
            {
                // The third argument means reverse, so Ascending false gives a descending field.
                var sortField = new SortField(sortDefinition.FieldName, SortFieldType.STRING, !sortDefinition.Ascending);
                // Documents without the field count as greater than any string, so they come last
                // when ascending.
                sortField.SetMissingValue(SortField.STRING_LAST);
                fields.Add(sortField);
            }

            return new Sort(fields.ToArray());
        }
    }
}
