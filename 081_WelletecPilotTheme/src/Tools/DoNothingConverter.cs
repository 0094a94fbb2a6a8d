/*
 * Passes binding values through unchanged, in both directions and for multi-value bindings.
 */
using System;
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools
{
    public class DoNothingConverter: BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the input as is, so null stays null and nothing is converted to targetType.
            return value;
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the whole values array as the result rather than any one element.
            return values;
        }
    }
}
