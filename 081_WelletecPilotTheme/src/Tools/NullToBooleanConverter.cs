/*
 * Converts a binding value to true when it is null and false otherwise; it works one way only,
 * since ConvertBack throws NotImplementedException.
 */
using System;
using System.Globalization;

namespace Welletec.Pilot.Theme.Tools
{
    public class NullToBooleanConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
