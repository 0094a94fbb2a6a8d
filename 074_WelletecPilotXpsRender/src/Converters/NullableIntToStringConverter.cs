/*
 * Shows a nullable int as text, with null shown as "1", and turns the edited text back into an int
 * or null.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Converters
{
    /// <summary>
    /// null в представление "1" - одна копия по умолчанию
    /// </summary>
    public class NullableIntToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as int?;
            return val == null
                ? "1"
                : val.ToString();
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Empty text maps back to null; text that int.Parse rejects, such as "1.5" or letters,
            // throws from this method.
            var text = (string)value;
            return string.IsNullOrEmpty(text)
                ? null
                : int.Parse(text);
        }
    }
}
