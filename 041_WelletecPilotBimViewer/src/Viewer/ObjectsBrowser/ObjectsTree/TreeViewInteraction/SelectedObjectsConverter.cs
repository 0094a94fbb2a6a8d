/*
 * Converter for binding a tree's selected items back to the source as a List of
 * ObjectNodeViewModel. ConvertBack silently drops items of other types and returns an empty list
 * for null or non-enumerable input. Convert throws, so the converter only works in the
 * target-to-source direction.
 */
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.TreeViewInteraction
{
    class SelectedObjectsConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IEnumerable)?.OfType<ObjectNodeViewModel>().ToList() ?? new List<ObjectNodeViewModel>();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
