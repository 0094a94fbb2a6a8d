/*
 * Binding converter that negates a bool; it works one way only, because converting back throws.
 */
using System;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Converters
{
    class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws unless value is a boxed bool.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
