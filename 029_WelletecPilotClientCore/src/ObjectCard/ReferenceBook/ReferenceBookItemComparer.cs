/*
 * Orders reference-book rows by type sort order first, then by a property named in the sort state
 * and read by reflection, and finally by hash code. ComparePropertyValues is public and static and
 * works on any two objects that both expose the named property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public class ReferenceBookItemComparer : IComparer<ReferenceBookItem>
    {
        private readonly SortStateS _sortState;

        public ReferenceBookItemComparer(SortStateS sortState)
        {
            _sortState = sortState;
        }

        public int Compare(ReferenceBookItem x, ReferenceBookItem y)
        {
            // direction is +1 for ascending and -1 otherwise; it multiplies property and hash
            // results so that descending reverses them.
            var direction = _sortState.SortDirection == System.ComponentModel.ListSortDirection.Ascending ? 1 : -1;

            if (x == null && y == null)
                return 0;
            if (x == null)
                return (int)_sortState.SortDirection * -1;
            if (y == null)
                return (int)_sortState.SortDirection;

            var result = 0;

            // Rows of different types are ordered by their types' Sort values before any property
            // is looked at.
            result = x.Type.Sort.CompareTo(y.Type.Sort);

            if (result != 0)
                return result;

            result = ComparePropertyValues(_sortState.PropertyName, direction, x, y);

            return result;
        }

        public static int ComparePropertyValues(string propertyName, int direction, object x, object y)
        {
            var result = 0;
            var xType = x.GetType();
            var yType = y.GetType();
            var xProp = xType.GetProperty(propertyName);
            var yProp = yType.GetProperty(propertyName);
            // Strings use NaturalComparer; if that ties, the values go on to the IComparable check
            // below.
            if (xProp.PropertyType == typeof(string)
                && yProp.PropertyType == typeof(string))
            {
                var xValue = xProp.GetValue(x, null);
                var yValue = yProp.GetValue(y, null);
                result = NaturalComparer.Compare(xValue?.ToString(), yValue?.ToString());
                if (result != 0)
                    return direction * result;
            }

            var xPropType = Nullable.GetUnderlyingType(xProp.PropertyType) ?? xProp.PropertyType;
            var yPropType = Nullable.GetUnderlyingType(yProp.PropertyType) ?? yProp.PropertyType;
            var xComparable = xPropType.GetInterfaces().Contains(typeof(IComparable));
            var yComparable = yPropType.GetInterfaces().Contains(typeof(IComparable));
            if (xComparable && yComparable)
            {
                var xValue = xProp.GetValue(x, null);
                var yValue = yProp.GetValue(y, null);
                // A null value sorts before a non-null one, and this result is returned without
                // applying direction.
                if (xValue == null && yValue == null)
                    return 0;
                if (xValue == null)
                    return -1;
                if (yValue == null)
                    return 1;
                var xComparableValue = (IComparable)xValue;
                var yComparableValue = (IComparable)yValue;
                result = xComparableValue.CompareTo(yComparableValue);
                if (result != 0)
                    return direction * result;
            }

            // Rows that are equal on every earlier test are ordered by hash code, which for
            // ReferenceBookItem is the hash of the object id.
            return direction * x.GetHashCode().CompareTo(y.GetHashCode());
        }
    }
}
