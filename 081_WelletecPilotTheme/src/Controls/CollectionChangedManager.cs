/*
 * Forwards collection change notifications to a callback until they come in a rapid burst, then
 * replaces the burst with a single Reset. Each call within 300 ms of the previous one raises a
 * counter. The 100th such call suspends forwarding, and each later call hands DelayedExecutor a
 * callback that sends Reset and lifts the suspension.
 */
using System;
using System.Collections.Specialized;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Controls
{
    internal class CollectionChangedManager
    {
        private readonly Action<NotifyCollectionChangedEventArgs> _notify;
        private const int COUNT_THRESHOLD = 100;
        private static readonly TimeSpan TimeThreshold = TimeSpan.FromMilliseconds(300);

        private readonly DelayedExecutor _delayedExecutor = new DelayedExecutor(TimeThreshold);

        private DateTime _lastCallTime;
        private int _subsequentCallCount;
        private bool _isSuspended;

        public CollectionChangedManager(Action<NotifyCollectionChangedEventArgs> notify)
        {
            _notify = notify;
        }

        public void Notify(NotifyCollectionChangedEventArgs e)
        {
            // Example: the very first call is compared with DateTime.MinValue and starts the count
            // at 1. Calls 2 to 99 in quick succession are forwarded, and call 100 is not.
            if (DateTime.UtcNow - _lastCallTime > TimeThreshold)
                _subsequentCallCount = 1;
            else
                _subsequentCallCount++;
            if (!_isSuspended && _subsequentCallCount < COUNT_THRESHOLD)
                _notify(e);
            else
            {
                _isSuspended = true;
                _delayedExecutor.Schedule(() =>
                {
                    _notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    _isSuspended = false;
                });
            }
            _lastCallTime = DateTime.UtcNow;
        }
    }
}
