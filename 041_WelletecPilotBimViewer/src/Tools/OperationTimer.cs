/*
 * Wraps a WPF DispatcherTimer behind IOperationTimer, so ticks arrive at background priority on
 * the dispatcher of the thread that created the timer.
 */
using System;
using System.Windows.Threading;

namespace Welletec.Pilot.BimViewer.Tools
{
    class OperationTimer : IOperationTimer
    {
        private readonly DispatcherTimer _timer;

        public OperationTimer(TimeSpan interval)
        {
            _timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = interval };
        }

        /// <summary>
        /// Handlers attach directly to the underlying timer's Tick event, so removing one
        /// unsubscribes it from the DispatcherTimer itself.
        /// </summary>
        public event EventHandler Tick
        {
            add { _timer.Tick += value; }
            remove { _timer.Tick -= value; }
        }

        public void Start() => _timer.Start();

        public void Stop() => _timer.Stop();

        public bool IsEnabled => _timer.IsEnabled;
    }
}
