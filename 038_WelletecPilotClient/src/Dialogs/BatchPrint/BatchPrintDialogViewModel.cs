/*
 * Runs the batch print dialog: the view model owns a BatchPrintExecutor, subscribes to its start,
 * per-document progress and finish events, and passes it the document list's collection when
 * printing begins. A single print command toggles: one execution marks the list as working,
 * relabels the button Stop and starts the executor, and the next one stops. Stopping may ask
 * whether to save a changed print queue before cancelling the executor. The command is enabled
 * when some document still needs printing on a chosen queue and the input flag from NotifyCanPrint
 * is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint
{
    /// <summary>
    /// A printable with no content: zero pages, an empty title, async members that finish at once
    /// with null or empty lists, and a Dispose that does nothing.
    /// </summary>
    public class EmptyXpsPrintable : XpsRender.Printer.IXpsPrintable
    {
        public EmptyXpsPrintable()
        {
            BarcodeLabelsContent = null;
            PageCount = 0;
            ViewPageNumber = 0;
            PrintTitle = string.Empty;
        }

        public XpsRender.BarcodeLabels.BarcodeLabelContent BarcodeLabelsContent { get; }
        public int PageCount { get; }
        public int ViewPageNumber { get; }
        public string PrintTitle { get; }

        /// <summary>
        /// Returns true even though there is nothing to draw.
        /// </summary>
        public bool SupportsVectorPrinting
        {
            get { return true; }
        }

        public Task<System.IO.Stream> GetInjectedStreamAsync(XpsRender.Printer.PrinterSettings.IPrintable printable)
        {
            return Task.FromResult<System.IO.Stream>(null);
        }

        public XpsRender.Tools.DocumentContext GetDocumentContext()
        {
            return null;
        }

        public Task<XpsRender.TileRender.ITilesManager> CreatePrintTilesManagerAsync(System.IO.Stream printedStream)
        {
            return Task.FromResult<XpsRender.TileRender.ITilesManager>(null);
        }

        public Task<List<DataClasses.AnnotationContainer>> GetAnnotationsAsync()
        {
            return Task.FromResult(new List<DataClasses.AnnotationContainer>());
        }

        public List<XpsRender.GraphicLayer.GraphicLayerElement> GetGraphicLayerElements()
        {
            return new List<XpsRender.GraphicLayer.GraphicLayerElement>();
        }

        public void Dispose()
        {
        }
    }

    public class BatchPrintDialogViewModel : PropertyChangedBase, IPrintStateNotifier
    {
        private readonly IDialogService _dialogService;
        private string _printButtonText;
        private int _totalDocsCount;
        private int _printedDocsCount;
        /// <summary>
        /// Created in the constructor and shared with the document list view model; its events
        /// update the counters, the working flag and the button text.
        /// </summary>
        private readonly BatchPrintExecutor _batchPrintExecutor;

        public BatchPrintControl.PrinterMasterViewModel PrinterMasterViewModel
        {
            get { return _printerMasterViewModel; }
            set
            {
                _printerMasterViewModel = value;
                NotifyOfPropertyChange(nameof(PrinterMasterViewModel));
            }
        }

        public BatchPrintControl.BatchDocumentListViewModel BatchDocumentListViewModel
        {
            get { return _batchDocumentListViewModel; }
            set
            {
                _batchDocumentListViewModel = value;
                NotifyOfPropertyChange(nameof(BatchDocumentListViewModel));
            }
        }

        public string PrintButtonText
        {
            get { return _printButtonText; }
            set
            {
                _printButtonText = value;
                NotifyOfPropertyChange(nameof(PrintButtonText));
            }
        }

        public int TotalDocsCount
        {
            get { return _totalDocsCount; }
            set
            {
                _totalDocsCount = value;
                NotifyOfPropertyChange(nameof(TotalDocsCount));
            }
        }

        public int PrintedDocsCount
        {
            get { return _printedDocsCount; }
            set
            {
                _printedDocsCount = value;
                NotifyOfPropertyChange(nameof(PrintedDocsCount));
                // HasProgress is computed from PrintedDocsCount, so its change is raised here too;
                // it turns true once at least one document is reported printed.
                NotifyOfPropertyChange(nameof(HasProgress));
            }
        }

        public bool HasProgress => PrintedDocsCount > 0;

        public bool IsNotEmpty
        {
            get
            {
                // False when the collection is null or has no items.
                return BatchDocumentListViewModel.BatchPrintCollection != null && BatchDocumentListViewModel.BatchPrintCollection.Count > 0;
            }
        }

        public ICommand CancelCommand { get; }
        public DelegateCommand PrintCommand => _printCommand;

        /// <summary>
        /// Starts true, so until NotifyCanPrint is called only the document collection decides
        /// CanPrint.
        /// </summary>
        private bool _isInputCorrect = true;
        private readonly DelegateCommand _printCommand;
        private PrinterMasterViewModel _printerMasterViewModel;
        private BatchDocumentListViewModel _batchDocumentListViewModel;

        /// <summary>
        /// Executor events are hooked before the child view models exist. PrinterMasterViewModel
        /// must be assigned before the list view model, because its PrintMasterLoader is passed in,
        /// along with this view model.
        /// </summary>
        public BatchPrintDialogViewModel(IViewModelContext viewModelContext, IDialogService dialogService, IExceptionListener exceptionInvoker)
        {
            _dialogService = dialogService;
            _batchPrintExecutor = new BatchPrintExecutor(exceptionInvoker);
            _batchPrintExecutor.DocPrintedHandler += BatchPrintExecutorOnDocPrintedHandler;
            _batchPrintExecutor.PrintingStartedHandler += PrintingStarted;
            _batchPrintExecutor.PrintingFinishedHandler += PrintCompleted;

            PrinterMasterViewModel = new PrinterMasterViewModel(_dialogService);
            BatchDocumentListViewModel = new BatchDocumentListViewModel(viewModelContext, _dialogService, exceptionInvoker, _batchPrintExecutor, this, PrinterMasterViewModel.PrintMasterLoader);
            PrintButtonText = Resources.Print;
            // DelegateCommand only re-queries CanPrint when RaiseCanExecuteChanged is called,
            // which the progress handler, the finish handler and NotifyCanPrint do.
            _printCommand = new DelegateCommand(StartPrintingAsync, CanPrint);

            CancelCommand = new DelegateCommand(Cancel);
        }

        private void BatchPrintExecutorOnDocPrintedHandler(object sender, BatchPrintProgressEventArgs eventArgs)
        {
            // Counts come straight from the executor's event args; setting PrintedDocsCount also
            // refreshes HasProgress.
            TotalDocsCount = eventArgs.TotalDocsCount;
            PrintedDocsCount = eventArgs.PrintedDocsCount;
            _printCommand.RaiseCanExecuteChanged();
        }

        private void PrintingStarted(object sender, EventArgs eventArgs)
        {
            BatchDocumentListViewModel.IsWorking = true;
        }

        private void PrintCompleted(object sender, EventArgs eventArgs)
        {
            // Resets the list to idle and restores the Print label, so the next command execution
            // starts printing again.
            BatchDocumentListViewModel.IsWorking = false;
            PrintButtonText = Resources.Print;
            _printCommand.RaiseCanExecuteChanged();
        }

        private bool CanPrint()
        {
            if (BatchDocumentListViewModel.BatchPrintCollection != null)
            {
                // Example: with three documents, two already printed and one with no print queue,
                // the count is 0 and the result is false whatever _isInputCorrect holds.
                if (BatchDocumentListViewModel.BatchPrintCollection.Count(p => !p.IsPrinted && p.PrintUserControlModel.CurrentPrintQueue != null) > 0)
                    return _isInputCorrect;
            }

            return false;
        }

        private void StartPrintingAsync()
        {
            // IsWorking is flipped first. If printing was running, it becomes false and this call
            // acts as a stop. Otherwise it becomes true and printing starts.
            BatchDocumentListViewModel.IsWorking = !BatchDocumentListViewModel.IsWorking;

            if (!BatchDocumentListViewModel.IsWorking)
            {
                StopPrinting();
                return;
            }

            PrintButtonText = XpsRender.Properties.Resources.Stop;
            _batchPrintExecutor.StartPrintingAsync(BatchDocumentListViewModel.BatchPrintCollection);
        }

        private void StopPrinting()
        {
            // Stays null unless the confirmation dialog is shown. A null or true result goes on to
            // cancel the executor; false returns without cancelling.
            bool? result = default(bool?);

            if (!string.IsNullOrEmpty(BatchDocumentListViewModel.CurrentPrintQueueFile) && BatchDocumentListViewModel.Tasks != null)
            {
                // Builds a task set from the current collection, reusing the loaded tasks' Time,
                // so the comparison reflects the list as it stands now.
                var tasks = new BatchPrintTasks(BatchDocumentListViewModel.Tasks.Time);
                foreach (var doc in BatchDocumentListViewModel.BatchPrintCollection)
                {
                    tasks.AddTask(doc);
                }

                if (!tasks.Equals(BatchDocumentListViewModel.Tasks))
                {
                    // The queue file name is wrapped in double quotes inside the message.
                    result = _dialogService.ShowActionConfirmationDialogWithCancel(Resources.SaveBatchPrintList, string.Format(Resources.SaveComfirmationStringFormat,
                        "\"" + BatchDocumentListViewModel.CurrentPrintQueueFile + "\""), Resources.Save, Resources.NotSave, VisualElements.Properties.Resources.CancelString);

                    if (result == true)
                        BatchDocumentListViewModel.SavePrintQueue(BatchDocumentListViewModel.CurrentPrintQueueFile);
                }
            }

            if (result == false)
                return;

            // The executor's PrintingFinishedHandler, if raised, resets the working flag and the
            // button text through PrintCompleted.
            _batchPrintExecutor.Cancel();
        }

        private void Cancel()
        {
            // Stopping comes first, so any save question is answered before the list is disposed
            // and the view is closed with true.
            StopPrinting();
            BatchDocumentListViewModel.Dispose();
            CloseView(true);
        }

        public void AddFiles(List<Guid> docsIds)
        {
            // Forwards the document ids to the list view model, which handles adding them.
            BatchDocumentListViewModel.AddFiles(docsIds);
        }

        public void NotifyCanPrint(bool canPrint)
        {
            // Stores the input-validity flag and re-queries the print command, so CanPrint uses
            // the new value at once.
            _isInputCorrect = canPrint;
            _printCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Progress payload whose two counts are copied directly into TotalDocsCount and
        /// PrintedDocsCount.
        /// </summary>
        public class BatchPrintProgressEventArgs : EventArgs
        {
            public int TotalDocsCount;
            public int PrintedDocsCount;
        }
    }
}
