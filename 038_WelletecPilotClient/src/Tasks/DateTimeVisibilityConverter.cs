/*
 * Hides a date in a WPF binding when it is missing or falls in the year of DateTime.MaxValue,
 * which serves as a not-set marker. Any other date is visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Client.Tasks
{
    internal class DateTimeVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var date = value as DateTime?;
            if (!date.HasValue)
                return Visibility.Collapsed;

            // Only the year is compared, so any date in that final year collapses, not just
            // MaxValue itself.
            return date.Value.Year == DateTime.MaxValue.Year ? Visibility.Collapsed : Visibility.Visible;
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
