/*
 * Formats a stage deadline for display as the deadline-kind text followed, in parentheses, by
 * either a today label or a days count. A null date or DateTime.MaxValue shows the not-specified
 * text instead.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Client.Controls.DateTimeView;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages
{
    class DateToStageDeadlineStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return LocalizationResources.NotSpecifiedText;

            var date = (DateTime)value;
            if (date == DateTime.MaxValue)
                return LocalizationResources.NotSpecifiedText;

            // The date is measured from midnight today and Days truncates toward zero. Tomorrow at
            // 15:00 gives 1 day 15 h, so 1; yesterday at 10:00 gives −14 h, so 0.
            var timeSpan = date - DateTime.Today;
            var deadlineKind = new DeadlineToDisplayStringConverter().Convert(date, typeof(string), null, CultureInfo.CurrentCulture);
            var todayString = $"{deadlineKind} ({LocalizationResources.Today})";
            var daysString = $"{deadlineKind} ({LocalizationResources.DeadlineDaysHint}: {timeSpan.Days})";

            // The comparison uses only the date part, so any time today picks the today label. The
            // whole result, including the deadline-kind text, is lowercased with the current
            // culture.
            return date.Date == DateTime.Today ? todayString.ToLower() : daysString.ToLower();
        }
    }
}
