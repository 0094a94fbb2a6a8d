/*
 * Turns a brush into a new SolidColorBrush, lightening its color under the Sith theme and
 * darkening it under any other theme, with Alpha passed as the second argument to Lighten or
 * Darken. A null or non-SolidColorBrush input starts from black under Sith and from white
 * otherwise. ProvideValue returns the instance so the converter can be written inline in XAML.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Welletec.Pilot.Theme.ColorScheme;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.Theme.Tools.Converters
{
    public class ChangeBrushConverter : MarkupExtension, IValueConverter
    {
        public byte Alpha { get; set; } = 255;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var theme = ColorScheme.ColorScheme.GetCurrentTheme();
            var brush = value as SolidColorBrush;
            if (brush == null)
            {
                return theme == ThemeNames.Sith ? new SolidColorBrush(ColorMethods.Lighten(Colors.Black, Alpha)) : new SolidColorBrush(ColorMethods.Darken(Colors.White, Alpha));
            }

            return new SolidColorBrush(theme == ThemeNames.Sith ? ColorMethods.Lighten(brush.Color, Alpha) : ColorMethods.Darken(brush.Color, Alpha));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
