/*
 * View model for the batch print document list. Each row is a BatchPrintDisplayParam that pairs a
 * document with its own print control model, printable and priority; the rows sit in
 * BatchPrintCollection, whose order sets the priorities 1, 2, 3 and so on. The selection setter
 * drives most behaviour: a single row gets the preview and the print ticket handlers, while
 * several rows get combined settings from the PrinterSettingsCombiner. Commands clone rows, split
 * them by printing rules, apply rules, reset status, cancel printing and remove rows, and these
 * changes report counts to the progress updater and the print state notifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.BatchPrint;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.BatchPrint.Micromarks;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Client.Xps.Print;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Tools;
using Lucene.Net.Util;
using Microsoft.Practices.Prism.Commands;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;
namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    public partial class BatchDocumentListViewModel : PropertyChangedBase, IDocumentObservable, IBatchPrintViewDocumentHolder, IThreeStateCheckBoxHandler, IBatchPrintHost, IDisposable
    {
        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        private readonly IExceptionListener _exceptionListener;
        private readonly IConnectionListener _connectionListener;
        private readonly IBatchPrintProgressUpdater _progressUpdater;
        private readonly IPrintStateNotifier _stateNotifier;
        private readonly IPrinterMaster _printerMaster;
        private readonly IExtensionsObserver _extentions;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Created with a one-second span; LoadDocument schedules preview loads on it and a
        /// multiple selection stops it.
        /// </summary>
        private readonly IDelayedExecutor _delayedExecutor;
        /// <summary>
        /// Builds the combined settings for a multiple selection (MakeCombinedProperty) and applies
        /// single properties back to the selected rows (ApplyWithProperty).
        /// </summary>
        private readonly PrinterSettingsCombiner _printerSettingsCombiner;
        private IDocumentObserver _documentObserver;
        /// <summary>
        /// Preview model created in ShowLoadingDoc; cleared on selection changes and handed to the
        /// selected row's print model once a document is shown.
        /// </summary>
        private IPreviewModel _documentPreviewModel;
        private ObjectsRecursiveLoader _docLoader;
        /// <summary>
        /// Progress dialog model shared by list loading, rule application and Clone; each new
        /// operation replaces it.
        /// </summary>
        private ProgressViewModel _progressViewModel;
        private List<PrintQueue> _printerList;
        /// <summary>
        /// Task list read from a .plst file; set by Load and Save, then used and cleared by
        /// FillValues when a list load completes.
        /// </summary>
        public BatchPrintTasks Tasks;
        /// <summary>
        /// Settings are loaded from this store each time a printable asks for them, so edits made
        /// in the settings dialog reach existing rows.
        /// </summary>
        private readonly IMicromarksSettingsStore _micromarksSettingsStore = new MicromarksSettingsStore();

        public BatchDocumentListViewModel(IViewModelContext context, IDialogService dialogService,
            IExceptionListener exceptionListener, IBatchPrintProgressUpdater progressUpdater, IPrintStateNotifier stateNotifier, IPrinterMaster printerMaster)
        {
            _viewModelContext = context;
            _context = context.Context;
            _dialogService = dialogService;
            _connectionListener = _context.GetConnectionListener(dialogService.UiThreadDispatcher);
            _exceptionListener = exceptionListener;
            _progressUpdater = progressUpdater;
            // Gives the progress updater a reference back to this view model.
            _progressUpdater.SetBatchPrintHost(this);
            _stateNotifier = stateNotifier;
            _printerMaster = printerMaster;
            _extentions = context.ExtensionsObserver;
            _dispatcher = dialogService.UiThreadDispatcher;
            // One-second span for the delayed preview loading.
            _delayedExecutor = new DelayedExecutor(new TimeSpan(0,0,1));
            AddFilesCommand = new DelegateCommand(AddFiles, CanAddFiles){Caption = Resources.AddDocuments};
            SaveCommand = new DelegateCommand(Save, CanSave){Caption = Resources.SaveBatchPrintList};
            LoadCommand = new DelegateCommand(Load, CanLoadSavedDocList){Caption = Resources.OpenDocumentsListHint};
            UpdateCommand = new DelegateCommand(UpdateCurrentFiles);
            ApplyPrintingRulesCommand = new DelegateCommand(ApplyPrintingRules, CanApplyRules){Caption = Resources.ApplyPrintingRules};
            CloneCommand = new DelegateCommand(CloneTasks, CanCloneTask){Caption = Resources.BatchPrintClone};
            ResetStatusCommand = new DelegateCommand(ResetStatus, CanResetStatus){Caption = Resources.ResetStatusForReprint};
            CancelDocPrintCommand = new DelegateCommand(CancelDocPrint, CanCancelSelectedDocs){Caption = Resources.CancelPrinting};
            RemoveCommand = new DelegateCommand(RemoveFiles, CanRemove){Caption = Resources.ExcludeDocuments};
            ShowPrintPreviewCommand = new DelegateCommand(ShowPrintPreview);
            AutoShowingPreviewCommand = new DelegateCommand(TurnAutoShowingPreview){Caption = Resources.AutoShowingPreviewCaption};
            ShowLocationCommand = new DelegateCommand(ShowLocation, CanShowLocation){Caption = Resources.NavigateCommandCaption};
            MicromarksCommand = new DelegateCommand(SetMicromarks, CanSetMicromarks){Caption = Resources.MicromarksCommandCaption};
            MicromarksSettingsCommand = new DelegateCommand(ShowMicromarksSettings, CanMicromarksSettings){Caption = Resources.MicromarksSettingsCommandCaption};
            // Takes the rule chosen in the context menu as its parameter.
            SelectPrintRuleForDocumentCommand = new DelegateCommand<FormatSettingsParams>(SelectPrintRuleForDocument);
            // The collection must exist before the combiner and before any selection; reading
            // PrinterList here queries and caches the installed printers.
            BatchPrintCollection = new ObservableCollection<BatchPrintDisplayParam>();
            _printerSettingsCombiner = new PrinterSettingsCombiner(this, _dispatcher, PrinterList);
            InvalidateIsPreviewEnabled();
            // The toolbar is built last because the filler reads the commands created above.
            MakeToolbar();
        }

        /// <summary>
        /// Returns a new filler on each access; a subclass may return null to build no toolbar.
        /// </summary>
        protected virtual IBatchPrintToolbarFiller ToolbarFiller { get { return new BatchPrintToolbarFiller(); } }

        public List<PrintQueue> PrinterList
        {
            // Printers are queried once on first use and cached for the life of the view model, so
            // printers installed later are not listed.
            get { return _printerList ?? (_printerList = Welletec.Pilot.XpsRender.Printer.PrinterSettings.PrintSettings.GetRealPrinterCollection().ToList()); }
        }

        public ObservableCollection<BatchPrintDisplayParam> BatchPrintCollection { get; set; }

        private CollectionViewSource _viewSource;
        public CollectionViewSource ViewSource
        {
            get { return _viewSource; }
            set
            {
                _viewSource = value;
                NotifyOfPropertyChange(() => ViewSource);
            }
        }

        private ObservableCollection<object> _toolbarItems;
        public ObservableCollection<object> ToolbarItems
        {
            get { return _toolbarItems; }
        }
        private BatchPrintDisplayParam _selectedDocument;
        /// <summary>
        /// The single row whose settings are edited and previewed. The setter moves the
        /// printer-change handlers from the old row to the new one, then either restores the new
        /// row's saved ticket or saves its current settings as its first ticket.
        /// </summary>
        public BatchPrintDisplayParam SelectedDocument
        {
            get
            {
                return _selectedDocument;
            }
            set
            {
                if (_selectedDocument != null)
                {
                    _selectedDocument.PrintUserControlModel.PrintSettings.PrintHelper.ChangePrinterProperties -= OnChangePrinterProperties;
                    _selectedDocument.PrintUserControlModel.PrintSettings.UpdatePreviewEvent -= OnChangePrinterProperties;
                }
                _selectedDocument = value;
                if (_selectedDocument != null)
                {
                    _selectedDocument.PrintUserControlModel.PrintSettings.PrintHelper.ChangePrinterProperties += OnChangePrinterProperties;
                    _selectedDocument.PrintUserControlModel.PrintSettings.UpdatePreviewEvent += OnChangePrinterProperties;
                    if (_selectedDocument.PrintTicketXmlStream != null)
                    {
                        _selectedDocument.RestorePrintTicket();
                    }
                    else
                    {
                        _selectedDocument.SavePrintTicket();
                    }

                }
                // Raised for null as well, so bindings drop the earlier row.
                NotifyOfPropertyChange(() => SelectedDocument);
            }
        }

        /// <summary>
        /// A printer property change or preview update on the selected row is written back into
        /// that row's saved print ticket.
        /// </summary>
        private void OnChangePrinterProperties(object sender, EventArgs eventArgs)
        {
            _selectedDocument.SavePrintTicket();
        }

        private string _currentPrintQueueFilePath;
        public string CurrentPrintQueueFile
        {
            get { return _currentPrintQueueFilePath; }
            set
            {
                _currentPrintQueueFilePath = value;
                NotifyOfPropertyChange(() => CurrentPrintQueueFile);
                // Null or empty paths give an empty title; otherwise the title is the localized
                // file label, a dash and the full path.
                CurrentPrintQueueFileTitle = !string.IsNullOrEmpty(CurrentPrintQueueFile) ? Welletec.Pilot.ProjectionsRepository.Properties.Resources.File + " - " + CurrentPrintQueueFile : string.Empty;
                NotifyOfPropertyChange(() => CurrentPrintQueueFileTitle);
            }
        }

        /// <summary>
        /// Raises no notification of its own; the CurrentPrintQueueFile setter raises it after
        /// assigning it.
        /// </summary>
        public string CurrentPrintQueueFileTitle { get; set; }

        private bool _isPreviewEnabled;
        /// <summary>
        /// Whether previews load for the current selection; reset to IsAutoShowingPreviewEnabled on
        /// each selection change and forced on by ShowPrintPreview.
        /// </summary>
        public bool IsPreviewEnabled
        {
            get { return _isPreviewEnabled; }
            private set
            {
                _isPreviewEnabled = value;
                NotifyOfPropertyChange(() => IsPreviewEnabled);
            }
        }

        private bool _isAutoShowingPreviewEnabled;
        public bool IsAutoShowingPreviewEnabled
        {
            get { return _isAutoShowingPreviewEnabled; }
            set
            {
                _isAutoShowingPreviewEnabled = value;
                NotifyOfPropertyChange(() => IsAutoShowingPreviewEnabled);
                // The toolbar is rebuilt so the auto-preview toggle shows its new state.
                MakeToolbar();
            }
        }

        private readonly IViewModelContext _viewModelContext;
        
        public bool IsNotWorking { get { return !_isWorking; } }
        private bool _isWorking;
        /// <summary>
        /// Commands that must not run during work read IsNotWorking; the setter raises both
        /// properties and refreshes the context menu commands.
        /// </summary>
        public bool IsWorking
        {
            get { return _isWorking; }
            set
            {
                _isWorking = value;
                NotifyOfPropertyChange(() => IsWorking);
                NotifyOfPropertyChange(() => IsNotWorking);
                RaiseContextMenuCanExecuteChanged();
            }
        }

        /// <summary>
        /// Without a selection list these are false, because comparing a null count yields false.
        /// </summary>
        public bool IsSeveralDocsSelected
        {
            get
            {
                return SelectedDocuments?.Count > 1;
            }
        }

        public bool IsSomethingSelected
        {
            get { return SelectedDocuments?.Count > 0; }
        }

        public bool IsOneDocSelected
        {
            get { return SelectedDocuments?.Count == 1; }
        }

        private IList _selectedDocuments;

        public IList SelectedDocuments
        {
            get
            {
                return _selectedDocuments;
            }
            set
            {
                // Both commands depend on the selection, so their enabled state is refreshed
                // before anything else.
                ApplyPrintingRulesCommand.RaiseCanExecuteChanged();
                CloneCommand.RaiseCanExecuteChanged();
                // A null list clears the current row and returns without storing it, so
                // _selectedDocuments keeps its earlier value and no selection notifications are
                // raised.
                if (value == null)
                {
                    EnableToChange = false;
                    SelectedDocument = null;
                    return;
                }
                // An empty list clears the current row but is still stored and handled below.
                if (value.Count == 0)
                {
                    SelectedDocument = null;
                    EnableToChange = false;
                }
                _selectedDocuments = value;
                // Resets the preview flag to the auto-preview setting, so a preview forced by
                // ShowPrintPreview lasts only until the selection changes.
                InvalidateIsPreviewEnabled();
                // Several rows: pending preview loads and row timers stop, the preview is cleared,
                // and the combiner builds the shared settings with EnableToChange off during the
                // build and on afterwards.
                if (value.Count > 1)
                {
                    _delayedExecutor.Stop();
                    foreach (var f in SelectedDocuments.Cast<object>().Select(item => item as BatchPrintDisplayParam))
                    {
                        f.PrintUserControlModel.StopTimer();
                    }
                    _documentPreviewModel?.Clear(false);
                    EnableToChange = false;
                    _printerSettingsCombiner.MakeCombinedProperty(value.OfType<BatchPrintDisplayParam>().ToList(), this, _stateNotifier, _context.GetRepository());
                    EnableToChange = true;
                }
                else
                {
                    // One row: the first item becomes SelectedDocument, and its preview loads only
                    // when previews are enabled.
                    _documentPreviewModel?.Clear(false);
                    if (value.Count > 0)
                    {
                        SelectedDocument = _selectedDocuments[0] as BatchPrintDisplayParam;
                        if (SelectedDocument != null && IsPreviewEnabled)
                        {
                            LoadDocument(SelectedDocument);
                        }
                    }
                }
                NotifyOfPropertyChange(nameof(SelectedDocuments));
                NotifyOfPropertyChange(nameof(IsSeveralDocsSelected));
                NotifyOfPropertyChange(nameof(IsSomethingSelected));
                NotifyOfPropertyChange(nameof(IsOneDocSelected));
                NotifyOfPropertyChange(nameof(SelectedDocuments));
                RaiseContextMenuCanExecuteChanged();
            }
        }

        public DelegateCommand AddFilesCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand LoadCommand { get; }
        public DelegateCommand UpdateCommand { get; }
        public DelegateCommand ApplyPrintingRulesCommand { get; }
        public DelegateCommand CloneCommand { get; }
        public DelegateCommand ResetStatusCommand { get; }
        public DelegateCommand CancelDocPrintCommand { get; }
        public DelegateCommand RemoveCommand { get; }
        public DelegateCommand ShowPrintPreviewCommand { get; }
        public DelegateCommand AutoShowingPreviewCommand { get; }
        public DelegateCommand ShowLocationCommand { get; }
        public DelegateCommand MicromarksCommand { get; }
        public DelegateCommand MicromarksSettingsCommand { get; }

        public ICommand SelectPrintRuleForDocumentCommand { get; }

        private DocumentInfo _documentInfo;
        /// <summary>
        /// A non-null value replaces the preview's document context, builds annotation and
        /// signature models for the selected row's object, shows the document and stores the
        /// preview model on that row's print model. It relies on the preview model from
        /// ShowLoadingDoc and on a selected row; null is only stored.
        /// </summary>
        public DocumentInfo DocumentInfo
        {
            get { return _documentInfo; }
            set
            {
                _documentInfo = value;
                if (_documentInfo == null)
                {
                    return;
                }
                AccessChecker accessChecker = new AccessChecker(_context.GetRepository(), _dispatcher, _selectedDocument.Doc.Object);
                // The previous context is disposed before the new one is created.
                _documentContext?.Dispose();
                _documentContext = _documentInfo.ToDocumentContext();
                AnnotationProxy annotationProxy = new AnnotationProxy(_context.GetRepository(), _dispatcher, _selectedDocument.Doc.Object.Id, _viewModelContext, accessChecker);
                CreateModeAnnotationViewModel annotationViewModel = new CreateModeAnnotationViewModel(_documentContext, _dispatcher, _context.GetRepository(), annotationProxy);
                _documentPreviewModel.AnnotationViewModel = annotationViewModel;
                _documentPreviewModel.SignatureViewModel = new CreateModeSignatureViewModel(_documentContext, accessChecker, annotationViewModel, _context.GetExtensionsService(), _dialogService, _context.GetRepository());
                _documentPreviewModel.Show(_documentContext);
                SelectedDocument.PrintUserControlModel.XpsPreviewModel = _documentPreviewModel;
            }
        }

        /// <summary>
        /// Builds a fresh item collection each time and raises ToolbarItems, so the toolbar is
        /// rebuilt after state changes such as micromarks or auto preview.
        /// </summary>
        private void MakeToolbar()
        {
            if (ToolbarFiller == null) return;
            _toolbarItems = new ObservableCollection<object>();
            var builder = new ToolbarBuilder(_toolbarItems);
            ToolbarFiller.Fill(builder, this);
            NotifyOfPropertyChange(() => ToolbarItems);
        }

        /// <summary>
        /// Returns the rows that should get rules, splitting a row into page ranges when
        /// FormarIntervalCreator says its page sizes need it. For a split row with intervals A, B
        /// and C, clones get A and B and are inserted before the row, and the row keeps C as its
        /// user range, so the result holds both clones and the row.
        /// </summary>
        private List<BatchPrintDisplayParam> SplitByPrintRules(IList selectedDocs)
        {
            var docs = new List<BatchPrintDisplayParam>();
            if (selectedDocs == null) return docs;
            // Only a list that also implements IEnumerable<BatchPrintDisplayParam>, such as
            // BatchPrintCollection, is processed; any other list gives an empty result.
            var documents = selectedDocs as IEnumerable<BatchPrintDisplayParam>;
            if (documents == null) return docs;
            // Works on a copy, because Clone inserts into BatchPrintCollection, which may be the
            // very list passed in.
            var settingsDocuments = new List<BatchPrintDisplayParam>(documents);
            foreach (BatchPrintDisplayParam batch in settingsDocuments)
            {
                if (!FormarIntervalCreator.IsNeedSplit(_printerMaster, batch.PaperSizes, batch.PrintUserControlModel.GetPageInterval()))
                {
                    docs.Add(batch);
                    continue;
                }
                var intervals = FormarIntervalCreator.GetIntervals(batch.PaperSizes, batch.PrintUserControlModel.GetPageInterval());
                for (int i = 0; i < intervals.Count; i++)
                {
                    var pair = intervals[i];
                    var newBatch = i == intervals.Count - 1 ? batch : Clone(batch, pair.Item1);
                    if (i == intervals.Count - 1)
                    {
                        batch.PrintUserControlModel.PrintSettings.UserPageRange = pair.Item1;
                        batch.PrintUserControlModel.PrintPageRangeSelection = PrintPageRange.UserPages;
                    }
                    docs.Add(newBatch);
                }
            }
            return docs;
        }

        /// <summary>
        /// An empty interval makes Clone keep the row's page range unchanged.
        /// </summary>
        private void CloneTasks()
        {
            var batch = SelectedDocuments[0] as BatchPrintDisplayParam;
            if (batch == null) return;
            Clone(batch, string.Empty);
        }

        /// <summary>
        /// Creates a new row for the same document with a copy of the source's settings, printer,
        /// rules, active rule and paper size, and inserts it at the source's index, so the clone
        /// comes first and the source moves down one; priorities are then renumbered. A non-empty
        /// pageInterval replaces the copy's range with a user range. Null input returns null
        /// without changes.
        /// </summary>
        internal BatchPrintDisplayParam Clone(BatchPrintDisplayParam batchParam, string pageInterval)
        {
            if (batchParam == null) return null;
            // Called before PrinterFullName is read, since the clone selects its printer by that
            // name.
            batchParam.UpdatePrinterName();
            var doc = batchParam.Doc;
            // The print title is the object id in braces followed by the object title.
            string title = "{" + doc.Object.Id + "}";
            title += doc.Object.Title;
            var oldDocIndex = BatchPrintCollection.IndexOf(batchParam);
            var priorityProvider = new PriorityProvider(oldDocIndex);
            // Micromark settings and the micromarks flag are passed as delegates, so the printable
            // reads their current values when it needs them.
            var xpsPrintable = new XpsPrintable(doc, _context, _dispatcher, () => _micromarksSettingsStore.Load(), () => IsMicromarksEnabled, () => priorityProvider.GetPriority()){
                PrintTitle = title
            };
            var printUserControlModel = new BatchPrintUserControlModel(new PrintPreviewCreator(xpsPrintable),
                new PrintSender(xpsPrintable, new SdkPrintHandler(_extentions), _dispatcher), this, _dispatcher, xpsPrintable.SupportsVectorPrinting, _stateNotifier);
            printUserControlModel.SetPrinters(PrinterList, false);
            printUserControlModel.PrintSettings = batchParam.PrintUserControlModel.PrintSettings.GetSettingsCopy();
            printUserControlModel.SelectPrinterByName(batchParam.PrinterFullName);
            printUserControlModel.PrintRules.AddRange(batchParam.PrintUserControlModel.PrintRules);
            printUserControlModel.ActivePrintRule = batchParam.PrintUserControlModel.ActivePrintRule;
            printUserControlModel.PaperSize = batchParam.PrintUserControlModel.PaperSize;

            if (!string.IsNullOrEmpty(pageInterval))
            {
                printUserControlModel.PrintSettings.UserPageRange = pageInterval;
                printUserControlModel.PrintPageRangeSelection = PrintPageRange.UserPages;
            }

            var batch = new BatchPrintDisplayParam(doc, printUserControlModel, priorityProvider, _context.GetRepository());
            // The clone's first ticket is saved from its copied settings, and later rule changes
            // save it again.
            batch.SavePrintTicket();
            printUserControlModel.ActivePrintRuleChanged += (s, a) => batch.SavePrintTicket();
            // Changes to the settings string refresh the row's display.
            batch.PrintUserControlModel.PrintSettings.UpdateSettingsString += (sender, args) => { batch.Refresh(); };
            BatchPrintCollection.Insert(oldDocIndex, batch);
            UpdatePriorities();
            // Progress is counted only when a progress dialog has been created.
            _dialogService.OnUiThread(() => _progressViewModel?.IncrementProgress());
            return batch;
        }

        /// <summary>
        /// Cloning needs exactly one selected row.
        /// </summary>
        private bool CanCloneTask()
        {
            return SelectedDocuments != null && SelectedDocuments.Count == 1;
        }

        /// <summary>
        /// Splits the rows by page sizes, then applies the matching rule to each resulting row on
        /// the UI thread from a background task, counting each row in a progress dialog. Rows with
        /// no pages are counted but left unchanged. An empty list returns before any dialog is
        /// shown.
        /// </summary>
        private void ApplyPrintingRules(IList selectedDocuments)
        {
            if (selectedDocuments.Count == 0) return;
            var splitedDocuments = SplitByPrintRules(selectedDocuments);
            _printerSettingsCombiner.IntersectedDocument = null;
            _progressViewModel = new ProgressViewModel(Resources.ApplyingPrintRules, Resources.BatchPrintPreparation, Resources.DocumentsProcessed);
            _progressViewModel.Canceled += ProgressViewModelOnCanceled;
            _progressViewModel.IsProgressTextVisible = false;
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowDialog(_progressViewModel, DialogOptions.FixedSizeDialogOptions);
            });
            // Total counts rows after splitting, so a row split into three intervals adds three.
            _progressViewModel.Total = splitedDocuments.Count;
            Task.Factory.StartNew(() =>
            {
                foreach (var doc in splitedDocuments)
                {
                    _dialogService.OnUiThread(() =>
                    {
                        if (doc.PageCount > 0)
                        {
                            ApplyRuleIfEnabled(doc, doc.GetPaperSize());
                        }
                        _dialogService.OnUiThread(() => _progressViewModel.IncrementProgress());
                    });
                    // Invoking an empty delegate at Render priority waits until the dispatcher has
                    // processed its pending work down to rendering, so the dialog repaints between
                    // rows.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
                }
            });
        }

        /// <summary>
        /// Applies rules to every row, not just the selected ones.
        /// </summary>
        private void ApplyPrintingRules()
        {
            ApplyPrintingRules(BatchPrintCollection);
        }

        private static readonly Action EmptyDelegate = delegate { };

        /// <summary>
        /// Looks up the rules for the row's paper size. With no rules the row is untouched;
        /// otherwise all of them become the row's rule list, and the first enabled one, if any,
        /// sets the printer, active rule, print ticket, settings and paper size before the ticket
        /// is saved. Without an enabled rule the list is stored and no rule becomes active.
        /// </summary>
        private void ApplyRuleIfEnabled(BatchPrintDisplayParam batch, PaperSize paperSize)
        {
            List<FormatSettingsParams> rules = _printerMaster.GetFormatSettingsForPaperName(paperSize);
            if (rules == null || !rules.Any()) return;

            var printUserControlModel = batch.PrintUserControlModel;
            printUserControlModel.PrintRules = new ObservableCollection<FormatSettingsParams>(rules);

            var enabledRule = rules.FirstOrDefault(s => s.IsEnabled);
            if (enabledRule == null) return;

            // A rule printer that is not installed yields null from FirstOrDefault.
            printUserControlModel.SetCurrentPrintQueue(PrinterList.FirstOrDefault(p => p.FullName.Equals(enabledRule.PrinterFullName)), false);
            printUserControlModel.ActivePrintRule = enabledRule;
            if (enabledRule.PrintSettings.GetUserPrintTicketStream() != null)
            {
                printUserControlModel.SetPrintTicket(enabledRule.SavablePrintSettings.UserPrintTicketStream);
            }

            printUserControlModel.PrintSettings.ApplySettings(enabledRule.PrintSettings);
            printUserControlModel.PaperSize = paperSize;
            batch.SavePrintTicket();
        }

        /// <summary>
        /// Besides answering, refreshes every row's rule list and paper size, which the context
        /// menu's rule submenu reads; rows with no matching rules get an empty list. The answer
        /// itself needs only a selection while nothing is working.
        /// </summary>
        private bool CanApplyRules()
        {
            foreach (BatchPrintDisplayParam batch in BatchPrintCollection)
            {
                List<FormatSettingsParams> rules = _printerMaster.GetFormatSettingsForPaperName(batch.GetPaperSize());
                if (rules == null || !rules.Any())
                {
                    batch.PrintUserControlModel.PrintRules = new ObservableCollection<FormatSettingsParams>();
                    continue;
                }

                batch.PrintUserControlModel.PrintRules = new ObservableCollection<FormatSettingsParams>(rules);
                batch.PrintUserControlModel.PaperSize = batch.GetPaperSize();
            }
            return SelectedDocuments != null && SelectedDocuments.Count > 0 && IsNotWorking;
        }

        /// <summary>
        /// True only if every selected row is printing; e.g. two selected rows where one has
        /// finished give false. Items that are not rows are ignored.
        /// </summary>
        private bool CanCancelSelectedDocs()
        {
            if (SelectedDocuments == null || SelectedDocuments.Count == 0) return false;
            bool result = true;
            foreach (object d in SelectedDocuments)
            {
                var doc = d as BatchPrintDisplayParam;
                if (doc != null && !doc.IsPrinting)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Cancels each selected row, then reports the new total and printed counts.
        /// </summary>
        private void CancelDocPrint()
        {
            foreach (BatchPrintDisplayParam doc in SelectedDocuments.OfType<BatchPrintDisplayParam>())
            {
                doc.Cancel();
            }
            _progressUpdater.UpdateProgress(BatchPrintCollection.Count(), BatchPrintCollection.Count(b => b.IsPrinted));
        }

        /// <summary>
        /// Enabled when at least one selected row has a non-empty status and nothing is working.
        /// </summary>
        private bool CanResetStatus()
        {
            if (SelectedDocuments == null || SelectedDocuments.Count == 0) return false;
            var hasStatus = SelectedDocuments.OfType<BatchPrintDisplayParam>().Any(d => !string.IsNullOrEmpty(d.Status));
            return hasStatus && IsNotWorking;
        }

        private void ResetStatus()
        {
            foreach (BatchPrintDisplayParam doc in SelectedDocuments.OfType<BatchPrintDisplayParam>())
            {
                doc.ResetStatus();
            }
            // Resetting changes the printed count and this command's own enabled state.
            _progressUpdater.UpdateProgress(BatchPrintCollection.Count(), BatchPrintCollection.Count(b => b.IsPrinted));
            ResetStatusCommand.RaiseCanExecuteChanged();
        }

        private bool CanShowLocation()
        {
            return SelectedDocuments != null && SelectedDocuments.Count == 1;
        }

        /// <summary>
        /// Opens the selected row's object in navigation; CanShowLocation limits this to a single
        /// selection.
        /// </summary>
        private void ShowLocation()
        {
            _context.GetNavigationProvider().ShowObject(SelectedDocument.Doc.Object.Id);
        }

        private bool CanSetMicromarks()
        {
            return true;
        }

        /// <summary>
        /// Flips micromarks, rebuilds the toolbar so the toggle shows the new state, and redraws
        /// the preview, since printables read the flag through a delegate.
        /// </summary>
        private void SetMicromarks()
        {
            IsMicromarksEnabled = !IsMicromarksEnabled;
            MakeToolbar();
            ShowSelectedDoc();
        }

        private bool CanMicromarksSettings()
        {
            return true;
        }

        private void ShowMicromarksSettings()
        {
            var view = new MicromarksSettingsView();
            var viewModel = new MicromarksSettingsViewModel(_micromarksSettingsStore);
            view.DataContext = viewModel;
            _dialogService.ShowDialog(viewModel, DialogOptions.FixedSizeDialogOptions);
            // The preview is redrawn only when micromarks are on, since only then do the changed
            // settings affect it.
            if (IsMicromarksEnabled) ShowSelectedDoc();
        }

        /// <summary>
        /// Reloads every listed document by id, replacing the current rows with new ones.
        /// </summary>
        private void UpdateCurrentFiles()
        {
            UpdateDocumentList(BatchPrintCollection.Select(b => b.Doc.Object.Id).ToList());
        }

        /// <summary>
        /// Forces previews on until the next selection change and loads the selected row.
        /// </summary>
        private void ShowPrintPreview()
        {
            IsPreviewEnabled = true;
            if (SelectedDocument != null)
            {
                LoadDocument(SelectedDocument);
            }
        }

        private void TurnAutoShowingPreview()
        {
            IsAutoShowingPreviewEnabled = !IsAutoShowingPreviewEnabled;
        }

        private void InvalidateIsPreviewEnabled()
        {
            // Previews follow the auto-showing setting again; the SelectedDocuments setter calls
            // this on each change.
            IsPreviewEnabled = IsAutoShowingPreviewEnabled;
        }

        /// <summary>
        /// Decides whether the explorer selection can be attached. An object with children is
        /// accepted with no message, leaving its files to the recursive loader; otherwise the
        /// selection is accepted if any object's current file snapshot has an XPS- or PDF-like
        /// file. A message comes back only when nothing qualifies and some object's type has files.
        /// </summary>
        private Task<Tuple<bool, string>> CanAddObjects(IEnumerable<IObject> selectedObjects)
        {
            var list = selectedObjects as IList<IObject> ?? selectedObjects.ToList();
            if(list.Any(obj => obj.Children.Any()))
                return Task.FromResult(new Tuple<bool, string>(true, null));

            bool canAdd = list.Any(x => x.ActualFileSnapshot.Files.Any(file => file.Name.IsXpsOrPdfAlike()));
            bool noFilesInObj = !canAdd && list.Any(x => x.Type.HasFiles);

            return Task.FromResult(new Tuple<bool, string>(canAdd, noFilesInObj ? Resources.NoXpsFilesInChosenElements : null));
        }

        private void AddFiles()
        {
            var options = new DialogOptions(Resources.ProjectsExplorerTitle);

            var nodes = _dialogService.ShowObjectsExplorerDialog(x => CanAddObjects(x), Resources.AttachCommandCaption, options);
            if (nodes == null)
            {
                return;
            }

            // Appends the chosen objects to the list instead of replacing it.
            UpdateDocumentList(nodes.Select(node => (node as IObjectNodeViewModel)?.StorageItem.Id ?? default(Guid)).ToList(), false);
        }

        private bool CanAddFiles()
        {
            return IsNotWorking;
        }

        private bool CanRemove()
        {
            return SelectedDocuments != null && SelectedDocuments.Count != 0 && IsNotWorking;
        }

        private void RemoveFiles()
        {
            // The selection is copied into a list first, so the loop does not enumerate the
            // selection while rows leave the collection; each row's print model and ticket stream
            // are disposed before removal.
            foreach (var batch in SelectedDocuments.Cast<object>().Select(s => s as BatchPrintDisplayParam).ToList())
            {
                batch.PrintUserControlModel.StopTimer();
                batch.PrintUserControlModel?.Dispose();
                batch.PrintTicketXmlStream?.Dispose();
                BatchPrintCollection.Remove(batch);
            }
            RaiseContextMenuCanExecuteChanged();
            _progressUpdater.UpdateProgress(BatchPrintCollection.Count, BatchPrintCollection.Count(b => b.IsPrinted));
            // The remaining rows are renumbered from 1 after removal.
            UpdatePriorities();
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Refreshes the enabled state of commands whose checks read the selection or IsNotWorking.
        /// </summary>
        private void RaiseContextMenuCanExecuteChanged()
        {
            RemoveCommand.RaiseCanExecuteChanged();
            ResetStatusCommand.RaiseCanExecuteChanged();
            UpdateCommand.RaiseCanExecuteChanged();
            CancelDocPrintCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Numbers rows by position starting at 1; e.g. three rows get priorities 1, 2 and 3.
        /// </summary>
        private void UpdatePriorities()
        {
            var priority = 1;
            foreach (var batchPrintDisplayParam in this.BatchPrintCollection)
            {
                batchPrintDisplayParam.Priority = priority++;
            }
        }

        /// <summary>
        /// Turns downloaded documents into rows. With clearOldFiles the existing rows are disposed
        /// and removed first and the first row is selected; otherwise new rows are appended and the
        /// last row is selected. Priorities continue from the current count, e.g. two rows plus one
        /// new document give the new row priority 3.
        /// </summary>
        internal void RefreshViewSource(IEnumerable<IDocumentSource> printDocuments, bool clearOldFiles)
        {
            if (clearOldFiles)
            {
                ClearOldFiles();
            }

            var priority = BatchPrintCollection.Count + 1;
            foreach (var doc in printDocuments)
            {
                string title = "{" + doc.Object.Id + "}";
                title += doc.Object.Title;
                var priorityProvider = new PriorityProvider(priority);
                var xpsPrintable = new XpsPrintable(doc, _context, _dispatcher, () => _micromarksSettingsStore.Load(), () => IsMicromarksEnabled, () => priorityProvider.GetPriority()){
                    PrintTitle = title
                };
                var printUserControlModel = new BatchPrintUserControlModel(new PrintPreviewCreator(xpsPrintable),
                    new PrintSender(xpsPrintable, new SdkPrintHandler(_extentions), _dispatcher), this, _dispatcher, xpsPrintable.SupportsVectorPrinting, _stateNotifier);
                printUserControlModel.SetPrinters(PrinterList, false);
                var batch = new BatchPrintDisplayParam(doc, printUserControlModel, priorityProvider, _context.GetRepository());
                // Each row refreshes its display when its settings string changes and saves its
                // ticket when its active rule changes.
                batch.PrintUserControlModel.PrintSettings.UpdateSettingsString += (sender, args) => { batch.Refresh(); };
                batch.PrintUserControlModel.ActivePrintRuleChanged += (s, a) => batch.SavePrintTicket();
                BatchPrintCollection.Add(batch);
                priority++;
            }

            // A new view source with live sorting is created on each call and raised through
            // ViewSource.
            ViewSource = new CollectionViewSource { Source = BatchPrintCollection, IsLiveSortingRequested = true };

            if (SelectedDocuments != null)
            {
                // The bound selection list is edited in place rather than replaced through the
                // setter.
                SelectedDocuments.Clear();
                var firstDoc = clearOldFiles ? BatchPrintCollection.FirstOrDefault() : BatchPrintCollection.LastOrDefault();
                if (firstDoc != null)
                {
                    SelectedDocuments.Add(firstDoc);
                }
            }
            _progressUpdater.UpdateProgress(BatchPrintCollection.Count, BatchPrintCollection.Count(b => b.IsPrinted));
            // From here on, collection changes keep the progress counts and print state in step.
            BatchPrintCollection.CollectionChanged += BatchPrintCollectionOnCollectionChanged;
            SaveCommand.RaiseCanExecuteChanged();
            // Printing is enabled only while the list has rows.
            _stateNotifier.NotifyCanPrint(BatchPrintCollection.Any());
        }

        /// <summary>
        /// Disposes each row's print model and ticket stream before emptying the collection;
        /// Dispose and RefreshViewSource both use it.
        /// </summary>
        public void ClearOldFiles()
        {
            BatchPrintCollection.ForEach(b =>
            {
                b.PrintUserControlModel?.Dispose();
                b.PrintTicketXmlStream?.Dispose();
            });
            BatchPrintCollection.Clear();
        }

        private void BatchPrintCollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            _progressUpdater.UpdateProgress(BatchPrintCollection.Count(), BatchPrintCollection.Count(b => b.IsPrinted));
            _stateNotifier.NotifyCanPrint(BatchPrintCollection.Any());
        }

        /// <summary>
        /// Redraws the print preview of the single selected row when previews are enabled; with no
        /// row or several rows it does nothing. The redraw is queued on the UI thread.
        /// </summary>
        private void ShowSelectedDoc()
        {
            if (SelectedDocuments != null && SelectedDocuments.Count == 1 && IsPreviewEnabled)
            {
                _dialogService.OnUiThreadAsync(() =>
                {
                    var batch = (SelectedDocuments[0] as BatchPrintDisplayParam);
                    batch?.PrintUserControlModel.ShowPrintingDocAsync(_documentPreviewModel, false);
                });
            }
        }
    }
}
