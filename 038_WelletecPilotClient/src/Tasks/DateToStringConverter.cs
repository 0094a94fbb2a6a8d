/*
 * Turns a DateTime into a day label: the localized Today or Yesterday text, or else the long date
 * pattern.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks
{
    public class DateToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a DateTime or the cast throws. Only date parts are compared with
            // the local date now: if today is the 10th, any time on the 9th gives Yesterday.
            var dateTime = (DateTime)value;
            var trimmedDateTime = DateTime.Now.Date;

            if (dateTime.Date == trimmedDateTime)
            {
                return LocalizationResources.Today;
            }
            else if (dateTime.Date == trimmedDateTime.Date.AddDays(-1))
            {
                return LocalizationResources.Yesterday;
            }
            else
            {
                // Uses the current thread culture, not the culture argument.
                return dateTime.ToString("D");
            }
        }
    }
}
