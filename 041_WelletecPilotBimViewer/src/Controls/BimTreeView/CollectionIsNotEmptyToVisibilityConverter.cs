/*
 * Maps a bound value to Visibility: Visible for an ICollection with at least one element, and
 * Collapsed for an empty collection, null, or a value that is not an ICollection.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.BimViewer.Controls.BimTreeView
{
    internal class CollectionIsNotEmptyToVisibilityConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collection = value as ICollection;
            return collection != null && collection.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
