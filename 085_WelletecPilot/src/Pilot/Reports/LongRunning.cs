/*
 * Runs a report action on a thread-pool task while the calling thread keeps pumping WinForms
 * messages. Each report passed in gets a single handler on its printing system that marks Start's
 * cancellation exception as handled. The wait ends early with that cancellation once the report is
 * disposed or its document is gone.
 */
using DevExpress.XtraReports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Pilot.Reports
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using DevExpress.XtraPrinting;
    using DevExpress.XtraReports.UI;

    public static class LongRunning
	{
		/// <summary>
		/// Weak references remember which reports are already subscribed without keeping them
		/// alive. Dead entries are pruned on the next subscription check.
		/// </summary>
		private static readonly HashSet<System.WeakReference> Subscribers = new HashSet<System.WeakReference>();

		public static void Start(ScriptingReportBase report, System.Action action)
		{
			SubscribeCreateDocumentException(report);

			Exception exception = null;
			var task = Task.Factory.StartNew(() =>
			{
				try
				{
					action();
				}
				catch (System.Exception ex)
				{
					exception = ex;
				}
			});

			// Cancelling the wait does not stop the action; it keeps running on its task.
			while (!task.IsCompleted)
			{
				// Pumps the calling thread's message queue, so only that thread's UI is kept
				// responsive during the wait.
				DoEvents();

				if (report.IsDisposed || report.PrintingSystem == null || report.PrintingSystem.Document == null)
				{
					throw new LongRunningOperationCancelledException();
				}
			}

			// An exception thrown by the action surfaces here, after the task has completed.
			if (exception != null)
				throw exception;
		}

		private static void SubscribeCreateDocumentException(ScriptingReportBase report)
		{
			var alreadySubscribed = false;

			foreach (var rw in Subscribers.ToList())
			{
				var subsciber = (ScriptingReportBase)rw.Target;
				if (subsciber == null)
					Subscribers.Remove(rw);

				if (subsciber == report)
					alreadySubscribed = true;
			}

			if (!alreadySubscribed)
			{
				report.PrintingSystem.CreateDocumentException += OnCreateDocumentException;
				Subscribers.Add(new System.WeakReference(report));
			}
		}

		private static void OnCreateDocumentException(object sender, ExceptionEventArgs args)
		{
			if (args.Exception is LongRunningOperationCancelledException)
				args.Handled = true;

			// NullReferenceExceptions whose Source starts with DevExpress.XtraReports are also
			// marked handled.
			if (args.Exception is System.NullReferenceException && args.Exception.Source.StartsWith("DevExpress.XtraReports"))
				args.Handled = true;
		}

		private static void DoEvents()
		{
			// The idle emulator is paused while messages are pumped here.
			using (WinFormsIdleEmulator.RequestPause())
			{
				Application.DoEvents();
			}
		}

		[System.Serializable]
		private class LongRunningOperationCancelledException : System.Exception
		{
			public LongRunningOperationCancelledException()
			{
			}
		}
	}
}
