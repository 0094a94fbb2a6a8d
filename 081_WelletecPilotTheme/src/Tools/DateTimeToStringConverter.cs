/*
 * Formats a DateTime binding value as a short date in the current culture after converting it to
 * local time; null and default(DateTime) produce null instead of a date string.
 */
using System;
using System.Globalization;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools
{
    public class DateTimeToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var date = (DateTime?)value;

            if (!date.HasValue)
                return null;

            var localTime = date.Value;
            if (localTime == default(DateTime))
                return null;

            localTime = localTime.ToLocalTime();
            return localTime.ToString("d", CultureInfo.CurrentCulture);
        }
    }
}
