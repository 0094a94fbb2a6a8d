/*
 * Handles division for a folder document, where building an empty XPS is the only working path and
 * DivideProcess always throws. CreateEmptyXps builds an XPS with one blank page per folder page
 * size on a worker task and stores it as the Empty stream. Two continuations follow that task: one
 * raises DivideCompleted on success, and one reports an error and rethrows on the dispatcher if
 * the task faults. Both stay silent once Clear has cancelled the shared token source. IsDivided is
 * fixed at construction from whether a TextOnly stream already exists.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Folder
{
    public class FolderDivider : IXpsDivider
    {
        private readonly DocumentContext _context;
        private readonly FolderDocument _document;
        private readonly IContextThreadDispatcher _dispatcher;

        /// <summary>
        /// This source is shared by both continuations of CreateEmptyXps. After Clear cancels it,
        /// neither of them raises DivideCompleted.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public FolderDivider(DocumentContext context, FolderDocument document, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _document = document;
            _dispatcher = dispatcher;
            // This is checked only once, so a TextOnly stream created later does not change
            // IsDivided.
            IsDivided = context.StreamExists(DocumentUsageArea.TextOnly);
        }

        public bool IsDivided { get; }

        public event EventHandler<DivisionCompletedEventArgs> DivideCompleted;

        public void DivideProcess(RenderMode renderMode, Action<Task> loadingCallback = null)
        {
            throw new NotSupportedException("only Turbo mode is supported for a folder");
        }

        public void CreateEmptyXps(Action<Task> loadingCallback = null)
        {
            var createEmptyXpsTask = Task.Run(() =>
            {
                // Any earlier Empty stream is abandoned first, so that a new one can be created
                // for the same area.
                _context.AbandonStream(DocumentUsageArea.Empty);
                var registrableStream = _context.CreateStream(DocumentUsageArea.Empty);
                using (var stream = XpsWriter.GetEmptyXps(_document.PageSizes.ToList()))
                {
                    stream.CopyTo(registrableStream);
                    // Register runs only after the whole XPS has been copied in. If the copy
                    // throws, no partial stream is registered.
                    registrableStream.Register();
                }
            });

            // Because the token is passed here, a cancellation before this continuation starts
            // stops it from running at all. The check inside covers a cancellation that arrives
            // later.
            createEmptyXpsTask.ContinueWith(task => 
            {
                // Faulted tasks are left to the fault-only continuation below, so the event is
                // raised exactly once per outcome.
                if (_cancellationTokenSource.Token.IsCancellationRequested || task.Status == TaskStatus.Faulted)
                {
                    return;
                }

                DivideComplete(false, loadingCallback);
            }, _cancellationTokenSource.Token);

            // This continuation runs only when the task faulted. It first signals completion with
            // an error, then rethrows.
            createEmptyXpsTask.ContinueWith(task =>
            {
                if (task.Exception?.InnerException == null || _cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                DivideComplete(true, loadingCallback);
                // Throwing inside the dispatcher callback raises the failure on the context
                // thread, with the resource message and the original inner exception.
                _dispatcher.Invoke(() => throw new Exception(Resources.ErrorOpeningFile, task.Exception.InnerException));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public void Clear()
        {
            _cancellationTokenSource.Cancel();
        }

        private void DivideComplete(bool hasError, Action<Task> loadingCallback)
        {
            DivideCompleted?.Invoke(this, new DivisionCompletedEventArgs(hasError) { LoadingCallback = loadingCallback });
        }
    }
}
