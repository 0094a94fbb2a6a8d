/*
 * Negates a bool in both directions, so it works in two-way bindings. Null or non-bool input
 * throws at the unboxing cast.
 */
using System;
using System.Globalization;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class InverseBooleanConverter: BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) value;
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) value;
        }
    }
}
