/*
 * Combines two boolean bindings into one flag that is true when either input is true; fewer than
 * two inputs, or inputs that are not booleans, give false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.XpsRender.Converters
{
    internal class IsPageBorderRequiredConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2 && values[0] is bool && values[1] is bool)
            {
                return (bool) values[0] || (bool) values[1];
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Binding back ignores the value and always pushes false to both sources.
            return new object[] { false, false };
        }
    }
}
