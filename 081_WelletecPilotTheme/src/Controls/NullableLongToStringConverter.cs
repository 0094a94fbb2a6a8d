using System;
using System.Globalization;
using System.Windows.Data;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// Turns a long into text and back; with two bindings the second value is a format string that
    /// is left unchanged on the way back.
    /// </summary>
    public class NullableLongToStringConverter : BaseValueConverter
    {
        // Два конвертера, потому что в зависимости от 
        // того SingleBinding юзается или MultiBinding
        // метод Convert вызывается с разными аргументами
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long? nullableLong;
            // Anything that is not a boxed long, null included, gives null, so the ?? 0 fallback
            // below never applies.
            if (value is long l)
            {
                nullableLong = l;
            }
            else
            {
                return null;
            }
            return (nullableLong?? 0).ToString();
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = (string)value;
            // long.Parse throws on text that is not a whole number, while empty text gives null.
            return string.IsNullOrEmpty(stringValue) ? (long?)null : long.Parse(stringValue);
        }

        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 1)
            {
                return Convert(values[0], targetType, parameter, culture);
            }
            var nullableLong = values[0] as long?;
            _format = values[1] as string;
            if (nullableLong == null)
            {
                return null;
            }
            return nullableLong.Value.ToString(_format);
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (targetTypes.Length == 1)
            {
                return new[] { ConvertBack(value, targetTypes[0], parameter, culture) };
            }
            var val = (string)value;
            if (string.IsNullOrEmpty(val))
            {
                // Returning null here means nothing is written back for empty or unparsable input.
                return null;
            }
            if (long.TryParse(val, out var l))
            {
                return new object[] { l, Binding.DoNothing };
            }
            return null;
        }

        private string _format = string.Empty;
    }
}
