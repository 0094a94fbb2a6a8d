/*
 * Converts between a nullable decimal and text while keeping the exact text the user typed.
 * ConvertBack stores both the string and the parsed value, and Convert returns the stored string
 * while the bound value still equals it. So typing "01.5" keeps showing "01.5" and is not
 * reformatted to "1.5". This state lives in each instance, so one instance must not be shared
 * between bindings.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Data;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class NullableDecimalToStringNotSharableConverter : IValueConverter
    {
        private string _userSetString;
        private decimal? _userSetDecimal;

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var currentDecimal = value as decimal?;

            var fromUser = _userSetDecimal.HasValue &&
                           currentDecimal.HasValue &&
                           _userSetDecimal.Equals(currentDecimal);

            var formattedValue = currentDecimal.HasValue
                ? ((decimal)currentDecimal).ToString(Thread.CurrentThread.CurrentUICulture)
                : null;

            return fromUser ? _userSetString : formattedValue;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            _userSetString = (string)value;

            if (string.IsNullOrEmpty(_userSetString))
            {
                _userSetDecimal = null;
                return null;
            }

            // decimal.Parse throws a FormatException on text it cannot read, and nothing here
            // catches it.
            _userSetDecimal = decimal.Parse(_userSetString, Thread.CurrentThread.CurrentUICulture);

            return _userSetDecimal;
        }
    }
}
