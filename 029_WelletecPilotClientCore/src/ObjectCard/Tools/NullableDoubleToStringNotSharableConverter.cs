/*
 * Converts between a nullable double and text while keeping the exact text the user typed.
 * ConvertBack stores the string and its parsed value, and Convert returns that string while the
 * bound value still equals it. So "1.50" stays "1.50" instead of becoming "1.5". This state lives
 * in each instance, so one instance must not be shared between bindings.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Data;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class NullableDoubleToStringNotSharableConverter : IValueConverter
    {
        private string _userSetString;
        private double? _userSetDouble;

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var currentDouble = value as double?;

            var fromUser = _userSetDouble.HasValue &&
                           currentDouble.HasValue &&
                           _userSetDouble.Equals(currentDouble);

            var formattedValue = currentDouble.HasValue
                ? ((double)currentDouble).ToString(Thread.CurrentThread.CurrentUICulture)
                : null;

            return fromUser ? _userSetString : formattedValue;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            _userSetString = (string)value;

            if (string.IsNullOrEmpty(_userSetString))
            {
                _userSetDouble = null;
                return null;
            }

            // double.Parse throws a FormatException on text it cannot read, and nothing here
            // catches it.
            _userSetDouble = double.Parse(_userSetString, Thread.CurrentThread.CurrentUICulture);

            return _userSetDouble;
        }
    }
}
