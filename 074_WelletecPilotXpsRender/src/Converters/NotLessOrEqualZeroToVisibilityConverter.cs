/*
 * WPF value converter that shows an element only when a bound integer is positive; ProvideValue
 * returns the converter itself, so it can be used inline in XAML without a resource entry.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.XpsRender.Converters
{
    public class NotLessOrEqualZeroToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed int, and any other type throws; zero and negatives
            // give Collapsed.
            var num = (int)value;
            return (num > 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
