using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.DateTimeView
{
    /// <summary>
    /// Реализация этого интерфейса предоставляет параметры для IWorkingCalendarParams для DateTimePickerViewModel.DateTimeViewModelStrategy = WorkingDay
    /// Необходимо дать функции параметры initAttrs, массив, состоящий из однй пары: имя аттрибута + насчение.
    /// Аттрибут должен быть тем же, что и содеражится в DateTimePickerViewModel.ValueProperty.CalendarSourceAttrName.
    /// Значения - содержимое аттрибута в виде набора целых чисел
    /// </summary>
    public interface IWorkingCalendarParamsFactory
    {
        /// <summary>
        /// Expects one entry: the attribute named in CalendarSourceAttrName, whose value holds the
        /// non-working days as integers.
        /// </summary>
        IWorkingCalendarParams Create(IReadOnlyDictionary<string, DValue> initAttrsSource);
    }
}
