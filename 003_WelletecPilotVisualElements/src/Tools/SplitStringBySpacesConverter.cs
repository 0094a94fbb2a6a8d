using System;
using System.Globalization;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Splits a filter text into its words (on spaces, empty parts dropped) for highlighting; a
    /// value that is not a string gives no words.
    /// </summary>
    public class SplitStringBySpacesConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            return text == null ? Array.Empty<string>() : text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
