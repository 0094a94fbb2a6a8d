/*
 * Shows a progress dialog while a document calculator works on the selected objects, then closes
 * it and opens the batch print dialog when calculation finishes. StartBatchPrinting creates the
 * progress view model and shows it, subscribes to the calculator's finished event, then starts the
 * calculation. Finishing and cancelling both detach the cancel handler and close the progress
 * view.
 */
using System;
using System.Collections.Generic;

using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Controls.Dialogs;

namespace Welletec.Pilot.Client.BatchPrint
{
    internal class BatchPrintExecutor
    {
        private readonly IDialogService _dialogService;
        private readonly DocumentCalculator _documentCalculator;
        /// <summary>
        /// Replaced on each ShowProgress call, so both handlers act on the most recently created
        /// progress view.
        /// </summary>
        private ProgressViewModel _progressViewModel;
        

        public BatchPrintExecutor(IDialogService dialogService, DocumentCalculator documentCalculator)
        {
            _dialogService = dialogService;
            _documentCalculator = documentCalculator;
        }

        public void StartBatchPrinting(IEnumerable<IVersionableObjectNodeViewModel> selectedObjects)
        {
            ShowProgress();
            // Subscribing before Calculate means a finish raised during that call is still
            // handled.
            _documentCalculator.CalculationFinished += DocumentCalculatorOnCalculationFinished;
            _documentCalculator.Calculate(selectedObjects);
        }

        private void DocumentCalculatorOnCalculationFinished(object sender, CalculationObjectsEventArgs calculationObjectsEventArgs)
        {
            // Detaching first stops a later cancel from closing the same view again.
            _progressViewModel.Canceled -= ProgressViewModelOnCanceled;
            _progressViewModel.CloseView(false);
            _dialogService.ShowBatchPrintDialog();
        }

        private void ShowProgress()
        {
            _progressViewModel = new ProgressViewModel(LocalizationResources.Preparation + "...", LocalizationResources.ImportingProject);
            _progressViewModel.Canceled += ProgressViewModelOnCanceled;
            _progressViewModel.IsProgressTextVisible = false;
            _dialogService.OnUiThreadAsync(() => _dialogService.ShowDialog(_progressViewModel, DialogService.DialogOptions.FixedSizeDialogOptions));
        }

        private void ProgressViewModelOnCanceled(object sender, EventArgs e)
        {
            // Unsubscribes itself so this handler runs at most once per progress view.
            _progressViewModel.Canceled -= ProgressViewModelOnCanceled;
            _progressViewModel.CloseView(false);
        }
    }
}
