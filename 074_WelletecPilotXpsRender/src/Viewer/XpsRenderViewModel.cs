/*
 * Drives one DocumentViewerEx. Show builds a DocumentViewerDataHolder for a context on a pool
 * thread; a continuation on the UI scheduler swaps it in, gives the viewer its text-only document
 * sequence, then loads annotations, signatures, graphic layer and barcode labels and raises the
 * loaded and shown events. Each load owns a cancellation source, so only the latest Show takes
 * effect, and holders of superseded loads are disposed. Update requests made before a document is
 * loaded collect in _updateMask and are dropped when the load finishes; once loaded, they are
 * applied at once. Graphic layer elements are kept in a list and drawn as adorners only on loaded
 * page views, and page-load handlers draw the rest later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using log4net;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;
using IMouseLeftClickListener = Welletec.Pilot.SDK.IMouseLeftClickListener;

namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// The document viewer's model: loads a document context into its DocumentViewerEx (through a
    /// DocumentViewerDataHolder in the chosen render mode), keeps zoom, adorner layers, the
    /// comparison area and panels, the progress shown over the document, the annotations and the
    /// graphic layer of the pages.
    /// </summary>
    public class XpsRenderViewModel : PropertyChangedBase, IXpsRenderViewModel, IPreviewModel, IXpsViewerSdk, IGraphicLayerDrawer
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(XpsRenderViewModel));

        /// <summary>
        /// Created once in the constructor and never replaced; its Dispatcher gives the UI
        /// scheduler every load continues on.
        /// </summary>
        private readonly DocumentViewerEx _viewer;
        private readonly IRenderHostApp _hostApp;
        /// <summary>
        /// Null when the preview is not comparable; RestartCompare then does nothing.
        /// </summary>
        private readonly ICompareExecutor _compareExecutor;
        private readonly IAccessChecker _accessChecker;
        private readonly IAnnotationProxy _annotationProxy;
        private readonly ISdkRenderCommandsExtender _sdkRenderCommandsExtender;
        private readonly AreaCompareDrawer _areaCompareDrawer;
        private readonly List<IMouseLeftClickListener> _leftClickListeners = new List<IMouseLeftClickListener>();
        /// <summary>
        /// At most one drawn adorner per element id, on whichever page view it was drawn.
        /// </summary>
        private readonly Dictionary<Guid, GraphicLayerElementAdorner> _graphicLayerAdorners = new Dictionary<Guid, GraphicLayerElementAdorner>();
        /// <summary>
        /// Every element of the shown document, drawn or not; a page view that loads later is drawn
        /// from this list.
        /// </summary>
        private readonly List<GraphicLayerElement> _graphicLayerElements = new List<GraphicLayerElement>();

        /// <summary>
        /// Holder of the shown document. It is disposed in ReleaseDocument before another is
        /// assigned, and is never set by a stale load.
        /// </summary>
        private DocumentViewerDataHolder _dataHolder;
        /// <summary>
        /// Belongs to the latest Show. It is cancelled by the next Show, by ShowPrintPreview and by
        /// Clear.
        /// </summary>
        private CancellationTokenSource _loadCancellation;
        /// <summary>
        /// Update flags asked for while no document is loaded; cleared when a load completes.
        /// </summary>
        private EUpdateFlag _updateMask;
        /// <summary>
        /// The last mode given to Show; reused by the overload without a mode, by reloads for
        /// UpdateDisplay and by page filtering.
        /// </summary>
        private RenderMode _renderMode = RenderMode.Regular;
        private IRotationSaver _rotationSaver;
        private IGraphicLayerFactory _graphicLayerFactory;
        private IGraphicLayerModifier _graphicLayerModifier;
        private IBarcodeLabelsFactory _barcodeLabelsFactory;
        /// <summary>
        /// Applied once after the next successful load, then set back to null.
        /// </summary>
        private ScrollPosition _presetScrollPosition;
        private NodePoint _nodeToShow;
        private NodeAdorner _nodeAdorner;
        /// <summary>
        /// Page filter passed to every new holder; null means all pages.
        /// </summary>
        private int[] _filteredPages;

        private IAnnotationViewModel _annotationViewModel;
        private ISignatureViewModel _signatureViewModel;
        private BackgroundProgress _backgroundProgress;
        private ICompareSettings _compareSettings;
        private string _blockingProgressText;
        /// <summary>
        /// Starts true, so the blocking progress covers the view until the first load hides it.
        /// </summary>
        private bool _isBlockingProgressVisible = true;
        private bool _isComparePanelVisible;
        private bool _isCompareInfoVisible;
        private bool _isComparing;
        private bool _isLoaded;
        private bool _isLoading;
        private bool _isErrorOccurred;
        private bool _isReadOnly;
        /// <summary>
        /// Starts true and is handed to every signature view model set later.
        /// </summary>
        private bool _isActual = true;
        private bool _isDocumentExplorerVisible = true;
        private bool _isTabControlExpanded;
        private int _selectedTabIndex;
        private int _foundDifferences;
        private string _highlightedSearchText;

        public event EventHandler OnDocumentLoaded;
        public event EventHandler OnPageViewLoaded;
        public event EventHandler OnDocumentShown;
        public event EventHandler<ZoomChangedDirectionWatcherEventArgs> OnZoomChangedDirectionWatcher;
        public event EventHandler<MenuOpenedEventArgs> OnMenuCreated;
        public event EventHandler<RectEventArgs> OnCompareRectChanged;
        public event EventHandler<RectEventArgs> OnCompareRectResizeCompleted;
        public event EventHandler<CompareByPagesEventArgs> OnComparablePagesChanged;
        public event EventHandler<DocumentRotatedEventArgs> DocumentRotatedEventHandler;
        public event EventHandler DocumentComparingStartedEventHandler;
        public event EventHandler DocumentIsSignedOrHasBarcode;
        public event EventHandler SavingChanges;
        /// <summary>
        /// Raised when the search highlights are closed from the viewer, so the search tab leaves
        /// its results.
        /// </summary>
        public event EventHandler SearchHighlightsCloseRequested;

        public XpsRenderViewModel(IRenderHostApp hostApp, ICompareExecutor compareExecutor, IAccessChecker accessChecker,
            IAnnotationProxy annotationProxy, ClientFeatures clientFeatures, ISdkRenderCommandsExtender sdkRenderCommandsExtender)
        {
            _hostApp = hostApp;
            _compareExecutor = compareExecutor;
            _accessChecker = accessChecker;
            _annotationProxy = annotationProxy;
            _sdkRenderCommandsExtender = sdkRenderCommandsExtender;
            ClientFeatures = clientFeatures;
            // Without a host app the type is Empty, which gives Preview mode.
            RenderType = hostApp?.AppType ?? XpsRenderType.Empty;
            // Only the two presentation render types give Presentation mode; every other type
            // previews.
            ViewMode = RenderType == XpsRenderType.PresentationMode || RenderType == XpsRenderType.SdkPresentationMode
                ? ViewMode.Presentation
                : ViewMode.Preview;
            IsRotationAllowed = true;
            IsFullScreenModeAllowed = true;

            _viewer = new DocumentViewerEx();
            // The viewer lives exactly as long as this model, so these handlers are never removed.
            _viewer.ZoomChanged += OnViewerZoomChanged;
            _viewer.PageChanged += OnViewerPageViewsChanged;
            _viewer.StrokeAdded += OnViewerStrokeAdded;
            _viewer.MouseDownChanged += OnViewerMouseDown;

            // The drawer's rectangle events are raised again with this model as sender, so
            // subscribers never see the drawer.
            _areaCompareDrawer = new AreaCompareDrawer(_viewer, this);
            _areaCompareDrawer.OnCompareRectChanged += (s, e) => OnCompareRectChanged?.Invoke(this, e);
            _areaCompareDrawer.OnCompareRectResizeCompleted += (s, e) => OnCompareRectResizeCompleted?.Invoke(this, e);

            CompareByPagesViewModel = new CompareByPagesViewModel();
            // Page comparison changes are passed on the same way, with this model as sender.
            CompareByPagesViewModel.OnComparablePagesChanged += (s, e) => OnComparablePagesChanged?.Invoke(this, e);

            ToolbarManager = new ToolbarManager();
        }

        #region Properties

        public IDocumentViewer DocumentViewer => _viewer;

        public ITilesManager TileManager => _dataHolder?.TilesManager;

        public ToolbarManager ToolbarManager { get; }

        public CompareByPagesViewModel CompareByPagesViewModel { get; }

        public DocumentContext Context { get; private set; }

        public ClientFeatures ClientFeatures { get; }

        public ViewMode ViewMode { get; }

        public XpsRenderType RenderType { get; }

        public IXpsViewerSdk XpsViewerSdk => this;

        public ScrollViewer ScrollViewer => _viewer.DocumentScrollViewer;

        public IDocumentPaginatorSource Document => _viewer.Document;

        public int PageCount => _viewer.PageCount;

        public int CurrentPageNumber => _viewer.ViewPageNumber;

        public int[] FilteredPages => _filteredPages;

        public bool IsFullScreenModeAllowed { get; set; }

        public bool IsRotationAllowed { get; set; }

        public BarcodeLabelContent BarcodeLabelsContent { get; private set; }

        public double Zoom
        {
            get => _viewer.Zoom;
            set => _viewer.Zoom = value;
        }

        public bool IsLoaded
        {
            get => _isLoaded;
            private set
            {
                _isLoaded = value;
                NotifyOfPropertyChange(nameof(IsLoaded));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        public bool IsErrorOccurred
        {
            get => _isErrorOccurred;
            private set
            {
                _isErrorOccurred = value;
                NotifyOfPropertyChange(nameof(IsErrorOccurred));
            }
        }

        public bool IsComparing
        {
            get => _isComparing;
            set
            {
                // Repeated assignments of the same value are ignored, so the started event fires
                // only on a false-to-true change. Setting true twice raises it once.
                if (_isComparing == value)
                    return;
                _isComparing = value;
                NotifyOfPropertyChange(nameof(IsComparing));
                if (value)
                    DocumentComparingStartedEventHandler?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                // Stored and pushed to the annotation handler and the signature view model. A
                // graphic layer adorner reads the flag only when it is created, so adorners
                // already drawn keep their edit state.
                _isReadOnly = value;
                if (_annotationViewModel?.AnnotationHandler != null)
                    _annotationViewModel.AnnotationHandler.IsReadOnly = value;
                _signatureViewModel?.SetIsReadOnly(value);
                NotifyOfPropertyChange(nameof(IsReadOnly));
            }
        }

        public bool IsActual
        {
            get => _isActual;
            set
            {
                _isActual = value;
                _signatureViewModel?.SetActual(value);
                NotifyOfPropertyChange(nameof(IsActual));
            }
        }

        public IAnnotationViewModel AnnotationViewModel
        {
            get => _annotationViewModel;
            set
            {
                // Assigning the same instance again is ignored, so it is not cleared and reloaded.
                if (ReferenceEquals(_annotationViewModel, value))
                    return;
                // The previous model is cleared before it is replaced, so its annotations leave
                // the viewer.
                _annotationViewModel?.Clear();
                _annotationViewModel = value;
                // The new model's handler takes the current read-only flag at once, not only on
                // the next IsReadOnly change.
                if (_annotationViewModel?.AnnotationHandler != null)
                    _annotationViewModel.AnnotationHandler.IsReadOnly = _isReadOnly;
                // A model set after the document is shown loads the shown document's annotations.
                if (_annotationViewModel != null && IsLoaded)
                    _annotationViewModel.Load(_viewer, _annotationViewModel.AnnotationProxy ?? _annotationProxy, Context);
                NotifyOfPropertyChange(nameof(AnnotationViewModel));
            }
        }

        public ISignatureViewModel SignatureViewModel
        {
            get => _signatureViewModel;
            set
            {
                // Each assignment hands the current read-only and actual flags to the new model;
                // the previous model is not cleared.
                _signatureViewModel = value;
                _signatureViewModel?.SetIsReadOnly(_isReadOnly);
                _signatureViewModel?.SetActual(_isActual);
                NotifyOfPropertyChange(nameof(SignatureViewModel));
            }
        }

        public BackgroundProgress BackgroundProgress
        {
            get => _backgroundProgress;
            set
            {
                _backgroundProgress = value;
                NotifyOfPropertyChange(nameof(BackgroundProgress));
            }
        }

        public string BlockingProgressText
        {
            get => _blockingProgressText;
            private set
            {
                _blockingProgressText = value;
                NotifyOfPropertyChange(nameof(BlockingProgressText));
            }
        }

        public bool IsBlockingProgressVisible
        {
            get => _isBlockingProgressVisible;
            private set
            {
                _isBlockingProgressVisible = value;
                NotifyOfPropertyChange(nameof(IsBlockingProgressVisible));
            }
        }

        public bool IsDocumentExplorerVisible
        {
            get => _isDocumentExplorerVisible;
            private set
            {
                _isDocumentExplorerVisible = value;
                NotifyOfPropertyChange(nameof(IsDocumentExplorerVisible));
            }
        }

        public ICompareSettings CompareSettingsPanelModel
        {
            get => _compareSettings;
            private set
            {
                _compareSettings = value;
                NotifyOfPropertyChange(nameof(CompareSettingsPanelModel));
            }
        }

        public bool IsComparePanelVisible
        {
            get => _isComparePanelVisible;
            private set
            {
                _isComparePanelVisible = value;
                NotifyOfPropertyChange(nameof(IsComparePanelVisible));
            }
        }

        public bool IsCompareInfoVisible
        {
            get => _isCompareInfoVisible;
            private set
            {
                _isCompareInfoVisible = value;
                NotifyOfPropertyChange(nameof(IsCompareInfoVisible));
            }
        }

        public int FoundDifferences
        {
            get => _foundDifferences;
            private set
            {
                _foundDifferences = value;
                NotifyOfPropertyChange(nameof(FoundDifferences));
            }
        }

        public string HighlightedSearchText
        {
            get => _highlightedSearchText;
            set
            {
                _highlightedSearchText = value;
                NotifyOfPropertyChange(nameof(HighlightedSearchText));
            }
        }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                _selectedTabIndex = value;
                NotifyOfPropertyChange(nameof(SelectedTabIndex));
            }
        }

        public bool IsTabControlExpanded
        {
            get => _isTabControlExpanded;
            private set
            {
                _isTabControlExpanded = value;
                NotifyOfPropertyChange(nameof(IsTabControlExpanded));
            }
        }

        public bool RequestTabControlExpansion
        {
            // Write-only alias that drives IsTabControlExpanded.
            set => IsTabControlExpanded = value;
        }

        public Rect CompareRect => _areaCompareDrawer.CompareRect;

        public int? CompareRectPage => _areaCompareDrawer.CompareRectPage;

        #endregion

        #region Showing a document

        public void Show(DocumentContext context, Action<Task> loadingCallback = null)
        {
            // Keeps the last used render mode; the first Show uses Regular.
            Show(context, _renderMode, loadingCallback);
        }

        /// <summary>
        /// Loads the context off the UI thread in the given mode (the full document, its text-only
        /// layer, or blank pages over the renderer's tiles) and shows it once loaded; a newer Show
        /// cancels an unfinished one. The callback gets the loading task.
        /// </summary>
        public void Show(DocumentContext context, RenderMode renderMode, Action<Task> loadingCallback = null)
        {
            // Stops an unfinished load; its continuation then sees the cancelled source and
            // disposes whatever it made.
            _loadCancellation?.Cancel();
            // The local copy is what the task and its continuation check. They keep testing their
            // own source even after a newer Show replaces the field.
            var cancellation = _loadCancellation = new CancellationTokenSource();
            _renderMode = renderMode;
            // Resetting the flags here makes IsNeedToReloadDocumentContext and CanPrint see a load
            // in progress at once.
            IsErrorOccurred = false;
            IsLoaded = false;
            IsLoading = true;
            ShowBlockingProgress(Properties.Resources.Loading);

            // Obtained before the pool task starts, because a UI TaskScheduler can only be created
            // on the dispatcher thread.
            var scheduler = GetUiScheduler();
            var task = Task.Run(() =>
            {
                // _filteredPages is read when the pool task runs, so a filter set before that
                // moment is already used.
                var holder = new DocumentViewerDataHolder(context, _filteredPages, DocumentUsageArea.Original);
                try
                {
                    switch (renderMode)
                    {
                        case RenderMode.Turbo:
                            holder.ProcessTurbo(cancellation, scheduler);
                            break;
                        case RenderMode.Optimized:
                            holder.OptimizeProcess(cancellation, scheduler);
                            break;
                        default:
                            holder.Process(cancellation, scheduler);
                            break;
                    }
                }
                catch
                {
                    // A holder that failed part-way is disposed before the exception faults the
                    // task; cancellation thrown by processing passes through here too.
                    holder.Dispose();
                    throw;
                }
                return holder;
            }, cancellation.Token);

            // CancellationToken.None lets the continuation always run on the UI scheduler, even
            // after a cancelled or failed task, so it can dispose the holder or report the error.
            var shown = task.ContinueWith(t => OnDocumentPrepared(t, context, renderMode, cancellation),
                CancellationToken.None, TaskContinuationOptions.None, scheduler);
            // The callback gets the continuation, which completes only after the document is shown
            // or the error is handled.
            loadingCallback?.Invoke(shown);
        }

        private TaskScheduler GetUiScheduler()
        {
            // On the dispatcher thread the current synchronization context is the UI one; from
            // elsewhere the scheduler is created synchronously inside the dispatcher.
            if (_viewer.Dispatcher.CheckAccess())
                return TaskScheduler.FromCurrentSynchronizationContext();
            return _viewer.Dispatcher.Invoke(TaskScheduler.FromCurrentSynchronizationContext);
        }

        private void OnDocumentPrepared(Task<DocumentViewerDataHolder> task, DocumentContext context, RenderMode renderMode, CancellationTokenSource cancellation)
        {
            // A superseded load leaves IsLoading and the progress untouched, since the newer load
            // owns them. A holder it did finish is disposed so nothing leaks.
            if (task.IsCanceled || cancellation.IsCancellationRequested)
            {
                if (task.Status == TaskStatus.RanToCompletion)
                    task.Result.Dispose();
                return;
            }

            IsLoading = false;
            // On failure the previous holder and Context stay as they were, while IsLoaded stays
            // false from Show, so reloading is still reported as needed.
            if (task.IsFaulted)
            {
                Logger.Error("The document could not be shown", task.Exception);
                IsErrorOccurred = true;
                HideBlockingProgress();
                ShowErrorMessage();
                return;
            }

            // The old document is released only now, so it stays visible for the whole time the
            // new one loads.
            ReleaseDocument();
            _dataHolder = task.Result;
            Context = context;
            // The viewer gets the context and tiles manager before its Document, which it then
            // pages with them.
            _viewer.Init(context, _dataHolder.TilesManager);
            _viewer.RenderMode = renderMode;
            _viewer.Document = _dataHolder.TextOnlyFixedDocumentSequence;
            IsLoaded = true;
            HideBlockingProgress();
            // PageCount and Document are computed from the viewer, so their change is raised by
            // hand.
            NotifyOfPropertyChange(nameof(PageCount));
            NotifyOfPropertyChange(nameof(Document));

            // A proxy of the annotation model's own wins over the one given to this model.
            _annotationViewModel?.Load(_viewer, _annotationViewModel.AnnotationProxy ?? _annotationProxy, context);
            _signatureViewModel?.ReadAndCheckSignatures();
            LoadGraphicLayer();
            LoadBarcodeLabels();
            // What was asked for while the document was loading is done by the load itself.
            _updateMask = EUpdateFlag.UpdateNone;

            // Listeners such as the print command run before the scroll position and node are
            // applied.
            OnDocumentLoaded?.Invoke(this, EventArgs.Empty);
            if (_presetScrollPosition != null)
            {
                // The preset position is used once and then forgotten, so a later reload keeps the
                // user's scrolling.
                ApplyScrollPosition(_presetScrollPosition);
                _presetScrollPosition = null;
            }
            // The node runs after the preset scroll, so its page and position win when both are
            // set.
            ShowNode();
            OnDocumentShown?.Invoke(this, EventArgs.Empty);
        }

        public void ShowPrintPreview(List<FixedPage> visuals, DocumentContext context)
        {
            // An unfinished load is cancelled so it cannot replace the preview when it completes.
            _loadCancellation?.Cancel();
            ReleaseDocument();
            // An empty holder filled with the given pages. The viewer gets no tiles manager, and
            // annotations, signatures and graphic layer are not loaded.
            _dataHolder = new DocumentViewerDataHolder();
            _dataHolder.SetPreview(visuals);
            Context = context;
            _viewer.Init(context, null);
            _viewer.Document = _dataHolder.TextOnlyFixedDocumentSequence;
            IsLoading = false;
            IsLoaded = true;
            HideBlockingProgress();
            OnDocumentLoaded?.Invoke(this, EventArgs.Empty);
            OnDocumentShown?.Invoke(this, EventArgs.Empty);
        }

        public void ShowErrorMessage()
        {
            // The note's dismiss action sets BackgroundProgress to null, which removes the note
            // itself.
            BackgroundProgress = BackgroundProgress.Note(VisualElements.Properties.Resources.RenderingError, () => BackgroundProgress = null);
        }

        /// <summary>
        /// The shown context must be read again when it failed to load or its display was asked to
        /// be updated.
        /// </summary>
        public bool IsNeedToReloadDocumentContext()
        {
            // For example, with a context loaded and a mask of UpdateSignatures only, this is
            // false. Adding UpdateDisplay while the document is unloaded makes it true.
            return Context == null || IsErrorOccurred || (_updateMask & EUpdateFlag.UpdateDisplay) != 0;
        }

        /// <summary>
        /// Adds to the pending updates; once the document is shown they are done at once and
        /// cleared, else the load does them.
        /// </summary>
        public void AddUpdateMask(EUpdateFlag mask)
        {
            // Flags asked for before a load completes are only stored; OnDocumentPrepared then
            // clears them, since that load did all of it.
            _updateMask |= mask;
            if (!IsLoaded)
                return;

            var pending = _updateMask;
            // Cleared before acting, so flags added during the reload started below are kept for
            // it.
            _updateMask = EUpdateFlag.UpdateNone;
            // A display update reloads the whole document, which also reloads annotations,
            // signatures, graphic layer and labels, so the other flags are skipped. For example,
            // UpdateDisplay|UpdateSignatures only reloads.
            if ((pending & EUpdateFlag.UpdateDisplay) != 0)
            {
                Show(Context, _renderMode);
                return;
            }
            // Otherwise each flag runs its part. For example, UpdateAnnotations|UpdateGraphicLayer
            // updates annotations and redraws the graphic layer.
            if ((pending & (EUpdateFlag.UpdateAnnotations | EUpdateFlag.UpdateAnnotaionChat)) != 0)
                _annotationViewModel?.UpdateAnnotations();
            if ((pending & EUpdateFlag.UpdateSignatures) != 0)
                _signatureViewModel?.ReadAndCheckSignatures();
            if ((pending & EUpdateFlag.UpdateGraphicLayer) != 0)
                LoadGraphicLayer();
            if ((pending & (EUpdateFlag.UpdateBarcode | EUpdateFlag.UpdateTextLabels)) != 0)
                LoadBarcodeLabels();
        }

        public void SetFactories(ISignatureFactory signatureFactory, IAnnotationFactory annotationFactory, IBarcodeLabelsFactory barcodeLabelsFactory, IGraphicLayerFactory graphicLayerFactory, string printTitle)
        {
            _graphicLayerFactory = graphicLayerFactory;
            // The modifier saves edited elements; SetModifier can replace it later.
            _graphicLayerModifier = graphicLayerFactory?.GetModifier();
            _barcodeLabelsFactory = barcodeLabelsFactory;
            PrintTitle = printTitle;
        }

        public string PrintTitle { get; private set; }

        public void SetRotationSaver(IRotationSaver rotationSaver)
        {
            _rotationSaver = rotationSaver;
        }

        public void Clear(bool isClose = false)
        {
            // The load is cancelled first, so no continuation shows a document after the clear.
            _loadCancellation?.Cancel();
            _annotationViewModel?.Clear();
            _signatureViewModel?.Clear();
            // Graphic adorners are taken off their layers while the page views still exist, before
            // the document is released.
            RemoveGraphicLayerElements();
            _areaCompareDrawer.RemoveCompareAdorners();
            ReleaseDocument();
            _viewer.Clear();
            Context = null;
            IsLoaded = false;
            IsLoading = false;
            BackgroundProgress = null;
            // The compare drawer is disposed only on close; a plain clear keeps it for the next
            // document.
            if (isClose)
                _areaCompareDrawer.Dispose();
        }

        private void ReleaseDocument()
        {
            // Removes the node outline, empties the map of drawn graphic adorners and disposes the
            // holder of the shown document.
            RemoveNode();
            _graphicLayerAdorners.Clear();
            _dataHolder?.Dispose();
            _dataHolder = null;
        }

        #endregion

        #region Progress and panels

        public void ShowBlockingProgress(string messgae)
        {
            // The text is set before the progress shows, so it never appears with the previous
            // text.
            BlockingProgressText = messgae;
            IsBlockingProgressVisible = true;
        }

        public void HideBlockingProgress()
        {
            IsBlockingProgressVisible = false;
        }

        public void HideDocumentExplorer()
        {
            IsDocumentExplorerVisible = false;
        }

        public void ResetNavigation()
        {
            _viewer.GoToPage(1);
        }

        public void ShowCompareSettingsPanel(ICompareSettings settings, int foundDifference)
        {
            CompareSettingsPanelModel = settings;
            FoundDifferences = foundDifference;
            IsComparePanelVisible = true;
            IsCompareInfoVisible = true;
        }

        public void HideCompareInfo()
        {
            IsCompareInfoVisible = false;
        }

        public void HideComparePanel()
        {
            // Also shows the document explorer again, undoing HideDocumentExplorer.
            IsComparePanelVisible = false;
            IsCompareInfoVisible = false;
            CompareByPagesViewModel.HideToolBar();
            CompareByPagesViewModel.HideInactiveToolBar();
            IsDocumentExplorerVisible = true;
        }

        public void ShowEmptyToolBar()
        {
            CompareByPagesViewModel.ShowInactiveToolBar();
        }

        public void SetTextForEmptyToolBar(string leftRangeText, string rightRangeText)
        {
            CompareByPagesViewModel.SetTextForEmptyToolbar(leftRangeText, rightRangeText);
        }

        public void SetCompareMaxPages(int leftMaxPage, int rightMaxPage)
        {
            CompareByPagesViewModel.SetMaxPages(leftMaxPage, rightMaxPage);
        }

        public void ShowCompareByPagesToolBar()
        {
            CompareByPagesViewModel.HideInactiveToolBar();
            CompareByPagesViewModel.ShowToolBar();
        }

        public void HideCompareByPagesToolBar()
        {
            CompareByPagesViewModel.HideToolBar();
        }

        /// <summary>
        /// Shows only the given pages (numbered from 1; null for all): the document is loaded again
        /// with them.
        /// </summary>
        public void ProcessFilterPagesChanged(int[] filteredPages)
        {
            // For example, [1, 3] reloads the shown context with just those pages. Before any
            // context is shown, the filter is only kept for the next Show.
            _filteredPages = filteredPages;
            if (Context != null)
                Show(Context, _renderMode);
        }

        public void RestartCompare()
        {
            _compareExecutor?.RestartCompare();
        }

        public void PreventChangesLost(Action bringIntoView = null)
        {
            _annotationViewModel?.PreventChangesLost(bringIntoView);
        }

        public void OnSavingChanges()
        {
            SavingChanges?.Invoke(this, EventArgs.Empty);
        }

        public void OnWindowsLocationChanged()
        {
            _annotationViewModel?.OnWindowsLocationChanged();
        }

        public void AddTab(object tabItem)
        {
            Tabs.Add(tabItem);
        }

        public System.Collections.ObjectModel.ObservableCollection<object> Tabs { get; } = new System.Collections.ObjectModel.ObservableCollection<object>();

        public void LoadSettings()
        {
            // Only compare settings that support serialization are restored, and only when a
            // current serializer exists.
            if (_compareSettings is ISupportSettingsSerialization settings)
                SettingsSerializer.Current?.Restore(settings);
        }

        public void SaveSettings()
        {
            if (_compareSettings is ISupportSettingsSerialization settings)
                SettingsSerializer.Current?.Save(settings);
        }

        public void GoToBookmark()
        {
            // Shows the stored node again, scrolling back to it and redrawing its outline.
            ShowNode();
        }

        /// <summary>
        /// The annotations are filtered by the search string through their handler; the caption
        /// names the filter for the SDK's caller only.
        /// </summary>
        public void SetAnnotationsFilter(string caption, string searchString)
        {
            _annotationViewModel?.AnnotationHandler?.SetAnnotationsFilter(searchString);
        }

        #endregion

        #region Zoom and scrolling

        public void IncreaseZoom() => _viewer.IncreaseZoom();

        public void DecreaseZoom() => _viewer.DecreaseZoom();

        public void ZoomIn() => IncreaseZoom();

        public void ZoomOut() => DecreaseZoom();

        public void ZoomToFit(int pageNumber) => _viewer.ZoomFit(pageNumber);

        public void ZoomToElement(Guid id, double scale = 1)
        {
            // A drawn graphic element id is tried first; any other id is given to the annotation
            // model to select.
            if (_graphicLayerAdorners.TryGetValue(id, out var graphicElement))
            {
                _viewer.ZoomToGraphicElement(graphicElement);
                // After the fit, a scale of 2 doubles the zoom; a scale of 1, 0 or less leaves the
                // fit as it is.
                if (scale > 0 && Math.Abs(scale - 1) > double.Epsilon)
                    _viewer.Zoom *= scale;
                return;
            }
            _annotationViewModel?.SelectAnnotationById(id);
        }

        private void OnViewerZoomChanged(object sender, RoutedEventArgs e)
        {
            NotifyOfPropertyChange(nameof(Zoom));
            // Subscribers get the zoom the viewer already has.
            OnZoomChangedDirectionWatcher?.Invoke(this, new ZoomChangedDirectionWatcherEventArgs(_viewer.Zoom));
        }

        /// <summary>
        /// Keeps a scroll position to be applied once the next document is shown.
        /// </summary>
        public void PresetScrollPosition(ScrollPosition scrollPosition)
        {
            _presetScrollPosition = scrollPosition;
        }

        public void ApplyScrollPosition(ScrollPosition scrollPosition)
        {
            if (scrollPosition == null)
                return;
            // A saved view state wins; then scale and offsets are ignored.
            if (scrollPosition.ViewState != null)
            {
                _viewer.RestoreViewState(scrollPosition.ViewState);
                return;
            }
            // A scale of 0 or less keeps the current zoom. The zoom is set before the offsets, so
            // they apply to the content at its new scale.
            if (scrollPosition.Scale > 0)
                _viewer.Zoom = scrollPosition.Scale;
            _viewer.DocumentScrollViewer?.ScrollToHorizontalOffset(scrollPosition.Position.X);
            _viewer.DocumentScrollViewer?.ScrollToVerticalOffset(scrollPosition.Position.Y);
        }

        /// <summary>
        /// Outlines the marked area of the first page and brings it into view (now when shown, else once
        /// loaded).
        /// </summary>
        public void SetNodeToShow(NodePoint nodePoint)
        {
            // The node is kept, so a later load or GoToBookmark shows it again.
            _nodeToShow = nodePoint;
            if (IsLoaded)
                ShowNode();
        }

        private void ShowNode()
        {
            RemoveNode();
            // The previous outline is always removed; with no node, or an empty document, nothing
            // new is drawn.
            if (_nodeToShow == null || PageCount == 0)
                return;
            // A marked area belongs to the first page, as the draft search preview shows it.
            const int pageIndex = 0;
            // Page views are numbered from 0, so index 0 is the first page for both the scroll and
            // the page view lookup.
            _viewer.GoToPageAndScroll(pageIndex, _nodeToShow.X, _nodeToShow.Y);
            var pageView = GetPageView(pageIndex);
            // If the first page view is not realized, or has no adorner layer, the page is still
            // scrolled to but no outline is drawn.
            var layer = pageView == null ? null : AdornerLayer.GetAdornerLayer(pageView);
            if (layer == null)
                return;
            _nodeAdorner = new NodeAdorner(pageView, _nodeToShow);
            layer.Add(_nodeAdorner);
        }

        private void RemoveNode()
        {
            if (_nodeAdorner == null)
                return;
            // The outline is removed from the layer above the element it adorns, found fresh in
            // case that layer changed.
            AdornerLayer.GetAdornerLayer(_nodeAdorner.AdornedElement)?.Remove(_nodeAdorner);
            _nodeAdorner = null;
        }

        #endregion

        #region Pages and adorner layers

        public AdornerLayer GetAdornerLayer(AdornerLayerType type)
        {
            switch (type)
            {
                case AdornerLayerType.HorizontalScrollbar:
                    var horizontal = _viewer.GetHorizontalScrollBar();
                    return horizontal == null ? null : AdornerLayer.GetAdornerLayer(horizontal);
                case AdornerLayerType.VerticalScrollbar:
                    var vertical = _viewer.GetVerticalScrollBar();
                    return vertical == null ? null : AdornerLayer.GetAdornerLayer(vertical);
                default:
                    // The default layer is the first realized page's. Without one it falls back to
                    // the scroll viewer content's layer, or null when that content is not a
                    // Visual.
                    var pageView = GetFirstPageView();
                    if (pageView != null)
                        return AdornerLayer.GetAdornerLayer(pageView);
                    return _viewer.DocumentScrollViewer?.Content is Visual content ? AdornerLayer.GetAdornerLayer(content) : null;
            }
        }

        public void AddAdornerToLayer(AdornerLayerType type, Adorner adorner)
        {
            GetAdornerLayer(type)?.Add(adorner);
        }

        public void RemoveAdornerFromLayer(Adorner adorner, AdornerLayerType type)
        {
            if (adorner == null)
                return;
            // The adorner stands in the layer above its own element, which may be another page's.
            var layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement) ?? GetAdornerLayer(type);
            layer?.Remove(adorner);
        }

        public DocumentPageView GetFirstPageView()
        {
            // The first realized page view, which is not always page 0 of the document.
            return _viewer.PageViews.FirstOrDefault();
        }

        public DocumentPageView GetPageView(int pageNumber)
        {
            // DocumentPageView.PageNumber is zero-based; null when that page has no realized view.
            return _viewer.PageViews.FirstOrDefault(p => p.PageNumber == pageNumber);
        }

        public IEnumerable<DocumentPageView> GetVisiblePages()
        {
            // Pages the viewer has only as placeholders (DocumentPage.Missing) are left out.
            return _viewer.PageViews.Where(p => p.IsVisible && p.DocumentPage != DocumentPage.Missing);
        }

        public double GetPageWidth(int pageNumber)
        {
            return GetPageSize(pageNumber).Width;
        }

        public double GetPageHeight(int pageNumber)
        {
            return GetPageSize(pageNumber).Height;
        }

        private Size GetPageSize(int pageNumber)
        {
            var paginator = _viewer.Document?.DocumentPaginator;
            // Zero-based. Out of range, or with no document, it gives Size.Empty, whose width and
            // height are negative infinity.
            if (paginator == null || pageNumber < 0 || pageNumber >= paginator.PageCount)
                return Size.Empty;
            return paginator.GetPage(pageNumber).Size;
        }

        private void OnViewerPageViewsChanged(object sender, EventArgs e)
        {
            foreach (var pageView in _viewer.PageViews)
            {
                // The handler is removed first, so a page view is never subscribed twice however
                // often pages change.
                pageView.Loaded -= OnPageViewLoadedHandler;
                // Loaded views are drawn now; the rest are drawn by the handler once they load.
                if (pageView.IsLoaded)
                    DrawPageGraphicLayer(pageView);
                else
                    pageView.Loaded += OnPageViewLoadedHandler;
            }
        }

        private void OnPageViewLoadedHandler(object sender, RoutedEventArgs e)
        {
            var pageView = (DocumentPageView)sender;
            // One-shot: the handler unsubscribes before drawing, so a view that loads again is
            // drawn on the next page change.
            pageView.Loaded -= OnPageViewLoadedHandler;
            DrawPageGraphicLayer(pageView);
            // The page view itself is the sender.
            OnPageViewLoaded?.Invoke(pageView, EventArgs.Empty);
        }

        private void OnViewerStrokeAdded(object sender, AddedPathEventArgs e)
        {
            _annotationViewModel?.RedPencilStrokeAdded(sender, e);
        }

        private void OnViewerMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the left button reaches the annotation model; other buttons are ignored.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                _annotationViewModel?.OnLeftMouseUp();
        }

        #endregion

        #region Comparison area

        public void AddOrChangeCompareRect(Rect rect, int? pageIndex)
        {
            _areaCompareDrawer.AddOrChangeCompareRect(rect, pageIndex);
        }

        public void RemoveCompareRects()
        {
            _areaCompareDrawer.RemoveCompareAdorners();
        }

        public void SetCompareRectGhost(ImageSource ghost)
        {
            _areaCompareDrawer.SetGhost(ghost);
        }

        public void SetCompareRectOffset(Vector? offset)
        {
            _areaCompareDrawer.SetOffset(offset);
        }

        public void SetCompareRectSnap(Rect? snap)
        {
            _areaCompareDrawer.SetSnap(snap);
        }

        #endregion

        #region Graphic layer, barcode and labels

        private void LoadGraphicLayer()
        {
            // The old elements are removed even when nothing new can load. Without an importer or
            // a context, the layer stays empty.
            RemoveGraphicLayerElements();
            var importer = _graphicLayerFactory?.GetImporter();
            if (importer == null || Context == null)
                return;
            var loaded = importer.Load();
            // A failed read is logged and leaves the layer empty.
            if (loaded?.Exception != null)
            {
                Logger.Error("The graphic layer could not be read", loaded.Exception);
                return;
            }
            if (loaded?.GraphicLayerElements != null)
                DrawGraphicLayerElements(loaded.GraphicLayerElements);
        }

        private void LoadBarcodeLabels()
        {
            var importer = _barcodeLabelsFactory?.GetImporter();
            if (importer == null || Context == null)
                return;
            var loaded = importer.Load();
            // A missing or failed result keeps the content already there.
            if (loaded == null || loaded.Exception != null)
                return;
            BarcodeLabelsContent = new BarcodeLabelContent(loaded.TextLabels, loaded.Barcode, loaded.Values, loaded.Attributes);
            NotifyOfPropertyChange(nameof(BarcodeLabelsContent));
            // The event fires only when the loaded content has something; empty labels raise
            // nothing.
            if (BarcodeLabelsContent.HasContent)
                DocumentIsSignedOrHasBarcode?.Invoke(this, EventArgs.Empty);
        }

        public void SetTextLabels(TextLabelList list)
        {
            // Replaces only the labels and keeps the barcode already shown; they are saved through
            // the factory's modifier when there is one.
            var barcode = BarcodeLabelsContent?.BarcodeDescription;
            BarcodeLabelsContent = new BarcodeLabelContent(list, barcode);
            _barcodeLabelsFactory?.GetModifier()?.SaveLabels(list);
            NotifyOfPropertyChange(nameof(BarcodeLabelsContent));
        }

        public void SetBarcode(string text)
        {
            // Replaces only the barcode and keeps the labels; it is saved the same way as labels.
            var labels = BarcodeLabelsContent?.TextLabelsDescription;
            BarcodeLabelsContent = new BarcodeLabelContent(labels, text);
            _barcodeLabelsFactory?.GetModifier()?.SaveBarcode(text);
            NotifyOfPropertyChange(nameof(BarcodeLabelsContent));
        }

        public void DrawGraphicLayerElements(IList<GraphicLayerElement> graphicLayerElements)
        {
            // Each element goes through DrawGraphicLayerElement, so duplicate ids leave only the
            // last.
            foreach (var element in graphicLayerElements)
                DrawGraphicLayerElement(element);
        }

        /// <summary>
        /// Keeps the element (a later one of the same id replaces it) and draws it over its page
        /// when that page is shown; other pages get theirs as they load.
        /// </summary>
        public void DrawGraphicLayerElement(GraphicLayerElement graphicLayerElement)
        {
            // For example, drawing an element whose id is already present removes the old element
            // and its adorner first, so the list and map keep one entry per id.
            RemoveGraphicLayerElement(graphicLayerElement);
            _graphicLayerElements.Add(graphicLayerElement);
            var pageView = GetPageView(graphicLayerElement.PageNumber);
            // Pages not loaded get the element when their view loads, through
            // OnViewerPageViewsChanged.
            if (pageView != null && pageView.IsLoaded)
                AddGraphicLayerAdorner(pageView, graphicLayerElement);
        }

        public void SetModifier(IGraphicLayerModifier graphicLayerModifier, bool isActual)
        {
            _graphicLayerModifier = graphicLayerModifier;
            // Goes through the IsActual property, so the signature view model gets the flag too.
            IsActual = isActual;
        }

        public void RemoveGraphicLayerElements()
        {
            // Every drawn adorner leaves its own page's layer before both the map and the element
            // list are emptied.
            foreach (var adorner in _graphicLayerAdorners.Values.ToList())
                RemoveAdornerFromLayer(adorner, AdornerLayerType.Document);
            _graphicLayerAdorners.Clear();
            _graphicLayerElements.Clear();
        }

        public void RemoveGraphicLayerElement(GraphicLayerElement graphicLayerElement)
        {
            // Removes the element by id, whether drawn or only waiting for its page.
            _graphicLayerElements.RemoveAll(e => e.ElementId == graphicLayerElement.ElementId);
            if (_graphicLayerAdorners.TryGetValue(graphicLayerElement.ElementId, out var adorner))
            {
                RemoveAdornerFromLayer(adorner, AdornerLayerType.Document);
                _graphicLayerAdorners.Remove(graphicLayerElement.ElementId);
            }
        }

        /// <summary>
        /// The graphic layer elements of the shown document, drawn or waiting for their page.
        /// </summary>
        public IReadOnlyList<GraphicLayerElement> GraphicLayerElements => _graphicLayerElements;

        public GraphicLayerElementAdorner GetGraphicLayerElementAdorner(Guid elementId)
        {
            return _graphicLayerAdorners.TryGetValue(elementId, out var adorner) ? adorner : null;
        }

        private void DrawPageGraphicLayer(DocumentPageView pageView)
        {
            // A copy of the page's elements, since drawing works against the same collections.
            foreach (var element in _graphicLayerElements.Where(e => e.PageNumber == pageView.PageNumber).ToList())
            {
                // An element already drawn on this very page view is skipped. One drawn on an
                // older view of the same page is drawn again here.
                if (_graphicLayerAdorners.TryGetValue(element.ElementId, out var drawn) && ReferenceEquals(drawn.AdornedElement, pageView))
                    continue;
                AddGraphicLayerAdorner(pageView, element);
            }
        }

        private void AddGraphicLayerAdorner(DocumentPageView pageView, GraphicLayerElement element)
        {
            var layer = AdornerLayer.GetAdornerLayer(pageView);
            // With no layer, the element is neither drawn nor recorded, so a later page change
            // tries again.
            if (layer == null)
                return;
            // A previous adorner of the same id is taken off its own page's layer before the new
            // one replaces it in the map.
            if (_graphicLayerAdorners.TryGetValue(element.ElementId, out var old))
                AdornerLayer.GetAdornerLayer(old.AdornedElement)?.Remove(old);
            // Editable only when not read-only, with a modifier, and with an access checker that
            // allows editing. A missing checker means not editable.
            var canEdit = !_isReadOnly && _graphicLayerModifier != null && (_accessChecker?.CanEdit() ?? false);
            var adorner = new GraphicLayerElementAdorner(pageView, element, _sdkRenderCommandsExtender, canEdit, this);
            // An edit is saved through whatever modifier is current when the change happens, or
            // not at all if there is none then.
            adorner.OnGraphicLayerElementChanged += (s, e) => _graphicLayerModifier?.SaveGraphicLayerElement(e.GraphicLayerElement);
            _graphicLayerAdorners[element.ElementId] = adorner;
            layer.Add(adorner);
        }

        public void SetGraphicLayerElementsVisibility(IList<Guid> elementIds, bool hidden)
        {
            foreach (var id in elementIds)
            {
                if (_graphicLayerAdorners.TryGetValue(id, out var adorner))
                    adorner.Visibility = hidden ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        #endregion

        #region SDK mouse listeners

        public void SubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
        {
            // Null and duplicate listeners are ignored, so each listener is held at most once.
            if (leftMouseClickListener != null && !_leftClickListeners.Contains(leftMouseClickListener))
                _leftClickListeners.Add(leftMouseClickListener);
        }

        public void UnsubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener)
        {
            // Removing a listener that is not held changes nothing.
            _leftClickListeners.Remove(leftMouseClickListener);
        }

        #endregion
    }
}
