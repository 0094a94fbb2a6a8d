/*
 * Listener told when calendar objects are added, updated, or removed by id.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface ICalendarChangeListener
    {
        void NotifyAdded(INObject obj);
        void NotifyUpdated(INObject obj);
        void NotifyRemoved(Guid id);
    }
}
