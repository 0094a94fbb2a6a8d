/*
 * Converts only in the back direction: a bound collection becomes a list of the
 * BimModelCheckerTreeItemBase elements it holds, and the forward direction throws. As a
 * MarkupExtension it returns itself, so XAML can use it inline without declaring a resource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    internal class BimModelCheckerJournalItemConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collection = value as IEnumerable;
            // Elements of other types are dropped, and a null or non-enumerable value yields an
            // empty list rather than null.
            var items = collection is null ? null : collection.OfType<BimModelCheckerTreeItemBase>().ToList();
            return items ?? new List<BimModelCheckerTreeItemBase>();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
