/*
 * Returns true for a null or empty string, and a non-string value throws InvalidCastException at
 * the cast.
 */
using System;
using System.Globalization;

namespace Welletec.Pilot.VisualElements.Tools
{
    using System.Windows;

    public class StringIsNullOrEmptyConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty((string) value);
        }
    }
}
