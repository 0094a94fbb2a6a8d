/*
 * Picks the foreground brush for a task's deadline text in a WPF multi-binding: red when the
 * deadline has passed, grey otherwise. As a MarkupExtension it can be used inline from XAML, and
 * ProvideValue returns this same instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Welletec.Pilot.Client.Tasks.Utils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks
{
    internal class DateTimeForegroundConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        private static readonly Brush NormalDeadlineDateForeground = new SolidColorBrush(Color.FromRgb(127, 127, 127));
        private static readonly Brush ExpiredDeadLineDateForeground = Brushes.Red;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Bound values arrive in fixed positions: deadline, execution date, executor state. A
            // value of any other type becomes null through the as casts.
            var deadLineDate = values[0] as DateTime?;
            var executionDate = values[1] as DateTime?;
            var executorState = values[2] as INUserState;

            if (deadLineDate != null && executionDate != null)
            {
                // A task executed after its deadline stays red. For example, a deadline on day 10
                // and execution on day 12 gives the red brush.
                if (deadLineDate.Value.Ticks < executionDate.Value.Ticks)
                    return ExpiredDeadLineDateForeground;
            }

            if (deadLineDate != null && executionDate == null)
            {
                // An unexecuted task is compared against the current local time instead.
                var currentDate = DateTime.UtcNow.ToLocalTime().Ticks;
                if (deadLineDate.Value.Ticks < currentDate)
                    return ExpiredDeadLineDateForeground;
            }

            return NormalDeadlineDateForeground;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
