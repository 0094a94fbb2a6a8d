/*
 * Converts a bound selection back into a list of check-result items. The forward direction throws
 * NotSupportedException, so this converter only fits bindings that write to the source. Any
 * enumerable yields its BimModelCheckerResultBase elements and drops the rest, and a null or
 * non-enumerable value yields an empty list, so the source never receives null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.BimModelCheckerJournalDetails
{
    class BimModelCheckerSelectedObjectsConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collection = value as IEnumerable;
            List<BimModelCheckerResultBase> result = (value is IEnumerable)
                ? collection.OfType<BimModelCheckerResultBase>().ToList()
                : null;
            return result ?? new List<BimModelCheckerResultBase>();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
