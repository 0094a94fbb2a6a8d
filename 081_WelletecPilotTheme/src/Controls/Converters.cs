/*
 * Provides converters that XAML can use directly as markup extensions; each one turns a bound
 * toolbar item into a bool that a style or template can test. ProvideValue returns the instance
 * itself, so a binding can name the converter inline without declaring a resource. ConvertBack
 * throws, so these converters only fit one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.Theme.Tools.Converters;

namespace Welletec.Pilot.Theme.Controls
{
    internal class IsCheckableConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Reflection finds any public property named IsChecked, whatever its type, so any such
            // item counts as checkable. A null value gives false rather than throwing.
            return value != null && value.GetType().GetProperty("IsChecked") != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class IsMenuHostConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The is test fails on null, so a missing item gives false.
            return value is IToolbarMenuButtonItem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class IsMenuSeparatorConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only ToolbarSeparator instances and their subclasses give true.
            return value is ToolbarSeparator;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
