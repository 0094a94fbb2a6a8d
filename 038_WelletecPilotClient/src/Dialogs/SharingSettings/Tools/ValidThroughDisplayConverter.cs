/*
 * WPF one-way converter that shows an optional date. A time of day equal to the default deadline
 * time is shown as a short date only. Any other time is shown as a short date and time. A missing
 * value or DateTime.MaxValue shows nothing. ToString uses the thread's current culture, not the
 * culture argument.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.ClientCore.ObjectCard.DateTimeView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView;
using DateTimeViewModel = Welletec.Pilot.ClientCore.ObjectCard.DateTimeView.DateTimeViewModel;

namespace Welletec.Pilot.Client.Dialogs.SharingSettings.Tools
{
    class ValidThroughDisplayConverter : MarkupExtension, IValueConverter
	{
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a DateTime becomes null here and ends up as a null result.
            var deadlineDateTime = value as DateTime?;
            // The time of day is the value minus its midnight. If it equals the default deadline
            // time the format is "d", otherwise "g", so a 14:30 value includes the time.
            var format = deadlineDateTime.HasValue && deadlineDateTime.Value - deadlineDateTime.Value.Date == DateTimeViewModel.DefaultDeadlineTime ? "d" : "g";
            return deadlineDateTime.HasValue && deadlineDateTime.Value != DateTime.MaxValue ? deadlineDateTime.Value.ToString(format) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
