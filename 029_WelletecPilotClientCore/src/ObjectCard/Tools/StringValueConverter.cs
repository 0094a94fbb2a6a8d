/*
 * Turns empty strings into null in both directions, so a cleared text box stores null rather than
 * "". Convert also turns any non-string value into null, and other strings pass through unchanged.
 */
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme.Tools;
using System;
using System.Globalization;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class StringValueConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = value as string;

            if (string.IsNullOrEmpty(stringValue))
                return null;

            return stringValue;
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = (string)value;

            if (string.IsNullOrEmpty(stringValue))
                return null;

            return stringValue;
        }
    }
}
