/*
 * NotifyChange matches EventHandler<CalendarChangedEventArgs>, so it can subscribe directly to an
 * OnChanged event.
 */
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface ICalendarChangeSubscriber
    {
        void NotifyChange(object sender, CalendarChangedEventArgs e);
    }
}
