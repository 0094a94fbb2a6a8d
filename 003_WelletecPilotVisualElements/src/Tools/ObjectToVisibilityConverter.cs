/*
 * Visible for any non-null value and Collapsed for null. The value itself is not inspected, so an
 * empty string or false still counts as present.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class ObjectToVisibilityConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
