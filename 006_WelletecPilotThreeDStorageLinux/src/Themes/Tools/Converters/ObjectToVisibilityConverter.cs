/*
 * An Avalonia converter for visibility bindings: true for any object, false for null, and one-way
 * only.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace Welletec.Pilot.ThreeDStorageLinux.Themes.Tools.Converters
{
    /// <summary>
    /// Shows an element only while the bound object is there (not null).
    /// </summary>
    public class ObjectToVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// As a markup extension it can be used inline in XAML with no resource entry.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A flag cannot be turned back into the object, so binding back throws.
            throw new NotSupportedException();
        }
    }
}
