/*
 * Returns whether the value is an int greater than MaxValue (default 4). A null or non-int value
 * makes the lifted comparison false. Example: 5 gives true, 4 gives false.
 */
using System;
using System.Globalization;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools.Converters
{
    public class MoreThanConverter : BaseValueConverter
    {
        public int MaxValue { get; set; } = 4;

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as int? > MaxValue;
        }
    }
}
