/*
 * Converts a nullable Color binding value into a SolidColorBrush, falling back to
 * ColorScheme.ForegroundColor when the value is null; a non-null value that is not a Color makes
 * the cast throw.
 */
using System;
using System.Globalization;
using System.Windows.Media;

using Welletec.Pilot.Theme.ColorScheme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class ColorToForegroundConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (Color?) value;
            return new SolidColorBrush(color 
                ?? ColorScheme.ForegroundColor);
        }
    }
}
