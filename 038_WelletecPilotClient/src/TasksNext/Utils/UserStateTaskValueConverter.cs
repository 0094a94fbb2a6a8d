/*
 * Formats a user-state identifier as "prefix: title" for display, looking the title up in the
 * dictionary the delegate returns on each conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    internal class UserStateTaskValueConverter : IValueConverter
    {
        private readonly Func<IReadOnlyDictionary<Guid, INUserState>> _getUserStates;
        private readonly string _prefix;
        private readonly string _defaultValue;

        public UserStateTaskValueConverter(Func<IReadOnlyDictionary<Guid, INUserState>> getUserStates, string prefix, string defaultValue)
        {
            _getUserStates = getUserStates;
            _prefix = prefix;
            _defaultValue = defaultValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unset, null or non-Guid values and unknown identifiers all fall back to the default
            // text. For example, prefix State with an unknown Guid gives "State: " followed by the
            // default value.
            if (value == DependencyProperty.UnsetValue || !(value is Guid val))
                return $"{_prefix}: {_defaultValue}";
            if (_getUserStates().TryGetValue(val, out var userState))
                return $"{_prefix}: {userState.Title}";
            return $"{_prefix}: {_defaultValue}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
