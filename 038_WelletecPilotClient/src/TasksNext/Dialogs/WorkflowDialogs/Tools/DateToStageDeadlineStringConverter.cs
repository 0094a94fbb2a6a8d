/*
 * Turns a stage deadline, given by a multi-binding as a fixed date, a day count and a relative
 * flag, into display text. Missing input yields the not-specified text. A relative deadline shows
 * only its day count. A fixed one shows the date plus either a today marker or the day count, all
 * lowercased.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore.ObjectCard.DateTimeView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Tools
{
    /// <summary>
    /// Мульти-конвертор из группы: 
    ///     дата + относительный срок + признак того, что срок относительный
    /// в строку, отображаемую в интерфейсе
    /// </summary>
    internal class DateToStageDeadlineStringConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Each value must be of its expected type or null, otherwise the casts throw. The date is
        /// checked first, so even a relative deadline shows as not specified when the date is null
        /// or DateTime.MaxValue.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var fixedDateInput = (DateTime?) values[0];

            if(fixedDateInput == null || fixedDateInput == DateTime.MaxValue)
                return Resources.NotSpecifiedText;

            var relativeDays = (int?) values[1];
            if(relativeDays == null)
                return Resources.NotSpecifiedText;
            
            // A null flag counts as false.
            var isRelative = (bool?) values[2];
            
            // Если относительный срок, то отображаем как "10 дней" (и то это очень длинно)
            if(isRelative.GetValueOrDefault())
                return DeadlineToDisplayStringConverter.DaysCountToString(relativeDays.Value);
            
            // если указана фиксированная дата, то отображаем как "дата (х дней)"
            var dateString = new DeadlineToDisplayStringConverter().Convert(fixedDateInput, typeof(string), null, CultureInfo.CurrentCulture);
            var deadlineString = $"{dateString} ({Resources.Today})";
            var deadlineExtString = $"{dateString} ({Welletec.Pilot.ClientCore.Properties.Resources.ExtendedDateTimeDaysHint}: {relativeDays.Value})";

            // Only the calendar day is compared, so any time today picks the today marker. For
            // example, a date three days ahead with a count of 3 shows the date, the days hint and
            // 3. ToLower uses the current culture and lowercases the whole text, date included.
            if(fixedDateInput.Value.Date == DateTime.Today)
                return deadlineString.ToLower();

            return deadlineExtString.ToLower();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
