/*
 * Turns a composite format string such as "{0:dd.MM.yyyy}" into the bare "dd.MM.yyyy" that a date
 * picker expects, by removing "{0:" and every "}". A null input stays null.
 */
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme.Tools;
using System.Globalization;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class DateTimePickerFormatStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return Convert((string)value);
        }

        public static string Convert(string configurationFormatString)
        {
            return configurationFormatString?.Replace("{0:", "").Replace("}", "");
        }
    }
}
