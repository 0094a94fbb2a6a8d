/*
 * One-way WPF converter that shows a task date as a prefixed month-and-year label.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    class RelativeDateTaskValueConverter : IValueConverter
    {
        private readonly string _prefix;
        private readonly string _defaultValue;

        public RelativeDateTaskValueConverter(string prefix, string defaultValue = null)
        {
            _prefix = prefix;
            _defaultValue = defaultValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DateTime.MaxValue is treated like a missing date. With no default given, the
            // fallback is just the prefix and colon, because a null string concatenates as empty.
            if (value == DependencyProperty.UnsetValue || !(value is DateTime dateTime) || dateTime == DateTime.MaxValue)
            {
                return _prefix + ": " + _defaultValue;
            }

            // The full month name is localised by the binding's culture and is followed by the
            // four-digit year.
            return _prefix + ": " + dateTime.ToString("MMMM yyyy", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
