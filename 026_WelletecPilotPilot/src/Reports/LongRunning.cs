/*
 * Runs a delegate on a thread-pool task while the calling thread keeps pumping Windows Forms
 * messages, so the caller blocks without freezing the UI. The wait ends early with a private
 * cancellation exception once the report is disposed or loses its printing system or document.
 * Before starting, Start hooks the report's CreateDocumentException event once per report, so that
 * this cancellation, and NullReferenceExceptions raised from the XtraReports library, are marked
 * handled instead of surfacing as document errors.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using DevExpress.XtraReports;
    using DevExpress.XtraReports.UI;
    using ExceptionEventArgs = DevExpress.XtraPrinting.ExceptionEventArgs;

    public static class LongRunning
    {
        /// <summary>
        /// Weak references keep this tracking from holding reports alive; entries whose report was
        /// collected are pruned on each subscribe.
        /// </summary>
        private static readonly HashSet<WeakReference> Subscribers = new HashSet<WeakReference>();

        public static void Start(ScriptingReportBase report, Action action)
        {
            SubscribeCreateDocumentException(report);

            // Set on the task thread and read here only after the task completes; an exception
            // from the delegate is rethrown on the calling thread.
            Exception exception = null;
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    action();
                }
                catch(Exception e)
                {
                    exception = e;
                }
            });

            // Each pass pumps messages and then checks the report, throwing as soon as the report
            // is disposed or its document is gone.
            while(!task.IsCompleted)
            {
                DoEvents();
                if(report.IsDisposed ||
                   report.PrintingSystem == null ||
                   report.PrintingSystem.Document == null)
                {
                    throw new LongRunningOperationCancelledException();
                }
            }

            if(exception != null)
            {
                throw exception;
            }
        }

        private static void SubscribeCreateDocumentException(ScriptingReportBase report)
        {
            var alreadySubscribed = false;
            // Iterates a copy because entries are removed from the set inside the loop.
            foreach (var r in Subscribers.ToList())
            {
                var s = (ScriptingReportBase)r.Target;
                if (s == null)
                    Subscribers.Remove(r);
                if (s == report)
                    alreadySubscribed = true;
            }

            if (!alreadySubscribed)
            {
                report.PrintingSystem.CreateDocumentException += OnCreateDocumentException;
                Subscribers.Add(new WeakReference(report));
            }
        }

        private static void OnCreateDocumentException(object sender, ExceptionEventArgs args)
        {
            if(args.Exception is LongRunningOperationCancelledException)
            {
                args.Handled = true;
            }

            if(args.Exception is NullReferenceException && args.Exception.Source.StartsWith("DevExpress.XtraReports"))
            {
                args.Handled = true;
            }
        }

        private static void DoEvents()
        {
            // Pausing the emulator stops it from raising synthetic Idle events while DoEvents is
            // pumping.
            using(WinFormsIdleEmulator.RequestPause())
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        [Serializable]
        private class LongRunningOperationCancelledException : Exception
        {
            public LongRunningOperationCancelledException()
            {
            }
        }
    }
}
