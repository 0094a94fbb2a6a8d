using System;
using Avalonia.Threading;

namespace Welletec.Pilot.ThreeDStorageLinux.Themes.Tools
{
    /// <summary>
    /// Debounces actions on the UI thread: each Schedule restarts the delay and replaces the
    /// pending action, so only the last one runs; Stop drops it.
    /// </summary>
    public class DelayedExecutor : IDelayedExecutor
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
                throw new ArgumentNullException(nameof(action));

            _timer.Stop();
            _action = action;
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
            _action = null;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            _timer.Stop();
            var action = _action;
            _action = null;
            action?.Invoke();
        }
    }
}
