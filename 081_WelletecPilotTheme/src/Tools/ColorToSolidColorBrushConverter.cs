/*
 * Converts a Color binding value into a new SolidColorBrush. Null passes through as null, and any
 * other value type throws InvalidOperationException naming the type.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools
{
    public class ColorToSolidColorBrushConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            if (value is Color)
            {
                var color = (Color) value;
                // A fresh brush is created for every conversion, so each target gets its own
                // unfrozen instance.
                return new SolidColorBrush(color);
            }
            else
            {
                var gg = value.GetType();
                throw new InvalidOperationException($"Unsupported type [{gg.Name}]");
            }
        }
    }
}
