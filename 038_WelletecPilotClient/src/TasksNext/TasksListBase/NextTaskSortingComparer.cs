/*
 * Orders tasks, task tree nodes and list node view models by the current sort column, which is
 * given as a Lucene field name and resolved through the field-name mapper. Tree nodes and view
 * models are unwrapped to their storage objects and routed to the IObject comparison. That
 * comparison picks a strategy from the comparer type or the attribute type prefix, and on ties
 * falls back to the creation date. Person and user-state names are looked up on every comparison
 * through the supplied delegates. SetSortingField can be called again later to change the column
 * and direction without building a new comparer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Core.Search.Sorting;
using Lucene.Net.Documents;
using NodaTime;

namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
    internal class NextTaskSortingComparer : IComparer<INextTaskTreeNode>, IComparer<NodeViewModel>, IComparer<IObject>
    {
        private readonly LucineFieldNameMapper _fieldNameMapper;
        private readonly Func<IReadOnlyDictionary<int, INPerson>> _getPeopleByPositions;
        private readonly Func<IReadOnlyDictionary<Guid, INUserState>> _getUserStates;
        /// <summary>
        /// _attributeName, _attributeTypePrefix and _isAttribute are rewritten together by
        /// SetSortingField. The two strings are null when sorting by a non-attribute property.
        /// </summary>
        private string _attributeName;
        private string _attributeTypePrefix;
        private bool _isAttribute;
        private bool _isAscending;
        /// <summary>
        /// When set to OrgUnitTitle or UserStateTitle, this overrides the prefix-based strategy for
        /// attribute columns.
        /// </summary>
        private readonly ComparerType _comparerType;
        private readonly bool _isComparisonBySecondFieldEnabled;
        /// <summary>
        /// Resolution used by GetStringValue when it turns date attribute values into strings.
        /// </summary>
        private readonly DateResolution _dateResolution;
        
        /// <summary>
        /// Throws when the mapper or the initial sorting is null. The people and user-state
        /// delegates are not checked; they are invoked only by comparisons that need them.
        /// </summary>
        public NextTaskSortingComparer(LucineFieldNameMapper fieldNameMapper, SortStateS initialSorting,
            Func<IReadOnlyDictionary<int, INPerson>> getPeopleByPositions,
            Func<IReadOnlyDictionary<Guid, INUserState>> getUserStates,
            ComparerType comparerType = ComparerType.Default,
            bool enableComparisonBySecondField = true,
            DateResolution dateResolution = DateResolution.SECOND)
        {
            _fieldNameMapper = fieldNameMapper ?? throw new ArgumentNullException(nameof(fieldNameMapper));
            _comparerType = comparerType;
            _getPeopleByPositions = getPeopleByPositions;
            _getUserStates = getUserStates;

            if (initialSorting == null)
                throw new ArgumentNullException(nameof(initialSorting));

            SetSortingField(initialSorting);
            _isComparisonBySecondFieldEnabled = enableComparisonBySecondField;
            _dateResolution = dateResolution;
        }

        /// <summary>
        /// Null objects go after non-null ones in ascending order and before them in descending
        /// order; two nulls are equal.
        /// </summary>
        public int Compare(IObject x, IObject y)
        {
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return MoveXToTheEnd();
            }

            if (y == null)
            {
                return MoveYToTheEnd();
            }

            // Properties whose name starts with DObject are not attributes, and every one of them
            // sorts by creation date.
            if (!_isAttribute)
            {
                return CompareValue(x.Created, y.Created);
            }

            switch (_comparerType)
            {
                // Resolves each position number to the person's display name and compares the
                // names. Two positions held by people with the same name therefore tie, then fall
                // back to creation date.
                case ComparerType.OrgUnitTitle:
                    var xPosition = GetInt32Value(x);
                    var yPosition = GetInt32Value(y);
                    var xPersonName = GetPersonName(xPosition);
                    var yPersonName = GetPersonName(yPosition);
                    var returnValue = CompareString(xPersonName, yPersonName);
                    if (_isComparisonBySecondFieldEnabled && returnValue == 0)
                        return CompareBySecondField(x, y);

                    return returnValue;
                // Compares user-state titles, not the identifiers themselves.
                case ComparerType.UserStateTitle:
                    var xUserStateGuid = GetGuidValue(x);
                    var yUserStateGuid = GetGuidValue(y);
                    var xUserState = GetUserState(xUserStateGuid);
                    var yUserState = GetUserState(yUserStateGuid);
                    var changeState = CompareString(xUserState, yUserState);
                    if (_isComparisonBySecondFieldEnabled && changeState == 0)
                        return CompareBySecondField(x, y);

                    return changeState;
                default:
                    // The prefix from the field-name mapper decides how the attribute value is
                    // read and compared.
                    switch (_attributeTypePrefix)
                    {
                        case "t":
                        case "s":
                            var xString = GetStringValue(x);
                            var yString = GetStringValue(y);
                            var xyString = CompareString(xString, yString);
                            if (_isComparisonBySecondFieldEnabled && xyString == 0)
                                return CompareBySecondField(x, y);

                            return xyString;
                        // Values under this prefix are treated as positions and compared by person
                        // display name, exactly as in the OrgUnitTitle case.
                        case "i32":
                            var xInt = GetInt32Value(x);
                            var yInt = GetInt32Value(y);
                            var xName = GetPersonName(xInt);
                            var yName = GetPersonName(yInt);
                            var xyPerso = CompareString(xName, yName);
                            if (_isComparisonBySecondFieldEnabled && xyPerso == 0)
                                return CompareBySecondField(x, y);

                            return xyPerso;
                        case "i64":
                            var xLong = GetNumericValue<long>(x);
                            var yLong = GetNumericValue<long>(y);
                            var xyLong = CompareValue(xLong, yLong);
                            if (_isComparisonBySecondFieldEnabled && xyLong == 0)
                                return CompareBySecondField(x, y);

                            return xyLong;
                        case "d":
                            var xDouble = GetNumericValue<double>(x);
                            var yDouble = GetNumericValue<double>(y);
                            var xyDouble = CompareValue(xDouble, yDouble);
                            if (_isComparisonBySecondFieldEnabled && xyDouble == 0)
                                return CompareBySecondField(x, y);

                            return xyDouble;
                        // Any other prefix compares the values' ToString text; a missing attribute
                        // or null value counts as blank.
                        default:
                            string xV = null, yV = null;
                            if (x.Attributes.TryGetValue(_attributeName, out var attributeX))
                            {
                                xV = attributeX?.Value?.ToString();
                            }

                            if (y.Attributes.TryGetValue(_attributeName, out var attributeY))
                            {
                                yV = attributeY?.Value?.ToString();
                            }

                            var compare = CompareString(xV, yV);
                            if (_isComparisonBySecondFieldEnabled && compare == 0)
                                return CompareBySecondField(x, y);

                            return compare;
                    }
            }
        }

        /// <summary>
        /// In descending mode the swapped arguments cancel the swap inside CompareValue. Ties are
        /// therefore always ordered by creation date from older to newer, whatever the direction.
        /// </summary>
        private int CompareBySecondField(IObject x, IObject y)
        {
            return _isAscending
                ? CompareValue(x.Created, y.Created)
                : CompareValue(y.Created, x.Created);
        }

        /// <summary>
        /// Unwraps tree nodes; a null node is handled as a null object.
        /// </summary>
        public int Compare(INextTaskTreeNode x, INextTaskTreeNode y) => Compare(x?.StorageItem, y?.StorageItem);

        /// <summary>
        /// Throws for a null state or an empty property name. Direction comes from SortDirection.
        /// The mapper supplies the attribute name and type prefix only for attribute columns.
        /// </summary>
        public void SetSortingField(SortStateS sortState)
        {
            if (sortState == null)
                throw new ArgumentNullException(nameof(sortState));

            if(string.IsNullOrEmpty(sortState.PropertyName))
                throw new ArgumentNullException(nameof(sortState.PropertyName));

            var propertyName = sortState.PropertyName;
            _isAttribute = !propertyName.StartsWith("DObject");
            _isAscending = sortState.SortDirection == ListSortDirection.Ascending;
            _attributeName = _isAttribute ? _fieldNameMapper.FromLuceneFieldName(propertyName) : null;
            _attributeTypePrefix = _isAttribute ? _fieldNameMapper.GetLuceneAttributeTypePrefix(propertyName) : null;
        }

        /// <summary>
        /// Returns null for an unknown position; CompareString then treats the null name as blank.
        /// </summary>
        private string GetPersonName(int orgUnitId)
        {
            if (!_getPeopleByPositions().TryGetValue(orgUnitId, out var person))
                return null;

            return person?.DisplayName;
        }

        private string GetUserState(Guid userStateGuid)
        {
            if (!_getUserStates().TryGetValue(userStateGuid, out var userState))
                return null;

            return userState.Title;
        }

        /// <summary>
        /// DateTime values are turned into strings through Lucene DateTools at the configured
        /// resolution, so they go through the same string comparison. A missing attribute yields
        /// null.
        /// </summary>
        private string GetStringValue(IObject nextTask)
        {
            if (!nextTask.Attributes.TryGetValue(_attributeName, out var id))
                return null;

            if (id.Value is DateTime date)
            {
                return DateTools.DateToString(SpecifyDateKindIfDefault(date), _dateResolution);
            }

            return (string)id.Value;
        }

        private Guid GetGuidValue(IObject nextTask)
        {
            if (!nextTask.Attributes.TryGetValue(_attributeName, out var id))
                return Guid.Empty;

            return (Guid)id.Value;
        }

        /// <summary>
        /// A missing attribute or null value gives default(T), which for numbers is 0. Such a value
        /// sorts as a real zero instead of being moved to the end.
        /// </summary>
        private T GetNumericValue<T>(IObject nextTask)
        {
            if (!nextTask.Attributes.TryGetValue(_attributeName, out var id))
                return default;

            if (id == null || id.Value == null) return default;

            return (T)id.Value;
        }

        /// <summary>
        /// An array yields its largest element, so positions {3, 17, 5} sort as 17. An empty array,
        /// a missing attribute or a null value gives 0. A long above int.MaxValue throws
        /// ArgumentOutOfRangeException naming the attribute and the value.
        /// </summary>
        private int GetInt32Value(IObject nextTask)
        {
            if (!nextTask.Attributes.TryGetValue(_attributeName, out var id))
                return 0;

            if (id?.Value == null)
                return 0;

            if (id.IsArray)
            {
                if (id.ArrayIntValue == null || !id.ArrayIntValue.Any())
                    return 0;

                return id.ArrayIntValue.Max();
            }

            if (id.Value is long)
            {
                if ((long)id.Value > int.MaxValue)
                    throw new ArgumentOutOfRangeException($"{_attributeName}: {(long)id.Value}");

                return Convert.ToInt32(id.Value);
            }

            return (int)id.Value;
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all count as blank. Two blanks are equal, and a
        /// blank value goes after text in ascending order and before it in descending order.
        /// </summary>
        private int CompareString(string x, string y)
        {
            if (string.IsNullOrWhiteSpace(x) && string.IsNullOrWhiteSpace(y))
            {
                return 0;
            }

            if (string.IsNullOrWhiteSpace(x))
            {
                return MoveXToTheEnd();
            }

            if (string.IsNullOrWhiteSpace(y))
            {
                return MoveYToTheEnd();
            }

            // A leading space on either side trims both strings and compares again, so " beta" vs
            // "Alpha" becomes "beta" vs "Alpha". Otherwise the comparison is ordinal and
            // case-insensitive, with the arguments swapped for descending.
            if (x.StartsWith(" ") || y.StartsWith(" "))
            {
                return CompareString(x.Trim(), y.Trim());
            }

            return _isAscending 
                ? string.Compare(x, y, StringComparison.OrdinalIgnoreCase)
                : string.Compare(y, x, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// When both values are present, CompareTo is applied in the current direction. Nulls are
        /// placed the same way as blanks in CompareString.
        /// </summary>
        private int CompareValue(IComparable x, IComparable y)
        {
            if (x != null && y != null)
            {
                return _isAscending ? x.CompareTo(y) : y.CompareTo(x);
            }

            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return MoveXToTheEnd();
            }

            return MoveYToTheEnd();
        }

        /// <summary>
        /// Меняет x на 1 или -1 в завивимости от настроек сортировки методом CompareTo
        /// </summary>
        private int MoveXToTheEnd()
        {
            // With a descending sort this returns -1, so x is placed before y rather than after
            // it.
            return _isAscending ? 1 : -1;
        }

        /// <summary>
        /// Меняет y на 1 или -1 в завивимости от настроек сортировки методом CompareTo
        /// </summary>
        private int MoveYToTheEnd()
        {
            return _isAscending ? -1 : 1;
        }

        /// <summary>
        /// Only an unspecified default DateTime (DateTime.MinValue) is marked as UTC. Every other
        /// date, including unspecified non-default ones, is returned unchanged.
        /// </summary>
        private DateTime SpecifyDateKindIfDefault(DateTime date)
        {
            if (date == default(DateTime) && date.Kind == DateTimeKind.Unspecified)
            {
                return DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }

            return date;
        }

        /// <summary>
        /// Nodes that are not object view models go after object nodes regardless of sort
        /// direction, unlike nulls in the other overloads.
        /// </summary>
        public int Compare(NodeViewModel x, NodeViewModel y)
        {
            var itemX = x as IObjectNodeViewModel;
            var itemY = y as IObjectNodeViewModel;

            if (itemX == null && itemY == null)
            {
                return 0;
            }

            if (itemX == null)
            {
                return 1;
            }

            if (itemY == null)
            {
                return -1;
            }

            return Compare(itemX.StorageItem, itemY.StorageItem);
        }
    }
}
