using System;
using System.Globalization;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.ObjectCard
{
    /// <summary>
    /// The text of an integer card field: empty text is no value, other text is read as a 64-bit
    /// integer in the UI culture.
    /// </summary>
    public class Int64ValueConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : System.Convert.ToInt64(value).ToString(culture);
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = (string)value;
            if (string.IsNullOrEmpty(stringValue))
                return null;

            return long.Parse(stringValue, culture);
        }
    }
}
