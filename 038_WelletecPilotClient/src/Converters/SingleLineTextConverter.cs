/*
 * Flattens multi-line text for one-line display by turning line breaks into spaces; converting
 * back returns the value unchanged.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Text;

namespace Welletec.Pilot.Client.Converters
{
    public class SingleLineTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            const string space = " ";
            var text = (string)value;
            if(string.IsNullOrEmpty(text)) return value;

            // Text made of a single platform newline becomes empty rather than a lone space.
            if (text == Environment.NewLine) return string.Empty;

            var sb = new StringBuilder(text);
            // The full platform newline is replaced before bare "\n", so a two-character "\r\n"
            // becomes one space; with that newline, "a\r\nb\nc" gives "a b c".
            sb.Replace(Environment.NewLine, space);
            sb.Replace("\n", space);
            return sb.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
