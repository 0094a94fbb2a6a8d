using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.DateTimeView
{
    /// <summary>
    /// Интерфейс для предоставления параметров для DateTimeViewModel.DateEditMode == WorkingDay
    /// </summary>
    public interface IWorkingCalendarParams
    {
        /// <summary>
        /// Объект, предоставляющий методы для вычисления рабочих дней.
        /// </summary>
        IAsyncWorkingDaysCalculator WorkingDaysCalculator { get; }
        /// <summary>
        /// Имя атрибута, из которого DateTimePickerViewModel черпает параметры нерабочих дней для рассчетов WorkingDaysCalculator
        /// </summary>
        string CalendarSourceAttrName { get; }
        /// <summary>
        /// Стартовое представления атрибута набора нерабочих дней CalendarSourceAttrName
        /// </summary>
        int[] CalendarSourceAttrNameInitValue { get; }
    }
}
