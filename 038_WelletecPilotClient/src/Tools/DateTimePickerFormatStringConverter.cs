/*
 * Turns a composite format string into a bare date-time format for a picker by removing the "{0:"
 * prefix and every closing brace.
 */
using Welletec.Pilot.VisualElements.Tools;
namespace Welletec.Pilot.Client.Tools
{
    using System;
    using System.Globalization;
    using Theme.Tools;

    public class DateTimePickerFormatStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value throws on this cast, while null or empty input yields null.
            var stringValue = (string)value;
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }

            // For example, "{0:dd.MM.yyyy}" becomes "dd.MM.yyyy", and a string without "{0:" only
            // loses its "}" characters.
            return stringValue.Replace("{0:", "").Replace("}", "");
        }
    }
}
