/*
 * Keeps OnChanged handlers in a FastSmartWeakEventThreadSafe container rather than a plain
 * delegate field. Derived classes call NotifySubscribers to raise the event.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using System;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public abstract class WorkingDaysNotifier : IWorkingDaysNotifier
    {
        private readonly FastSmartWeakEventThreadSafe<EventHandler<CalendarChangedEventArgs>> _subscriptions =
            new FastSmartWeakEventThreadSafe<EventHandler<CalendarChangedEventArgs>>();

        public event EventHandler<CalendarChangedEventArgs> OnChanged
        {
            add { _subscriptions.Add(value); }
            remove { _subscriptions.Remove(value); }
        }

        protected void NotifySubscribers(CalendarChangedEventArgs e)
        {
            // The notifier itself is passed as the sender.
            _subscriptions.Raise(this, e);
        }
    }
}
