/*
 * Multi-value converter that yields 1.0 when any bound value is a boolean true and 0.0 otherwise,
 * including when the values are empty or none are booleans; ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Welletec.Pilot.XpsRender.Controls
{
    internal class ThumbsVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.OfType<bool>().ToArray().Any(x => x) ? 1.0 : 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
