/*
 * Labels a message date as today, yesterday or a long date, so messages can be grouped by day.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks
{
    public class DateToGroupStringConverter : BaseValueConverter
    {
        /// <summary>
        /// Compares local calendar days, so 23:50 the previous evening counts as yesterday. The
        /// long date uses the thread culture, not the culture argument.
        /// </summary>
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var messageDate = (DateTime)value;
            var currentDate = DateTime.Now.Date;

            if (messageDate.Date == currentDate)
                return LocalizationResources.Today;

            if (messageDate.Date == currentDate.Date.AddDays(-1))
                return LocalizationResources.Yesterday;

            return messageDate.ToString("D");
        }
    }
}
