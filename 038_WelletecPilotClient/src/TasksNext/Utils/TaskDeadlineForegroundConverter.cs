/*
 * Multi-value binding converter that picks the foreground brush for a deadline date: red when one
 * of the rules below matches, grey otherwise. It expects three bound values in order: two dates,
 * read as createdDate and deadlineDate, then the user state. As a markup extension it returns
 * itself, so XAML can use it directly without a resource.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    internal class TaskDeadlineForegroundConverter : MarkupExtension, IMultiValueConverter
    {
        public static readonly Brush NormalDeadlineDateForeground = new SolidColorBrush(Color.FromRgb(0x7F, 0x7F, 0x7F));

        public static readonly Brush ExpiredDeadLineDateForeground = Brushes.Red;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var createdDate = values[0] as DateTime?;
            var deadlineDate = values[1] as DateTime?;
            var state = values[2] as INUserState;

            if (createdDate != null && deadlineDate != null)
            {
                // Red when the first value is earlier than the second by ticks; for example, 1
                // March in the first slot and 5 March in the second gives red.
                if (createdDate.Value.Ticks < deadlineDate.Value.Ticks)
                {
                    return ExpiredDeadLineDateForeground;
                }
            }

            // Without a second value, red when the first value is before the current local time
            // and the state is missing or is not a completion state.
            if (deadlineDate == null && createdDate != null && !(state?.IsCompletionState ?? false))
            {
                var currentDate = DateTime.UtcNow.ToLocalTime().Ticks;

                if (createdDate.Value.Ticks < currentDate)
                {
                    return ExpiredDeadLineDateForeground;
                }
            }
            
            return NormalDeadlineDateForeground;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
