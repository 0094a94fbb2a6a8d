/*
 * Debounces actions on the dispatcher thread. Each Schedule replaces the pending action and
 * restarts the countdown, so only the last action scheduled runs, once, a full delay after the
 * last call.
 */
using System;
using System.Windows.Threading;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class DelayedExecutor: IDelayedExecutor
    {
        private readonly DispatcherTimer _timer;
        private Action _action;

        public DelayedExecutor(TimeSpan delay)
        {
            _timer = new DispatcherTimer(DispatcherPriority.Normal);
            _timer.Interval = delay;
            _timer.Tick += OnTimerTick;
        }

        public void Schedule(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // Stopping first makes the countdown restart from now instead of continuing the
            // earlier schedule.
            _timer.Stop();
            _action = action;
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped after the action, so each schedule produces a single run.
            _action();
            _timer.Stop();
        }
    }
}
