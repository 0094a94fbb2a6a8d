/*
 * Formats a bound count as the localized Total resource followed by ": " and the number, for
 * one-way display bindings.
 */
using System;
using System.Windows.Data;

namespace Welletec.Pilot.Theme.Tools
{
    public class TotalItemCountConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string text = Properties.Resources.Total;
            string separator = ": ";
            // A null value shows as zero, so a count of 5 gives Total + ": 5" and a null gives
            // Total + ": 0".
            string count = value?.ToString() ?? "0";
            return text + separator + count;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning itself lets XAML use the converter inline as a markup extension without
        /// declaring it as a resource.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
