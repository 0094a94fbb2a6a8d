/*
 * Multi-value converter for a column minimum width. It returns MinWidth only when values[0] is
 * Visibility.Visible and values[1] is anything but the boolean false; otherwise it returns NaN.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Brushes = System.Windows.Media.Brushes;

namespace Welletec.Pilot.Theme.Tools.Converters
{
    public class CompactTabControlColumnMinWidthConverter : MarkupExtension, IMultiValueConverter
    {
        public double MinWidth { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] as Visibility? != Visibility.Visible) return Double.NaN;
            // A null or non-bool values[1] also counts as "not false", so MinWidth is returned.
            if (values[1] as bool? != false) return MinWidth;
            return Double.NaN;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
