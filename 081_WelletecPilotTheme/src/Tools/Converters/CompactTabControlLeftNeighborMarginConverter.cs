/*
 * Two multi-value converters read the same first two inputs, a Visibility and a bool. The margin
 * converter gives a right margin of values[2] only when the visibility is Visible and the bool is
 * exactly false. The span converter gives 1 when the visibility is Visible and the bool is
 * anything but false, and 3 in every other case.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Brushes = System.Windows.Media.Brushes;

namespace Welletec.Pilot.Theme.Tools.Converters
{
    public class CompactTabControlLeftNeighborMarginConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] as Visibility? != Visibility.Visible) return new Thickness(0);
            if (values[1] as bool? != false) return new Thickness(0);

            // values[2] must be a boxed double; a GridLength or any other type yields null and so
            // a zero margin. Example: Visible, false and 24.0 give Thickness(0, 0, 24, 0).
            var gridLength = values[2] as double?;

            if (gridLength == null)
            {
                return new Thickness(0);
            }

            return new Thickness(0, 0, gridLength.Value, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class CompactTabControlLeftNeighborColumnSpanConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] as Visibility? != Visibility.Visible) return 3;
            // Reached only when Visible; a true, null or non-bool values[1] narrows the span to 1,
            // while false falls through to 3.
            if (values[1] as bool? != false) return 1;
            return 3;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
