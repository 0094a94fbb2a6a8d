/*
 * Builds the document signer used by automation scripts, wiring a progress listener, a document
 * validator and a signature request provider around one modifier backend. When progress is
 * requested, a progress view model is shown as a standalone dialog through the dispatcher and
 * wrapped so that each progress call from the signer is forwarded through that dispatcher.
 * Otherwise a listener that ignores every call is used instead. The same listener instance is
 * given to both the validator and the signer, so both read the same cancel state.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using System;

namespace Welletec.Pilot.Client.Automation
{
    class DocumentSignerFactory : IDocumentSignerFactory
    {
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IDialogService _dialogService;
        private readonly IExceptionListener _exceptionListener;

        public DocumentSignerFactory(
            IContextWrapper _context,
            IContextThreadDispatcher dispatcher, 
            IDialogService dialogService,
            IExceptionListener exceptionListener)
        {
            this._context = _context;
            _dispatcher = dispatcher;
            _dialogService = dialogService;
            _exceptionListener = exceptionListener;
        }

        /// <summary>
        /// documentsCount is used only as the size of the progress view model when withShowProgress
        /// is true; with it false the count is ignored.
        /// </summary>
        public Welletec.Pilot.AutomationScripts.IDocumentSigner CreateDocumentSigner(IModifierBackend backend, bool withShowProgress, int documentsCount)
        {
            ProgressViewModel progressViewModel;
            IProgressListener progressListener;
            if (withShowProgress)
            {
                progressViewModel = new ProgressViewModel(documentsCount);
                // Showing the dialog is handed to the dispatcher's BeginInvoke rather than called
                // here, and progress calls made afterwards are passed through the same dispatcher.
                _dispatcher.BeginInvoke(() => _dialogService.ShowStandaloneDialog(progressViewModel, Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions.FixedSizeDialogOptions));
                progressListener = new DispatchingProgressListener(progressViewModel, _dispatcher);
            }
            else
            {
                progressListener = new NullableProgressListener();
            }

            // The validator gets the same listener as the signer, so its cancel check reflects a
            // cancel made in the progress dialog.
            var _validator = new DocumentValidator(_dialogService, _dispatcher, progressListener);

            var signingProvider = new PilotSignatureRequest(
                backend,
                _context,
                _context.GetRepository(),
                _dispatcher);

            return new DocumentSigner(_context, backend, _exceptionListener, signingProvider, _dispatcher, progressListener, _validator);
        }

        /// <summary>
        /// Used when no progress is shown: every member does nothing, handlers given to Canceled
        /// are dropped so it never fires, and IsCanceled is always false, so a run cannot be
        /// cancelled through it.
        /// </summary>
        private class NullableProgressListener : IProgressListener
        {
            public event EventHandler Canceled
            {
                add {}
                remove { }
            }

            public void IncrementProgress()
            {
            }

            public void IncrementProgress(int count)
            {
            }

            public void IncrementProgress(string info)
            {
            }

            public void Cancel()
            {
            }

            public void SetInfoMessage(string info)
            {
            }

            public void ResetProgress(int total)
            {
            }

            public bool IsCanceled => false;

            public void CloseView(bool result)
            {
            }

            public void SetTotal(int total)
            {
            }
        }

        /// <summary>
        /// Wraps the progress view model and forwards each listener call to it through the
        /// dispatcher's BeginInvoke, so callers on other threads do not touch the view model
        /// directly.
        /// </summary>
        private class DispatchingProgressListener : IProgressListener
        {
            private readonly IProgressListener _listener;
            private readonly IContextThreadDispatcher _dispatcher;

            public DispatchingProgressListener(IProgressListener listener, IContextThreadDispatcher dispatcher)
            {
                _listener = listener;
                _dispatcher = dispatcher;
            }

            /// <summary>
            /// Subscribing and unsubscribing are dispatched too, so a handler is attached to the
            /// wrapped listener only when the dispatcher runs the queued action, possibly after add
            /// has returned.
            /// </summary>
            public event EventHandler Canceled
            {
                add => _dispatcher.BeginInvoke(() => _listener.Canceled += value);
                remove => _dispatcher.BeginInvoke(() => _listener.Canceled -= value);
            }

            public void IncrementProgress()
            {
                _dispatcher.BeginInvoke(() => _listener.IncrementProgress());
            }

            public void IncrementProgress(int count)
            {
                _dispatcher.BeginInvoke(() => _listener.IncrementProgress(count));
            }

            public void IncrementProgress(string info)
            {
                _dispatcher.BeginInvoke(() => _listener.IncrementProgress(info));
            }

            public void Cancel()
            {
                _dispatcher.BeginInvoke(() => _listener.Cancel());
            }

            public void SetInfoMessage(string info)
            {
                _dispatcher.BeginInvoke(() => _listener.SetInfoMessage(info));
            }

            public void ResetProgress(int total)
            {
                _dispatcher.BeginInvoke(() => _listener.ResetProgress(total));
            }

            /// <summary>
            /// Read directly on the calling thread rather than dispatched, because the property has
            /// to return a value at once.
            /// </summary>
            public bool IsCanceled => _listener.IsCanceled;

            public void CloseView(bool result)
            {
                _dispatcher.BeginInvoke(() => _listener.CloseView(result));
            }

            public void SetTotal(int total)
            {
                _dispatcher.BeginInvoke(() => _listener.SetTotal(total));
            }
        }
    }
}
