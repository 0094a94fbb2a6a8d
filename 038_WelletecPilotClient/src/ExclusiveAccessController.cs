/*
 * Provides a lock shared by every process that opens the same named mutex and event. A set event
 * means some holder owns access, and the mutex makes the test-and-set of that event atomic.
 * Acquire and Release count nested calls per instance, so only the outermost Release clears the
 * event.
 */
using System;
using System.Threading;

namespace Welletec.Pilot.Client
{
    public class ExclusiveAccessController : IExclusiveAccessController
    {
        private readonly Mutex _mutex;
        private readonly EventWaitHandle _event;
        private int _acquiredCount;

        public ExclusiveAccessController()
        {
            _mutex = new Mutex(false, "Mutex" + typeof(ExclusiveAccessController).Name);
            _event = new EventWaitHandle(false, EventResetMode.ManualReset, "Event" + typeof(ExclusiveAccessController).Name);
        }

        public bool Acquire()
        {
            if (_acquiredCount > 0)
            {
                _acquiredCount++;
                return true;
            }
            var acquired = false;
            RunSafe(() =>
            {
                // A zero timeout makes this a non-blocking test; if the event is already set,
                // another holder owns access and Acquire returns false.
                if (!_event.WaitOne(TimeSpan.Zero, true))
                {
                    acquired = true;
                    _event.Set();
                }
            });
            if (acquired)
            {
                _acquiredCount = 1;
            }
            return acquired;
        }

        public void Release()
        {
            if (_acquiredCount == 0) return;
            // For example, after two Acquire calls one Release leaves the count at 1 and the event
            // set; the second Release resets it.
            _acquiredCount--;
            if (_acquiredCount == 0)
            {
                RunSafe(() => _event.Reset());
            }
        }

        private void RunSafe(Action action)
        {
            try
            {
                // An AbandonedMutexException still gives ownership to this thread, so it is
                // swallowed, the action runs, and finally releases the mutex.
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
            }
            try
            {
                action();
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }
    }
}
