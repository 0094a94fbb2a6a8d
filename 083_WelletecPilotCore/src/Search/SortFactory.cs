/*
 * Builds a Lucene Sort from a list of sort definitions, falling back to index order when the list
 * is empty. Fields whose name starts with "i32" are ordered by a custom comparer source built from
 * a people-by-position map, while all others sort as strings. A definition with Ascending false
 * becomes a reversed field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core.Search.Sorting;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search
{
    public class SortFactory : ISortFactory
    {
        private readonly List<DSortDefinition> _sortDefinitions;
        private readonly Func<IReadOnlyDictionary<int, INPerson>> _getPeopleByPositions;

        public SortFactory(List<DSortDefinition> sortDefinitions, Func<IReadOnlyDictionary<int, INPerson>> getPeopleByPositions = null)
        {
            _sortDefinitions = sortDefinitions;
            _getPeopleByPositions = getPeopleByPositions;
        }

        public Sort Create()
        {
            if (!_sortDefinitions.Any())
                return Sort.INDEXORDER;

            var sortFields = new List<SortField>();
            OrgUnitFieldComparerSource orgUnitFieldComparerSource = null;

            foreach (var sortDefinition in _sortDefinitions)
            {
                var name = sortDefinition.FieldName;
                var reverse = !sortDefinition.Ascending;
                var sortOrgUnit = name.StartsWith("i32");
                SortField sortField;
                if (sortOrgUnit)
                {
                    // Only "i32" fields need the delegate, so a factory built without it still
                    // works for string-only sorts.
                    if(_getPeopleByPositions == null) throw new ArgumentNullException(nameof(_getPeopleByPositions));
                    // The ?? means the map is fetched at most once per Create call, and every
                    // "i32" field shares that one comparer source.
                    orgUnitFieldComparerSource = orgUnitFieldComparerSource ?? new OrgUnitFieldComparerSource(_getPeopleByPositions());
                    sortField = new SortField(name, orgUnitFieldComparerSource, reverse);
                    sortFields.Add(sortField);
                }
                else
                {
                    sortField = new SortField(name, SortFieldType.STRING, reverse);
                    // Documents with no value for the field sort after those that have one.
                    sortField.SetMissingValue(SortField.STRING_LAST);
                    sortFields.Add(sortField);
                }
            }
            return new Sort(sortFields.ToArray());
        }

        /// <summary>
        /// Its list is empty, so Create always returns Sort.INDEXORDER.
        /// </summary>
        public static readonly ISortFactory IndexOrder = new SortFactory(new List<DSortDefinition>());
    }
}
