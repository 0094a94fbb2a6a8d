/*
 * One-way WPF converter that renders a task value as a prefixed label and falls back to a default
 * text when the value is missing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    class DefaultTaskValueConverter : IValueConverter
    {
        private readonly string _prefix;
        private readonly string _defaultValue;

        public DefaultTaskValueConverter(string prefix, string defaultValue)
        {
            _prefix = prefix;
            _defaultValue = defaultValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unset, null and values whose text is empty all fall back. For example, prefix Status
            // and default none give "Status: none".
            if (value == DependencyProperty.UnsetValue || value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return _prefix + ": " + _defaultValue;
            }

            return $"{_prefix}: {value}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
