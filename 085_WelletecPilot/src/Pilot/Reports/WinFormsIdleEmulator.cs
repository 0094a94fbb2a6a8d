/*
 * Keeps the WinForms Application.Idle event firing inside a WPF application by raising it every 50
 * ms from a dispatcher timer at application-idle priority. LongRunning pauses it while pumping
 * messages.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Windows.Forms;

namespace Welletec.Pilot.Pilot.Reports
{
	public static class WinFormsIdleEmulator
	{
		private static bool IsStopped;
		private static bool Started;

		public static void Start()
		{
			// The setup runs once; later calls return immediately.
			if (Started)
				return;

			var winFormsTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle) { Interval = TimeSpan.FromMilliseconds(50) };
			winFormsTimer.Tick += OnTimerTick;
			winFormsTimer.Start();

			Started = true;
		}

		public static IDisposable RequestPause()
		{
			// The pause starts when this object is created and ends on Dispose. The flag is a
			// single bool, so disposing any pause resumes the ticks.
			return new Disposable(() => IsStopped = true, () => IsStopped = false);
		}

		private static void OnTimerTick(object sender, EventArgs e)
		{
			if (!IsStopped)
				Application.RaiseIdle(EventArgs.Empty);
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
