/*
 * A base for value converters that can be written directly in XAML as a markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.VisualElements.Tools
{
    public abstract partial class BaseValueConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Both interface methods pass their arguments unchanged to the class's own Convert and
        /// ConvertBack.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBack(value, targetType, parameter, culture);
        }

        /// <summary>
        /// Returning this means each XAML use creates and hands over its own converter instance,
        /// with no resource declaration needed.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
