/*
 * Shows a nullable double as text, with null shown as "100", and turns the edited text back into a
 * double or null.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Converters
{
    /// <summary>
    /// null в представление "100" - 100%
    /// </summary>
    public class NullableDoubleToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as double?;
            return val == null
                ? "100"
                : val.ToString();
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Empty text maps back to null; text that double.Parse rejects in the current culture
            // throws from this method.
            var text = (string)value;
            return string.IsNullOrEmpty(text)
                ? null
                : double.Parse(text);
        }
    }
}
