/*
 * Base notifier whose OnChanged accessors store and remove handlers in a
 * FastSmartWeakEventThreadSafe collection rather than a plain delegate field, and which lets
 * subclasses raise the event.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
 
namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public abstract class WorkingDaysNotifyer : IWorkingDaysNotifyer
    {
        private readonly FastSmartWeakEventThreadSafe<EventHandler<CalendarChangedEventArgs>> _subscriptions = new FastSmartWeakEventThreadSafe<EventHandler<CalendarChangedEventArgs>>();

        public event EventHandler<CalendarChangedEventArgs> OnChanged
        {
            add { _subscriptions.Add(value); }
            remove { _subscriptions.Remove(value); }
        }

        /// <summary>
        /// Subclasses call this to fire OnChanged; each handler receives this instance as the
        /// sender.
        /// </summary>
        protected void NotifySubscribers(CalendarChangedEventArgs e)
        {
            _subscriptions.Raise(this, e);
        }

    }
}
