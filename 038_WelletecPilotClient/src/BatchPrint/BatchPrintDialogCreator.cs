/*
 * Runs batch printing of selected objects in three stages: a progress dialog opens, a document
 * calculator works out the documents, and when it reports completion a background task downloads
 * their files and opens the batch print dialog. The calculator's finish event and the progress
 * view model's cancel event are each subscribed for one run and detached when they fire or the
 * progress closes. A shared flag, set when the progress closes, keeps the print dialog from
 * opening after the user cancels.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls.Dialogs;

namespace Welletec.Pilot.Client.BatchPrint
{
    internal class BatchPrintDialogCreator
    {
        private readonly IDialogService _dialogService;
        private readonly IExceptionListener _exceptionListener;
        private readonly DocumentCalculator _documentCalculator;
        /// <summary>
        /// Created anew by each ShowProgress call and shared by the event handlers, the download
        /// task and IncrementProgress.
        /// </summary>
        private ProgressViewModel _progressViewModel;
        private readonly BatchPrintFilesDownloader _batchPrintFilesDownloader;
        private readonly IContext _context;
        private readonly Window _parentWindow;

        /// <summary>
        /// Set by CloseProgress, whether reached through the cancel event or the task's finally
        /// block, and read before the print dialog is shown.
        /// </summary>
        private bool _isCanceled;

        /// <summary>
        /// Needs StartBatchPrinting to have run first, since the view model exists only after
        /// ShowProgress.
        /// </summary>
        public void IncrementProgress()
        {
            _progressViewModel.IncrementProgress();
        }

        public BatchPrintDialogCreator(IDialogService dialogService,
            IExceptionListener exceptionListener,
            DocumentCalculator documentCalculator,
            BatchPrintFilesDownloader batchPrintFilesDownloader,
            IContext context,
            Window parentWindow)
        {
            _dialogService = dialogService;
            _exceptionListener = exceptionListener;
            _documentCalculator = documentCalculator;
            _batchPrintFilesDownloader = batchPrintFilesDownloader;
            _context = context;
            _parentWindow = parentWindow;
        }

        public void StartBatchPrinting(IEnumerable<IVersionableObjectNodeViewModel> selectedObjects)
        {
            ShowProgress();

            // Attached before Calculate so that a finish raised during that call still reaches the
            // handler.
            _documentCalculator.CalculationFinished += DocumentCalculatorOnCalculationFinished;
            _documentCalculator.Calculate(selectedObjects);
        }

        private void DocumentCalculatorOnCalculationFinished(object sender, CalculationObjectsEventArgs calculationObjectsEventArgs)
        {
            // Detached at once so the handler runs once per StartBatchPrinting call.
            _documentCalculator.CalculationFinished -= DocumentCalculatorOnCalculationFinished;

            if (!calculationObjectsEventArgs.IsSuccess)
            {
                _progressViewModel.Canceled -= ProgressViewModelOnCanceled;
                _progressViewModel.CloseView(false);
                // Reported to _exceptionListener instead of being thrown on the thread that
                // raised CalculationFinished.
                _exceptionListener.HandleError(new Exception("Not calculate document"));
                return;
            }

            // Downloading runs off the calling thread, and the finally block closes the progress
            // whether the download ends normally or throws.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // One step more than the document count, so three documents give a total of 4.
                    _progressViewModel.Total = _documentCalculator.Documents.Count + 1;
                    var started = _batchPrintFilesDownloader.DownloadFiles(_documentCalculator.Documents, _progressViewModel);

                    // Nothing is shown if the downloader reports it did not start or the user
                    // canceled in the meantime.
                    if (started && !_isCanceled)
                    {
                        _dialogService.ShowBatchPrintDialog(_batchPrintFilesDownloader.DownloadedFiles, _context, _parentWindow, _documentCalculator.GetConnectionListener());
                    }
                }
                catch (Exception ex)
                {
                    _exceptionListener.HandleError(ex);
                }
                finally
                {
                    CloseProgress(true);
                }
            });
        }

        private void ShowProgress()
        {
            _progressViewModel = new ProgressViewModel(LocalizationResources.Preparation + "...", LocalizationResources.BatchPrintPreparation);
            _progressViewModel.Canceled += ProgressViewModelOnCanceled;
            _progressViewModel.IsProgressTextVisible = false;

            // Queued on the UI thread without awaiting, so calculation starts while the dialog is
            // still opening.
            _dialogService.OnUiThreadAsync(() => _dialogService.ShowDialog(_progressViewModel, DialogService.DialogOptions.FixedSizeDialogOptions));
        }

        private void ProgressViewModelOnCanceled(object sender, EventArgs e)
        {
            CloseProgress(false);
        }

        /// <summary>
        /// The result is true when the download task ends and false when the user cancels.
        /// </summary>
        private void CloseProgress(bool result)
        {
            _isCanceled = true;
            _progressViewModel.Canceled -= ProgressViewModelOnCanceled;
            _progressViewModel.CloseView(result);
        }
    }
}
