/*
 * Runs an action once after a delay, either through an instance that owns a timer or through the
 * static Execute helper.
 */
using System;
using System.Threading.Tasks;
using System.Timers;

namespace Welletec.Pilot.BimViewer.Tools
{
    internal class RunOnceTimer : IDisposable
    {
        private readonly Action _action;
        private Timer _timer;

        public RunOnceTimer(Action action, int timeoutMs)
        {
            _action = action;
            _timer = new Timer
            {
                Interval = timeoutMs
            };
            _timer.Elapsed += TimerElapsed;
            _timer.Start();
        }

        /// <summary>
        /// Fires on a thread-pool thread. Stopping, unsubscribing and dropping the timer before
        /// calling the action keeps it to a single run.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();
            _timer.Elapsed -= TimerElapsed;
            _timer = null;
            _action();
        }

        /// <summary>
        /// Fire-and-forget: the action runs after the delay on the caller's synchronization context
        /// if there is one, and it cannot be cancelled.
        /// </summary>
        public static async void Execute(Action action, int timeoutInMilliseconds)
        {
            await Task.Delay(timeoutInMilliseconds);
            action();
        }

        /// <summary>
        /// Disposing before the timer fires keeps the action from running; afterwards the field is
        /// null and there is nothing left to dispose.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
