/*
 * Turns a nullable double into a Thickness with only the left side set.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Pilot.Theme.Controls.Slider
{
    public class DoubleToLeftMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives a zero Thickness, and 12.5 gives Thickness(12.5, 0, 0, 0). A
            // boxed value of any other type makes the cast throw.
            var input = (double?) value;
            return input.HasValue ? new Thickness(input.Value, 0, 0, 0) : new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, since converting back always
            // throws.
            throw new NotSupportedException();
        }
    }
}
