/*
 * Converts between DateTime values and text for WPF bindings, using the shared FormatString.
 * Convert formats only boxed DateTime values and yields null for anything else. ConvertBack first
 * tries an exact parse against FormatString, then falls back to a lenient current-culture parse,
 * and returns null for empty text or when both parses fail.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Welletec.Pilot.Theme.Controls
{
    class DateToFormattedStringConverter : IValueConverter
    {
        public string FormatString { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime d;
            if (value is DateTime)
                d = (DateTime)value;
            else
                return null;
            // Formats with the thread's culture, not the binding's culture argument.
            return d.ToString(FormatString);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            if (string.IsNullOrEmpty(s))
                return null;
            try
            {
                return DateTime.ParseExact(s, this.FormatString, CultureInfo.CurrentCulture);
            }
            catch
            {
                try
                {
                    return DateTime.Parse(s, CultureInfo.CurrentCulture);
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
