/*
 * One-shot timer: with AutoReset off, Elapsed fires once per Start, and handlers are attached
 * directly to the inner System.Timers.Timer, which raises them on a thread-pool thread.
 */
using System.Timers;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public class Timer : ITimer
    {
        private readonly System.Timers.Timer _timer;

        public event ElapsedEventHandler Elapsed
        {
            add => _timer.Elapsed += value;
            remove => _timer.Elapsed -= value;
        }

        public Timer(double interval)
        {
            _timer = new System.Timers.Timer(interval)
            {
                AutoReset = false
            };
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            // After the single tick the inner timer is already disabled, so the Stop call is
            // skipped.
            if (_timer.Enabled)
            {
                _timer.Stop();
            }
        }
    }
}
