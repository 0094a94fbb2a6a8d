/*
 * Markup-extension converter that formats a deadline for display. A null or non-DateTime value, or
 * any date on DateTime.MaxValue's day, yields null. A time of exactly 23:59:59 uses the short date
 * pattern "d", and any other time uses "g", which includes the time. Converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView
{
    class DeadlineToDisplayStringConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself lets XAML use the converter inline without declaring it as a
            // resource.
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dt = value as DateTime?;
            if (!dt.HasValue)
                return null;

            if (dt.Value.Date == DateTime.MaxValue.Date)
                return null;

            var time = (dt.Value - dt.Value.Date);
            return dt.Value.ToString(time == DateTimeViewModel.DeafultDeadlineTime ? "d" : "g");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
