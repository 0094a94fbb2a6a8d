/*
 * Multi-binding converter that treats the first value as a format string and the rest as its
 * arguments, e.g. {"{0} of {1}", 3, 10} gives "3 of 10"; no values give an empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools
{
    public class MultiBindingStringFormatConverter : BaseValueConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!values.Any())
                return string.Empty;

            var format = values.First().ToString();
            var args = values.Skip(1).ToArray();

            return string.Format(format, args);
        }
    }
}
