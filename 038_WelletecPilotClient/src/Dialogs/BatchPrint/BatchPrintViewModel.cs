/*
 * Backs a batch printing dialog that keeps a list of documents, each paired with its own print
 * settings model. Documents come in through the constructor or as lists of object ids (from the
 * explorer dialog, a saved queue or a refresh). A DocumentCalculator resolves the ids, a
 * background task downloads the files, and RefreshViewSource rebuilds the list on the dispatcher.
 * FillValues then reapplies any saved task settings. Selecting one document loads its XPS preview
 * after a delay, while selecting several clears the preview and merges their printer settings.
 * Queues are saved to and loaded from .plj files, and printing is handed to BatchPrintExecutor,
 * whose start and finish events drive IsWorking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Client.BatchPrint;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Client.ObjectCard;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls.Dialogs;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Microsoft.Practices.Prism.Commands;
using ProgressViewModel = Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask.ProgressViewModel;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint
{
    /// <summary>
    /// Passes itself as the host or notifier to every PrintUserControlModel, the
    /// PrinterSettingsCombiner and the BatchPrintExecutor, so they report back through
    /// NotifyCanPrint and the other interface members.
    /// </summary>
    internal class BatchPrintViewModel : PropertyChangedBase, ICanPrintNotifier, IDocumentObservable, IBatchPrintHost
    {
        private readonly IContext _context;
        private readonly IDialogService _dialogService;
        private readonly IExceptionListener _exceptionListener;
        private readonly IConnectionListener _connectionListener;
        private IDocumentObserver _documentObserver;
        private IPreviewModel _documentPreviewModel;
        private readonly PrinterSettingsCombiner _printerSettingsCombiner;
        /// <summary>
        /// Shared lock object handed to each PrintUserControlModel built in RefreshViewSource and
        /// to the PrinterSettingsCombiner, so all of them synchronize on the same instance.
        /// </summary>
        private readonly object _lockObj = new object();
        /// <summary>
        /// Most recent DocumentCalculator, replaced on every UpdateDocumentList; the finish handler
        /// reads Documents from this field.
        /// </summary>
        private DocumentCalculator _docLoader;
        /// <summary>
        /// Tasks read from the current .plj file; null until Save or Load runs. FillValues uses
        /// them after each refresh, and Cancel compares against them to detect unsaved changes.
        /// </summary>
        private BatchPrintTasks _tasks;
        /// <summary>
        /// Written by NotifyCanPrint; starts true so printing is allowed until a settings model
        /// reports otherwise.
        /// </summary>
        private bool _isInputCorrect = true;
        /// <summary>
        /// Replaced by each ShowProgress; CloseProgress and the download task act on whichever
        /// instance is current.
        /// </summary>
        private ProgressViewModel _progressViewModel;

        /// <summary>
        /// Entries shown in the dialog; ViewSource wraps this collection and every command works on
        /// it.
        /// </summary>
        private ObservableCollection<BatchPrintDisplayParam> BatchPrintCollection { get; set; }

        /// <summary>
        /// Adds the queue file path when one is loaded or saved, e.g. path "q.plj" gives
        /// "&lt;BatchPrintTitle&gt; - q.plj".
        /// </summary>
        public string Title
        {
            get
            {
                if (string.IsNullOrEmpty(_currentPrintQueueFilePath))
                    return LocalizationResources.BatchPrintTitle;

                return string.Format("{0} - {1}", LocalizationResources.BatchPrintTitle, _currentPrintQueueFilePath);
            }
        }


        /// <summary>
        /// A new CollectionViewSource over BatchPrintCollection is assigned on every
        /// RefreshViewSource.
        /// </summary>
        public CollectionViewSource ViewSource { get; set; }

        private DocumentInfo _documentInfo;

        private BatchPrintDisplayParam _selectedDocument;


        /// <summary>
        /// Multi-selection list from the view; RefreshViewSource clears and refills it in place
        /// rather than replacing it.
        /// </summary>
        private IList _selectedDocuments;

        private string _printButtonText;
        private string _currentPrintQueueFilePath;
        private readonly BatchPrintExecutor _batchPrintExecutor;
        /// <summary>
        /// Runs preview loading with a one-second delay; LoadDocument schedules work on it and the
        /// multi-selection path stops it.
        /// </summary>
        private IDelayedExecutor _delayedExecutor;

        public BatchPrintDisplayParam SelectedDocument
        {
            get { return _selectedDocument; }
            set
            {
                _selectedDocument = value;
                NotifyOfPropertyChange(() => SelectedDocument);
            }
        }

        public bool IsNotWorking
        {
            get { return !_isWorking; }
        }

        /// <summary>
        /// Raises change notifications for both IsWorking and IsNotWorking, because IsNotWorking is
        /// derived from the same field.
        /// </summary>
        public bool IsWorking
        {
            get { return _isWorking; }
            private set
            {
                _isWorking = value;
                NotifyOfPropertyChange(() => IsWorking);
                NotifyOfPropertyChange(() => IsNotWorking);
            }
        }

        /// <summary>
        /// Null-safe; becomes true at two or more selected items.
        /// </summary>
        public bool IsSeveralDocsSelected
        {
            get
            {
                if (_selectedDocuments == null)
                {
                    return false;
                }

                return _selectedDocuments.Count > 1;
            }
        }

        public bool IsSomethingSelected
        {
            get
            {
                if (_selectedDocuments == null)
                {
                    return false;
                }

                return _selectedDocuments.Count > 0;
            }
        }

        /// <summary>
        /// The setter handles three cases: several items, one item, or none.
        /// </summary>
        public IList SelectedDocuments
        {
            get
            {
                return _selectedDocuments;
            }

            set
            {
                _selectedDocuments = value;

                // With several items, the pending preview load and every per-document timer are
                // stopped and the preview is cleared. The combiner then builds one merged settings
                // view from the selection.
                if (value.Count > 1)
                {
                    _delayedExecutor.Stop();
                    foreach (var sel in SelectedDocuments.Cast<object>().Select(item => item as BatchPrintDisplayParam))
                    {
                        sel.PrintUserControlModel.StopTimer();
                    }

                    if (_documentPreviewModel != null)
                        _documentPreviewModel.Clear();
                    _printerSettingsCombiner.MakeCombinedProperty(value);
                }
                else if (value.Count > 0)
                {
                    // A single selection becomes SelectedDocument and starts its preview load.
                    SelectedDocument = _selectedDocuments[0] as BatchPrintDisplayParam;
                    if (SelectedDocument != null)
                    {
                        LoadDocument(SelectedDocument);
                    }
                }
                else if (_documentPreviewModel != null)
                {
                    // An empty selection only clears the preview, if one exists.
                    _documentPreviewModel.Clear();
                }

                NotifyOfPropertyChange(() => SelectedDocuments);
                NotifyOfPropertyChange(() => IsSeveralDocsSelected);
                NotifyOfPropertyChange(() => IsSomethingSelected);
                NotifyOfPropertyChange(() => SelectedDocuments);
                // Remove, reset and cancel depend on the selection, so their availability is
                // re-evaluated after every change.
                RaiseContextMenuCanExecuteChanged();
            }
        }

        private readonly ICommand _cancelCommand;
        private readonly DelegateCommand _printCommand;
        private readonly DelegateCommand _applyCommand;
        private readonly DelegateCommand _addFilesCommand;
        private readonly DelegateCommand _saveCommand;
        private readonly DelegateCommand _loadCommand;
        private readonly DelegateCommand _updateCommand;
        private bool _isWorking;

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
        }

        public DelegateCommand PrintCommand
        {
            get { return _printCommand; }
        }

        public DelegateCommand ApplyCommand
        {
            get { return _applyCommand; }
        }

        public DelegateCommand AddFilesCommand
        {
            get { return _addFilesCommand; }
        }

        public DelegateCommand SaveCommand
        {
            get { return _saveCommand; }
        }

        public DelegateCommand LoadCommand
        {
            get { return _loadCommand; }
        }

        public DelegateCommand UpdateCommand
        {
            get { return _updateCommand; }
        }

        private readonly DelegateCommand _resetStatusCommand;

        public DelegateCommand ResetStatusCommand
        {
            get { return _resetStatusCommand; }
        }

        private readonly DelegateCommand _cancelDocPrintCommand;

        public DelegateCommand CancelDocPrintCommand
        {
            get { return _cancelDocPrintCommand; }
        }


        private readonly DelegateCommand _removeCommand;

        public DelegateCommand RemoveCommand
        {
            get { return _removeCommand; }
        }

        /// <summary>
        /// Order matters here. BatchPrintCollection must exist before RefreshViewSource fills it,
        /// and SelectedDocuments is still null at that point, so no preview loads. The combiner is
        /// created after the list because ApplyCommand needs it.
        /// </summary>
        public BatchPrintViewModel(IEnumerable<DocumentSource> printDocuments,
            IContext context, IDialogService dialogService, IExceptionListener exceptionListener, IConnectionListener connectionListener)
        {
            _context = context;
            _dialogService = dialogService;
            _connectionListener = connectionListener;
            _exceptionListener = exceptionListener;
            _delayedExecutor = new DelayedExecutor(TimeSpan.FromSeconds(1));

            _cancelCommand = new DelegateCommand(Cancel);

            _addFilesCommand = new DelegateCommand(AddFiles);
            _saveCommand = new DelegateCommand(Save);
            _loadCommand = new DelegateCommand(Load);
            _updateCommand = new DelegateCommand(UpdateCurrentFiles);
            // Print and Apply are both gated by CanExecuteMethod, so an empty list or invalid
            // input disables them.
            _printCommand = new DelegateCommand(StartPrintingAsync, CanExecuteMethod);

            BatchPrintCollection = new ObservableCollection<BatchPrintDisplayParam>();

            PrintButtonText = Welletec.Pilot.XpsRender.LocalizationResources.Print;

            RefreshViewSource(printDocuments, true);

            _printerSettingsCombiner = new PrinterSettingsCombiner(_context, _lockObj, this);
            _applyCommand = new DelegateCommand(_printerSettingsCombiner.Apply, CanExecuteMethod);

            _resetStatusCommand = new DelegateCommand(ResetStatus, CanResetStatus)
            {
                Caption = LocalizationResources.ResetStatus
            };

            _cancelDocPrintCommand = new DelegateCommand(CancelDocPrint, CanCancelSelectedDocs)
            {
                Caption = Welletec.Pilot.VisualElements.LocalizationResources.CancelString
            };

            _removeCommand = new DelegateCommand(RemoveFiles, CanRemove){Caption = Welletec.Pilot.VisualElements.LocalizationResources.RemoveString};

            _batchPrintExecutor = new BatchPrintExecutor(_exceptionListener, this);
            _batchPrintExecutor.PrintingStartedHandler += PrintingStarted;
            _batchPrintExecutor.PrintingFinishedHandler += PrintCompleted;
        }

        private void PrintingStarted(object sender, EventArgs eventArgs)
        {
            IsWorking = true;
        }

        /// <summary>
        /// True only when every selected BatchPrintDisplayParam is printing; items of other types
        /// are ignored. For example, with two selected and only one printing the result is false.
        /// An empty or null selection also gives false.
        /// </summary>
        private bool CanCancelSelectedDocs()
        {
            if (SelectedDocuments == null || SelectedDocuments.Count == 0)
            {
                return false;
            }

            bool canCancel = true;
            foreach (var selectedDocument in SelectedDocuments)
            {
                var param = selectedDocument as BatchPrintDisplayParam;
                if (param != null && !param.IsPrinting)
                {
                    canCancel = false;
                }
            }

            return canCancel;
        }

        private void CancelDocPrint()
        {
            foreach (var param in SelectedDocuments.OfType<BatchPrintDisplayParam>())
            {
                param.Cancel();
            }
        }

        private bool CanResetStatus()
        {
            return SelectedDocuments != null && SelectedDocuments.Count != 0;
        }

        private void ResetStatus()
        {
            foreach (var param in SelectedDocuments.OfType<BatchPrintDisplayParam>())
            {
                param.ResetStatus();
            }
        }

        /// <summary>
        /// Reloads every listed object by id with clearOldFiles left true, so the list is replaced
        /// by freshly downloaded files. An empty list does nothing, because UpdateDocumentList
        /// returns early.
        /// </summary>
        private void UpdateCurrentFiles()
        {
            UpdateDocumentList(BatchPrintCollection.Select(b => b.Doc.Object.Id).ToList());
        }

        /// <summary>
        /// A null result means the explorer was dismissed. Items that are not IObjectNodeViewModel
        /// map to Guid.Empty and are still passed on. clearOldFiles is false, so the new files are
        /// appended.
        /// </summary>
        private void AddFiles()
        {
            var objects = _dialogService.ShowObjectsExplorerDialog(LocalizationResources.ProjectsExplorerTitle);
            if (objects == null)
            {
                return;
            }
            var guids = new List<Guid>(
                objects.Select(d =>
                {
                    var model = d as IObjectNodeViewModel;
                    return (model == null) ? Guid.Empty : model.StorageItem.Id;
                }));

            UpdateDocumentList(guids, false);
        }

        private bool CanRemove()
        {
            return SelectedDocuments != null && SelectedDocuments.Count != 0;
        }

        /// <summary>
        /// A snapshot of the selection is taken first, so the loop does not walk the live selection
        /// list, which the view may change as items leave the collection.
        /// </summary>
        private void RemoveFiles()
        {
            var removedDocs = SelectedDocuments.Cast<object>().Select(s => s as BatchPrintDisplayParam).ToList();
            foreach (BatchPrintDisplayParam doc in removedDocs)
            {
                BatchPrintCollection.Remove(doc);
            }
            RaiseContextMenuCanExecuteChanged();
        }

        private void RaiseContextMenuCanExecuteChanged()
        {
            _removeCommand.RaiseCanExecuteChanged();
            _resetStatusCommand.RaiseCanExecuteChanged();
            _updateCommand.RaiseCanExecuteChanged();
            _cancelDocPrintCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Builds one entry per document, each with its own PrintUserControlModel wrapping an
        /// XpsPrintable, the shared lock and a new PrintSender. The collection is cleared first
        /// only when clearOldFiles is true.
        /// </summary>
        private void RefreshViewSource(IEnumerable<DocumentSource> printDocuments, bool clearOldFiles)
        {
            // The printer list is read once per refresh and shared by all models created in it.
            var printQueues = PrintSettings.GetRealPrinterCollection().ToList();

            if (clearOldFiles)
                BatchPrintCollection.Clear();

            foreach (var fi in printDocuments)
            {
                var sizes = new StringBuilder();
                for (int k = 0; k < fi.PaperSizes.Count; k++)
                {
                    PaperSize ps = fi.PaperSizes[k];
                    // Every paper name except the last gets a trailing comma, and AppendLine adds
                    // a line break after each. For example, A4 and A3 give "A4,", a newline, "A3"
                    // and a newline.
                    string line = k < fi.PaperSizes.Count - 1 ? String.Format("{0},", ps.PaperName) : String.Format("{0}", ps.PaperName);
                    sizes.AppendLine(line);
                }

                var model = new PrintUserControlModel(new XpsPrintable(fi,  _context), _lockObj, new PrintSender(), this);
                model.SetPrinters(printQueues);

                BatchPrintCollection.Add(new BatchPrintDisplayParam("", fi.Object.DisplayName, fi.PageCount, 1, sizes.ToString(), fi, model));
            }

            ViewSource = new CollectionViewSource {Source = BatchPrintCollection};

            // After a rebuild the existing selection list is reset in place to just the first
            // entry, or left empty if the collection is empty.
            if (SelectedDocuments != null)
            {
                SelectedDocuments.Clear();
                var selectedDoc = BatchPrintCollection.FirstOrDefault();
                if (selectedDoc != null)
                    SelectedDocuments.Add(selectedDoc);
            }
        }

        /// <summary>
        /// Acts only when exactly one item is selected. The item is re-read inside the UI-thread
        /// action, so it reflects the selection at the time the action runs.
        /// </summary>
        private void ShowSelecteDoc()
        {
            if (SelectedDocuments != null && SelectedDocuments.Count == 1)
            {
                _dialogService.OnUiThreadAsync(() =>
                {
                    var param = SelectedDocuments[0] as BatchPrintDisplayParam;
                    if (param != null)
                    {
                        param.PrintUserControlModel.ShowPrintingDoc(_documentPreviewModel, false);
                    }
                });
            }
        }

        /// <summary>
        /// An empty id list returns before any progress dialog opens. The regular expression limits
        /// the calculator to names ending in .xps or .dwfx. ClearOldFiles travels on the loader so
        /// the finish handler knows whether to replace or append.
        /// </summary>
        private void UpdateDocumentList(IList<Guid> docsGuids, bool clearOldFiles = true)
        {
            if (!docsGuids.Any()) return;

            _docLoader = new DocumentCalculator(_context.GetRepository(), _connectionListener, new ContextDispatcher(Application.Current.Dispatcher), "\\.xps$|\\.dwfx$")
            {
                ClearOldFiles = clearOldFiles
            };

            // Subscribes before showing progress and starting GetDocuments so the finish event
            // cannot be missed.
            _docLoader.CalculationFinished += DocLoaderOnCalculationFinished;
            ShowProgress();
            _docLoader.GetDocuments(docsGuids);
        }

        /// <summary>
        /// Creates a fresh progress model for each load and opens it asynchronously on the UI
        /// thread; cancelling it closes it with false.
        /// </summary>
        private void ShowProgress()
        {
            _progressViewModel = new ProgressViewModel(LocalizationResources.Preparation + "...", LocalizationResources.BatchPrintPreparation);
            _progressViewModel.Canceled += ProgressViewModelOnCanceled;
            _progressViewModel.IsProgressTextVisible = false;

            _dialogService.OnUiThreadAsync(
                () => _dialogService.ShowDialog(_progressViewModel, DialogService.DialogOptions.FixedSizeDialogOptions));
        }

        private void ProgressViewModelOnCanceled(object sender, EventArgs e)
        {
            CloseProgress(false);
        }

        /// <summary>
        /// Unsubscribes Canceled before closing so a handler from a finished load does not stay
        /// attached.
        /// </summary>
        private void CloseProgress(bool result)
        {
            _progressViewModel.Canceled -= ProgressViewModelOnCanceled;
            _progressViewModel.CloseView(result);
        }

        /// <summary>
        /// Downloading runs on a thread-pool task. Documents come from the _docLoader field, while
        /// ClearOldFiles comes from the sender.
        /// </summary>
        private void DocLoaderOnCalculationFinished(object sender, SaveProjectDialog.CalculationObjectsEventArgs calculationObjectsEventArgs)
        {
            var docLoader = sender as DocumentCalculator;
            if (docLoader == null)
            {
                return;
            }
            docLoader.CalculationFinished -= DocLoaderOnCalculationFinished;

            var worker = new BatchPrintFilesDownloader(_context.GetFileLoadOperationFactory(), _dialogService);
            // Captured before the task starts, because inside the task
            // Dispatcher.CurrentDispatcher would belong to the pool thread.
            var curDispatcher = Dispatcher.CurrentDispatcher;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    _progressViewModel.Total = _docLoader.Documents.Count;
                    var success = worker.DownloadFiles(_docLoader.Documents, _progressViewModel);
                    // On a failed download the list is left unchanged, but the finally block still
                    // closes the progress dialog.
                    if (!success)
                    {
                        return;
                    }

                    // The rebuild is posted at ContextIdle priority. FillValues runs only when a
                    // queue file is loaded, so saved settings are applied to the fresh entries.
                    curDispatcher.BeginInvoke(new Action(() =>
                    {
                        RefreshViewSource(worker.DownloadedFiles, docLoader.ClearOldFiles);
                        if (_tasks != null)
                            FillValues(_tasks);
                    }), DispatcherPriority.ContextIdle);
                }
                catch (Exception e)
                {
                    _exceptionListener.HandleError(e);
                }
                finally
                {
                    // Runs after the download succeeds, fails or throws; the posted rebuild may
                    // run after the dialog has closed.
                    CloseProgress(true);
                }
            });
        }

        /// <summary>
        /// Matches entries to saved tasks by object id; entries without a task keep their current
        /// settings.
        /// </summary>
        private void FillValues(BatchPrintTasks tasks)
        {
            var printQueues = PrintSettings.GetRealPrinterCollection().ToList();

            foreach (var param in BatchPrintCollection)
            {
                // When several tasks share a FileGuid, only the first is applied.
                var task = tasks.Tasks.FirstOrDefault(t => t.FileGuid == param.Doc.Object.Id);

                if (task != null)
                {
                    param.Status = task.Status;
                    // Matched by the printer's FullName; becomes null if that printer is not among
                    // the installed ones.
                    param.PrintUserControlModel.CurrentPrintQueue = printQueues.FirstOrDefault(p => p.FullName.Equals(task.PrinterName));
                    if (task.PrintTicket != null)
                    {
                        // The saved ticket text is encoded as UTF-8 and wrapped in a MemoryStream
                        // for SetPrintTicket.
                        var xmlByteArray = Encoding.UTF8.GetBytes(task.PrintTicket);
                        var ms = new MemoryStream(xmlByteArray);

                        param.PrintUserControlModel.SetPrintTicket(ms);
                    }

                    // A true PrintAllPages restores the All range; otherwise the user range is
                    // selected and the saved user range is set.
                    var pageRange = task.PrintAllPages ? PrintPageRange.All : PrintPageRange.UserPages;
                    param.PrintUserControlModel.PrintPageRangeSelection = pageRange;
                    param.PrintUserControlModel.UserPageRange = task.Range;
                    param.PrintUserControlModel.NeedFitToPaper = task.FitToPage;
                    param.PrintUserControlModel.NeedAutoRotateAndCenter = task.RotateAndCentre;
                    param.PrintUserControlModel.NeedAutoSelectPaperSource = task.ChoosePaperSource;
                    param.PrintUserControlModel.NeedPrintAsImage = task.PrintAsImage;
                    param.PrintUserControlModel.SelectedQuality = task.Quality;
                    param.PrintUserControlModel.CopyCount = task.CopyCount;
                    param.IsPrinted = task.IsPrinted;
                }
            }
        }
        /// <summary>
        /// Acts as a toggle. The first click sets IsWorking, switches the caption to Stop and
        /// starts the executor. The next click flips IsWorking back, restores the Print caption and
        /// returns.
        /// </summary>
        private void StartPrintingAsync()
        {
            IsWorking = !IsWorking;

            PrintButtonText = !IsWorking ? Welletec.Pilot.XpsRender.LocalizationResources.Print : Welletec.Pilot.XpsRender.LocalizationResources.Stop;

            if (!IsWorking)
            {
                return;
            }

            _batchPrintExecutor.StartPrintingAsync(BatchPrintCollection);
        }

        /// <summary>
        /// Raised by the executor when it finishes; resets the toggle state and caption.
        /// </summary>
        private void PrintCompleted(object sender, EventArgs eventArgs)
        {
            IsWorking = false;
            PrintButtonText = Welletec.Pilot.XpsRender.LocalizationResources.Print;
        }

        /// <summary>
        /// Requires a non-empty list and the last NotifyCanPrint value to be true.
        /// </summary>
        private bool CanExecuteMethod()
        {
            return BatchPrintCollection != null && BatchPrintCollection.Count > 0 && _isInputCorrect;
        }

        /// <summary>
        /// Skipped while several items are selected, and when the document has no XPS-like file.
        /// The loading indicator appears at once, and the file load itself runs through the delayed
        /// executor.
        /// </summary>
        private void LoadDocument(BatchPrintDisplayParam selectedDocument)
        {
            if (IsSeveralDocsSelected)
                return;

            var xps = selectedDocument.Doc.Files.FirstOrDefault(f => FileExtensionHelper.IsXpsAlike(f.Name));

            if (xps == null)
                return;

            ShowLoadingDoc();

            _delayedExecutor.Schedule(() =>
            {
                var operation = _context.GetFileLoadOperationFactory().Create(xps);
                operation.Completed += (sender, e) =>
                {
                    _dialogService.OnUiThreadAsync(() =>
                    {
                        // Failed loads and an emptied selection are ignored.
                        if (!operation.IsCompletedSuccessfully())
                            return;

                        if (SelectedDocument == null)
                            return;

                        using (var memoryStreamNew = e.GetStream().CreateMemoryStream())
                        {
                            // Barcode labels come from SelectedDocument at completion time, which
                            // may differ from the document passed in if the selection changed
                            // during the load.
                            var fullDocStream = memoryStreamNew.InjectBarcodeLabels(SelectedDocument.PrintUserControlModel.XpsPrintable.BarcodeLabelsContent);
                            // The DocumentInfo setter builds the preview model and hands it to
                            // SelectedDocument's model, so it needs the non-null SelectedDocument
                            // checked above.
                            DocumentInfo = new DocumentInfo(xps.Name, () => fullDocStream, xps.Created, xps.Accessed, xps.Modified);
                            _documentPreviewModel.IsReadOnly = true;
                        }

                        ShowSelecteDoc();
                    });
                };
                operation.Start();
                // The combiner's intersected document is cleared as soon as a single-document load
                // starts.
                _printerSettingsCombiner.IntersectedDocument = null;
            });
        }

        /// <summary>
        /// Does nothing before the first preview model exists; a blocking loading indicator is
        /// shown only for an XpsRenderViewModel.
        /// </summary>
        private void ShowLoadingDoc()
        {
            if (_documentPreviewModel != null)
            {
                _documentPreviewModel.Clear();
                var model = _documentPreviewModel as XpsRenderViewModel;
                
                if(model != null)
                { 
                    model.ShowBlockingProgress(Welletec.Pilot.XpsRender.LocalizationResources.Loading);
                }
            }
        }

        /// <summary>
        /// When a queue file is loaded, the current list is rebuilt as tasks and compared with the
        /// loaded tasks; the user is asked to save only when they differ. Printing is then
        /// cancelled and the view closed in every case.
        /// </summary>
        private void Cancel()
        {
            if (!string.IsNullOrEmpty(_currentPrintQueueFilePath) && _tasks != null)
            {
                // Built with the loaded queue's Time so both task sets carry the same value when
                // compared.
                var tmpTasks = new BatchPrintTasks(_tasks.Time);

                foreach (var doc in BatchPrintCollection)
                {
                    tmpTasks.AddTask(doc);
                }

                if (!tmpTasks.Equals(_tasks) && _dialogService.ShowActionConfirmationDialog(LocalizationResources.BatchPrintTitle, string.Format(LocalizationResources.SaveComfirmationStringFormat, _currentPrintQueueFilePath)))
                {
                    SavePrintQueue(_currentPrintQueueFilePath);
                }
            }


            _batchPrintExecutor.Cancel();

            CloseView(true);
        }

        public string ApplyButtonText
        {
            get { return LocalizationResources.Apply; }
        }

        /// <summary>
        /// The default file name is PrintList with .plj. After writing, the file is read back into
        /// _tasks, so a later Cancel compares against what was actually saved.
        /// </summary>
        private void Save()
        {
            var filePath = LocalizationResources.PrintList + ".plj";
            var result = _dialogService.ShowSaveFileDialog(ref filePath);
            if (result == true)
            {
                // Appended here as well as in SavePrintQueue so _currentPrintQueueFilePath holds
                // the final name.
                if (!filePath.IsFileMatchesExtensionMask(".plj"))
                    filePath += ".plj";
                SavePrintQueue(filePath);
                _currentPrintQueueFilePath = filePath;
                _tasks = BatchPrintTasks.Deserialize(_currentPrintQueueFilePath);
                NotifyOfPropertyChange(() => Title);
            }
        }

        /// <summary>
        /// Null entries are skipped. The queue is written with a new BatchPrintTasks instead of the
        /// loaded one.
        /// </summary>
        private void SavePrintQueue(string filePath)
        {
            var tasks = new BatchPrintTasks();

            foreach (var doc in BatchPrintCollection)
            {
                if (doc != null)
                {
                    tasks.AddTask(doc);
                }
            }
            if(!filePath.IsFileMatchesExtensionMask(".plj"))
                filePath += ".plj";

            tasks.SerializeAndSaveTask(filePath);
        }


        /// <summary>
        /// Single-file dialog limited to .plj. The first path becomes the current queue, and its
        /// ids replace the list. FillValues applies the saved settings once the download finishes.
        /// </summary>
        private void Load()
        {
            List<string> filePaths;
            
            var result = _dialogService.ShowOpenFileDialog(LocalizationResources.ChoosePrintTaskFile, "(*.plj)|*.plj", false, null, out filePaths);
            if (result == true)
            {
                _currentPrintQueueFilePath = filePaths.FirstOrDefault();
                _tasks = BatchPrintTasks.Deserialize(_currentPrintQueueFilePath);
                UpdateDocumentList(_tasks.Tasks.Select(id => id.FileGuid).ToList());
                NotifyOfPropertyChange(() => Title);
            }
        }

        public void SetDocumentObserver(IDocumentObserver documentObserver)
        {
            _documentObserver = documentObserver;
        }

        /// <summary>
        /// A null value is stored without rebuilding the preview. Otherwise a preview model is
        /// created with the current observer and assigned to the selected entry's model.
        /// </summary>
        public DocumentInfo DocumentInfo
        {
            get { return _documentInfo; }
            set
            {
                _documentInfo = value;
                if (_documentInfo == null) return;
                
                _documentPreviewModel = ObjectDialogViewModel.SetDocumentInfo(_documentInfo, _documentObserver);
                SelectedDocument.PrintUserControlModel.XpsPreviewModel = _documentPreviewModel;
            }
        }

        public string PrintButtonText
        {
            get { return _printButtonText; }
            set
            {
                _printButtonText = value;
                NotifyOfPropertyChange(() => PrintButtonText);
            }
        }

        /// <summary>
        /// Called by the settings models whenever their input changes validity; Print and Apply
        /// re-query CanExecuteMethod.
        /// </summary>
        public void NotifyCanPrint(bool canPrint)
        {
            _isInputCorrect = canPrint;
            _printCommand.RaiseCanExecuteChanged();
            _applyCommand.RaiseCanExecuteChanged();
        }
    }
}
