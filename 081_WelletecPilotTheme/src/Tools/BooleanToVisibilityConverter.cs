/*
 * Maps a bool binding value to a Visibility and back. Convert treats anything that is not the
 * boolean true as false, including null, strings and other types. ConvertBack gives true only for
 * Visible, so Hidden and Collapsed both read back as false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// true shows the element, false gives CollapseValue (Collapsed unless set); usable directly as
    /// a markup extension (026's MainView).
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Set this to Hidden to keep the element's layout space while it is not shown.
        /// </summary>
        public Visibility CollapseValue { get; set; } = Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? Visibility.Visible : CollapseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
