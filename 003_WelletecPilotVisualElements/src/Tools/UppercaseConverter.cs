/*
 * One-way converter that returns the culture-invariant uppercase form of a string value. Null or
 * non-string input gives an empty string, and the culture argument is ignored.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class UppercaseConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = "";
            if (value is string) {
                text = value as string;
            }
            return text.ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
