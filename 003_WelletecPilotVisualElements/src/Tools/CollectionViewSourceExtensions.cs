/*
 * Configures sorting and grouping of a CollectionViewSource's view by a property of the item type
 * T, found by reflection. Sorting installs an IComparer as CustomSort: either the caller's, or one
 * chosen by the property type, a date comparer for DateTime and DateTime? and a natural-order
 * comparer for everything else.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class CollectionViewSourceExtensions
    {
        public static void SetSort<T>(this CollectionViewSource collectionViewSource, string propertyName,
            ListSortDirection direction, IComparer comparer = null)
        {
            if (collectionViewSource == null) throw new ArgumentNullException("collectionViewSource");

            // The view must be a ListCollectionView or the cast throws; when a comparer is passed,
            // propertyName is not looked up at all.
            var view = (ListCollectionView)collectionViewSource.View;
            view.CustomSort = comparer ?? GetComparer<T>(propertyName, direction);
        }
        
        public static void SetGroup<T>(this CollectionViewSource collectionViewSource, string propertyName, IValueConverter converter)
        {
            if (collectionViewSource == null) throw new ArgumentNullException("collectionViewSource");
            if (typeof(T).GetProperty(propertyName) == null) throw new ArgumentException("propertyName");

            var view = (ListCollectionView)collectionViewSource.View;
            // Existing group descriptions are removed first, so each call leaves exactly one
            // grouping level.
            view.GroupDescriptions.Clear();

            var groupByDescription = converter != null
                ? new PropertyGroupDescription(propertyName, converter)
                : new PropertyGroupDescription(propertyName);
            view.GroupDescriptions.Add(groupByDescription);
        }

        public static IComparer GetComparer<T>(string propertyName, ListSortDirection direction)
        {
            var property = typeof(T).GetProperty(propertyName);
            if (property == null) throw new ArgumentException("propertyName");

            return GetComparer<T>(property, direction);
        }

        static IComparer GetComparer<T>(PropertyInfo property, ListSortDirection direction)
        {
            var resolver = new DelegatePropertyResolver<T>(property.Name);
            // Nullable DateTime also goes to DateTimeComparer; any other type, numbers included,
            // is compared by NaturalSortComparer.
            if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                return new DateTimeComparer(direction, resolver);

            return new NaturalSortComparer(direction, resolver);
        }
    }
}
