/*
 * Raises the Windows Forms Idle event from a WPF dispatcher timer that ticks at application-idle
 * priority every 50 ms. Start installs the timer only once. RequestPause returns a handle that
 * suppresses the event until it is disposed.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using System;
    using System.Windows.Threading;

    public static class WinFormsIdleEmulator
    {
        private static bool IsStopped;
        private static bool Started;

        public static void Start()
        {
            if(Started)
            {
                return;
            }

            var timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle) { Interval = TimeSpan.FromMilliseconds(50) };
            timer.Tick += OnTimerTick;
            timer.Start();
            Started = true;
        }

        public static IDisposable RequestPause()
        {
            // Pauses do not nest: disposing any handle clears the flag, even while another handle
            // is still open.
            return new Disposable(() => { IsStopped = true; }, () => { IsStopped = false; });
        }

        private static void OnTimerTick(object sender, EventArgs e)
        {
            if(!IsStopped)
            {
                System.Windows.Forms.Application.RaiseIdle(EventArgs.Empty);
            }
        }

        private class Disposable : IDisposable
        {
            private readonly Action _stop;

            public Disposable(Action start, Action stop)
            {
                _stop = stop;
                start();
            }

            public void Dispose()
            {
                _stop();
            }
        }
    }
}
