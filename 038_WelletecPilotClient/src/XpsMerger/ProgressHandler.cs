/*
 * Runs one progress dialog per ShowProgress call and exposes its cancellation token to background
 * work. ShowProgress creates a new token source and view model and opens the dialog on the UI
 * thread without waiting. IncrementProgress, ResetProgress and CloseProgress update that view
 * model on the UI thread and expect ShowProgress to have run first. Cancelling in the dialog
 * cancels the token and closes the dialog with false.
 */
using System;
using System.Threading;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.XpsRender.Merger;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;

namespace Welletec.Pilot.Client.XpsMerger
{
    public class ProgressHandler : IProgressHandler
    {
        private readonly IDialogService _dialogService;
        private ProgressViewModel _progressViewModel;
        private CancellationTokenSource _cancellationTokenSource;

        public ProgressHandler(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }
        
        public CancellationToken CancellationToken { get; private set; }

        /// <summary>
        /// Each call replaces the token source and view model; earlier sources are not cancelled,
        /// and CancellationToken read afterwards belongs to the new run.
        /// </summary>
        public void ShowProgress(string info, string title, string process, bool showProgressText)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken = _cancellationTokenSource.Token;
            _progressViewModel = new ProgressViewModel(info, title, process);
            _progressViewModel.Canceled += ProgressViewModelOnCanceled;
            _progressViewModel.IsProgressTextVisible = showProgressText;
            // Queued so the caller returns without waiting for the dialog to open.
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowDialog(_progressViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        /// <summary>
        /// Cancellation and closing happen together on the UI thread, so work that checks the token
        /// sees it cancelled while the dialog closes.
        /// </summary>
        private void ProgressViewModelOnCanceled(object sender, EventArgs e)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                _cancellationTokenSource.Cancel();
                CloseProgress(false);
            });
        }

        public void IncrementProgress(string info)
        {
            _dialogService.OnUiThread(() =>
            {
                _progressViewModel.IncrementProgress(info);
            });
        }

        public void CloseProgress(bool result)
        {
            _dialogService.OnUiThread(() =>
            {
                // Detached before closing so the closing view model no longer calls back into this
                // handler.
                _progressViewModel.Canceled -= ProgressViewModelOnCanceled;
                ((Dialogs.IProgressListener)_progressViewModel).CloseView(result);
            });
        }

        public void ResetProgress(int total)
        {
            _dialogService.OnUiThread(() =>
            {
                _progressViewModel.Total = total;
            });
        }
    }
}
