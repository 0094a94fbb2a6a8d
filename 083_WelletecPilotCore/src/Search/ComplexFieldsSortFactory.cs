/*
 * Turns a list of sort definitions into a Lucene Sort. Fields sorted by org unit or user state get
 * custom comparer sources, and all other fields sort as strings.
 */
using Welletec.Pilot.Core.Search.Sorting;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Search;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Фабрика сортировки, которая поддерживает нестандартные сортировки
    /// (как OrgUnitFieldComparerSource для сортировки по оргединицам)
    /// </summary>
    public class ComplexFieldsSortFactory : ISortFactory
    {
        private readonly IReadOnlyList<DSortDefinition> _sortDefinitions;
        private readonly Func<IReadOnlyDictionary<int, INPerson>> _getPeopleByPositions;
        private readonly Func<IReadOnlyDictionary<string, INUserState>> _getUserStates;

        public ComplexFieldsSortFactory(
            IReadOnlyList<DSortDefinition> sortDefinitions,
            Func<IReadOnlyDictionary<int, INPerson>> getPeopleByPositions,
            Func<IReadOnlyDictionary<string, INUserState>> getUserStates)
        {
            _sortDefinitions = sortDefinitions;
            _getPeopleByPositions = getPeopleByPositions;
            _getUserStates = getUserStates;
        }

        public Sort Create()
        {
            // With no definitions, results keep index order.
            if (!_sortDefinitions.Any())
                return Sort.INDEXORDER;

            var fields = new List<SortField>();
            // Each comparer source is created at most once for each Create call and shared by
            // every field that needs it. Because of this, each data delegate is also invoked at
            // most once.
            OrgUnitFieldComparerSource orgUnitComparerSource = null;
            UserStateFieldComparerSource userStateComparerSource = null;

            foreach (var sortDefinition in _sortDefinitions)
            {
                var fieldName = sortDefinition.FieldName;
                var descending = !sortDefinition.Ascending;

                switch (sortDefinition.ComparerType)
                {
                    case ComparerType.OrgUnitTitle:
                        // The delegate is checked only when a definition actually needs it. Sorts
                        // that never touch org units work without it.
                        if (_getPeopleByPositions == null)
                            throw new ArgumentNullException(nameof(_getPeopleByPositions));

                        orgUnitComparerSource ??= new OrgUnitFieldComparerSource(_getPeopleByPositions());
                        var orgUnitField = new SortField(fieldName, orgUnitComparerSource, descending);
                        fields.Add(orgUnitField);
                        break;
                    case ComparerType.UserStateTitle:
                        if (_getUserStates == null)
                            throw new ArgumentNullException(nameof(_getUserStates));

                        userStateComparerSource ??= new UserStateFieldComparerSource(_getUserStates());
                        var userStateField = new SortField(fieldName, userStateComparerSource, descending);
                        fields.Add(userStateField);
                        break;
                    default:
                        // Поля с префиксом i32 сортируются по оргединицам
                        if (fieldName.StartsWith("i32"))
                        {
                            if (_getPeopleByPositions == null)
                                throw new ArgumentNullException(nameof(_getPeopleByPositions));

                            orgUnitComparerSource ??= new OrgUnitFieldComparerSource(_getPeopleByPositions());
                            fields.Add(new SortField(fieldName, orgUnitComparerSource, descending));
                        }
                        else
                        {
                            var sortField = new SortField(fieldName, SortFieldType.STRING, descending);
                            // Documents with no value for the field sort after all documents that
                            // have one, whichever the direction.
                            sortField.SetMissingValue(SortField.STRING_LAST);
                            fields.Add(sortField);
                        }

                        break;
                }
            }

            return new Sort(fields.ToArray());
        }
    }
}
