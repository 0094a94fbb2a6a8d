/*
 * Passes non-null values through unchanged and replaces null with the settable NullValue, which
 * itself defaults to null.
 */
using System;
using System.Globalization;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools
{
    public class NullValueConverter : BaseValueConverter
    {
        public object NullValue { get; set; }

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ?? NullValue;
        }
    }
}
