/*
 * Returns Visibility.Visible or true when the bound value's runtime type is exactly the Type given
 * as the converter parameter, and Collapsed or false otherwise; converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Welletec.Pilot.Client.Converters
{
    class CompareTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = parameter as Type;
            // A missing or non-Type parameter, or a null value, counts as a match; the type test
            // is exact, so an instance of a subclass of the parameter type yields Collapsed or
            // false.
            if (type is null || value is null || value.GetType() == type)
            {
                if (targetType == typeof(Visibility))
                    return Visibility.Visible;
                return true;
            }

            if (targetType == typeof(Visibility))
                return Visibility.Collapsed;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
