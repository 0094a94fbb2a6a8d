/*
 * The converter yields Visible when the bound value is a ShortcutNodeViewModel and Collapsed for
 * anything else, null included. ProvideValue returns the instance itself so XAML can use it
 * inline.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Client.Controls
{
    public class ShortcutVisibilityConverter : MarkupExtension, IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ShortcutNodeViewModel)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
