/*
 * Extends the WPF DocumentViewer with tiled page rendering, markup drawing modes, touch and
 * middle-button navigation, and zooming around the mouse position. When page views change, the
 * scroll position moves or a page finishes loading, the FixedPage of each visible DocumentPageView
 * gets a VisualBrush background holding CanvasControl tiles; the tiles are created once and
 * afterwards only told the new visible region and scale. Zoom changes pass through
 * OnPropertyChanged, which brings the internal page zoom of the page views in line by reflection
 * and queues a check for pages laid out at the wrong size. Editing modes are boolean dependency
 * properties switched through OnStatesChanged, which turns the others off, and each loaded page
 * gets a PageAdorner bound to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using log4net;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.XpsViewer;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Interfaces;
using Welletec.Pilot.XpsRender.Converters;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.PdfStamps;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;
using CanvasControl = Welletec.Pilot.XpsRender.TileRender.CanvasControl;
using InlineObjectCard = Welletec.Pilot.XpsRender.Annotations.InlineObjectCard;
using BooleanToVisibilityConverter = System.Windows.Controls.BooleanToVisibilityConverter;

namespace Welletec.Pilot.XpsRender.Viewer;

/// <summary>
/// OnApplyTemplate places a PageSizeControl into this part; a template without it skips the
/// page-size display and the versions combobox lookup, because the method returns before reaching
/// them.
/// </summary>
[TemplatePart(Name = "PART_PageSize", Type = typeof(ContentControl))]
public class DocumentViewerEx : DocumentViewer, IDocumentViewer
{
    /// <summary>
    /// Raised after zoom operations performed by this class, such as the intercepted zoom command,
    /// the fit methods and RestoreViewState. The constructor subscribes UpdateScaleTransform to it,
    /// so ScaleTransform follows these changes.
    /// </summary>
    public static readonly RoutedEvent ZoomChangedEvent = EventManager.RegisterRoutedEvent(
        "ZoomChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DocumentViewerEx));

    /// <summary>
    /// Drives the Visibility of the PageBorderAdorner through a BooleanToVisibilityConverter, so
    /// the border added on a right click is hidden until this is true.
    /// </summary>
    public static readonly DependencyProperty IsPageBorderRequiredProperty = DependencyProperty.Register(
        nameof(IsPageBorderRequired), typeof(bool), typeof(DocumentViewerEx),
        new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Holds the inverse of the current zoom factor, recomputed by UpdateScaleTransform; for
    /// example Zoom 200 gives a 0.5 scale.
    /// </summary>
    public static readonly DependencyProperty ScaleTransformProperty = DependencyProperty.Register(
        nameof(ScaleTransform), typeof(ScaleTransform), typeof(DocumentViewerEx));

    /// <summary>
    /// Bound into every PageAdorner; the Line markup type sets None and the Arrow type sets
    /// RightArrow, which is also the default.
    /// </summary>
    public static readonly DependencyProperty LineEndingsProperty = DependencyProperty.Register(
        nameof(LineEndings), typeof(LineEndingType), typeof(DocumentViewerEx), new FrameworkPropertyMetadata(LineEndingType.RightArrow));

    /// <summary>
    /// Selects which figure the PageAdorners draw; pencil, line and figure modes set it when they
    /// are enabled through their CLR setters.
    /// </summary>
    public static readonly DependencyProperty DrawingModeProperty = DependencyProperty.Register(
        nameof(DrawingMode), typeof(GeometryKind), typeof(DocumentViewerEx),
        new FrameworkPropertyMetadata(default(GeometryKind)));

    /// <summary>
    /// Bound to every PageAdorner; enabling most modes through their CLR setters resets it to red.
    /// </summary>
    public static readonly DependencyProperty MarkupStrokeColorProperty =
        DependencyProperty.Register("MarkupStrokeColor", typeof(Color),
            typeof(DocumentViewerEx), new PropertyMetadata(new Color()));

    /// <summary>
    /// Selecting a markup type switches the matching editing mode on through MarkupTypeChanged;
    /// null switches every mode off.
    /// </summary>
    public static readonly DependencyProperty MarkupTypeProperty = DependencyProperty.Register(
        nameof(MarkupType), typeof(InlineObjectCard.MarkupCommandType?), typeof(DocumentViewerEx),
        new FrameworkPropertyMetadata(null, MarkupTypeChanged));

    /// <summary>
    /// Bound into every PageAdorner as the stroke width; nothing in this class changes it from the
    /// default 0.
    /// </summary>
    public static readonly DependencyProperty MarkupStrokeThicknessProperty =
        DependencyProperty.Register("MarkupStrokeThickness", typeof(int),
            typeof(DocumentViewerEx), new PropertyMetadata(0));

    /// <summary>
    /// A page has to stay blank for this long before a PageLoadingAdorner is shown, so pages whose
    /// tiles arrive quickly never flash an indicator.
    /// </summary>
    private static readonly TimeSpan PAGE_LOADING_DELAY = TimeSpan.FromMilliseconds(400);

    /// <summary>
    /// Resolved once by reflection; when the field is not found this is null and
    /// ReleaseStuckPageViews does nothing.
    /// </summary>
    private static readonly System.Reflection.FieldInfo SuspendLayoutField =
        typeof(DocumentPageView).GetField("_suspendLayout", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    /// <summary>
    /// Read to compare a page view's own zoom with the viewer's zoom; ApplyZoomToPageViews and
    /// ReleaseStuckPageViews do nothing when it is null.
    /// </summary>
    private static readonly System.Reflection.FieldInfo PageZoomField =
        typeof(DocumentPageView).GetField("_pageZoom", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    /// <summary>
    /// Invoked by reflection to push the viewer's zoom factor into a page view whose internal zoom
    /// has fallen behind.
    /// </summary>
    private static readonly System.Reflection.MethodInfo SetPageZoomMethod =
        typeof(DocumentPageView).GetMethod("SetPageZoom", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    /// <summary>
    /// Storage for the public events of this class; the add and remove accessors below go through
    /// these holders and the class raises the events with Raise.
    /// </summary>
    private readonly FastSmartWeakEventThreadSafe<EventHandler<AddedPathEventArgs>> _strokeAddedEvent = new();
    private readonly FastSmartWeakEventThreadSafe<EventHandler<DocumentViewerStatesChangedEventArgs>> _statesChangedEvent = new();
    private readonly FastSmartWeakEventThreadSafe<EventHandler> _escapeChangedEvent = new();
    private readonly FastSmartWeakEventThreadSafe<EventHandler> _deletePressedEvent = new();
    private readonly FastSmartWeakEventThreadSafe<EventHandler> _pageChangedEvent = new();
    private readonly FastSmartWeakEventThreadSafe<EventHandler<MouseButtonEventArgs>> _mouseDownChangedEvent = new();
    private readonly FastSmartWeakEventThreadSafe<EventHandler> _mouseDownOutsideEvent = new();

    /// <summary>
    /// One PageAdorner per page number; a page that loads again replaces its entry, and
    /// GetRedPencilAdorner reads from here.
    /// </summary>
    private readonly Dictionary<int, PageAdorner> _dictionaryPageAdorners;
    private readonly ILog _logger = LogManager.GetLogger(typeof(DocumentViewerEx));
    /// <summary>
    /// Kept as a field so the very same delegate instance can be added to and removed from
    /// Dispatcher.Hooks.OperationPosted.
    /// </summary>
    private readonly DispatcherHookEventHandler _dispatcherHook;
    /// <summary>
    /// The argument of the intercepted DocumentGrid dispatcher operation, passed back to the
    /// original delegate by SetScaleDelegateOverload.
    /// </summary>
    private object _operationArgument;
    /// <summary>
    /// The original delegate of the intercepted DocumentGrid operation, cast to
    /// DispatcherOperationCallback and called by SetScaleDelegateOverload.
    /// </summary>
    private object _operationMethod;
    /// <summary>
    /// Hands out a cancellation token for each tile update of a FixedPage; Clear cancels every
    /// outstanding update through CancelAll.
    /// </summary>
    private readonly PageUpdateCancellationRegistry _pageUpdates = new PageUpdateCancellationRegistry();
    private ITextSelectionBehavior _textSelectionBehavior = new WpfTextSelectionBehavior();
    /// <summary>
    /// Pages fetched by GetPage, keyed by zero-based page number; an entry is reused only while its
    /// FixedPage is loaded.
    /// </summary>
    private readonly Dictionary<int, DocumentPage> _cachedPages = new Dictionary<int, DocumentPage>();
    private PageSizeControl _sizeControl;
    private FrameworkElement _sizeContainer;
    private ComboBox _versionsControl;
    private DocumentContext _documentContext;
    /// <summary>
    /// Every PageAdorner created, so Clear and ClearAndRemovePageAdorner can call Clear on each of
    /// them.
    /// </summary>
    private readonly List<PageAdorner> _pageAdorners;
    /// <summary>
    /// Zoom captured on each left button press; the scroll handler compares it with the current
    /// zoom to tell a zoom from an ordinary scroll while the button is armed.
    /// </summary>
    private double _specialZoomValue;
    private ITilesManager _tilesManager;
    private IPdfStampsAdornerManager _stampAdornerManager;
    /// <summary>
    /// When set, the next ScrollChanged that is not caused by a zoom is undone once; left presses
    /// outside Glyphs and mouse moves during a left press set it, navigation methods clear it.
    /// </summary>
    private bool _wasMousePressed;

    /// <summary>
    /// Starts as NaN so the first ScrollChanged counts as a zoom change and
    /// KeepRowsInPlaceOnExtentWidthChange does nothing for it.
    /// </summary>
    private double _lastScrollChangedZoom = double.NaN;
    /// <summary>
    /// Initialised one settle period in the past so the viewer does not start inside the settling
    /// window.
    /// </summary>
    private int _lastZoomChangeTicks = Environment.TickCount - ZOOM_SETTLE_MS;

    /// <summary>
    /// After a zoom change, width corrections in KeepRowsInPlaceOnExtentWidthChange are skipped for
    /// this many milliseconds.
    /// </summary>
    private const int ZOOM_SETTLE_MS = 1000;
    /// <summary>
    /// If the width and height of the extent grew by ratios within 5% of each other, the change
    /// counts as a proportional zoom and no correction is made.
    /// </summary>
    private const double SCALED_EXTENT_TOLERANCE = 0.05;
    /// <summary>
    /// True from a left press outside Glyphs until the left button is released; while true, every
    /// mouse move re-arms _wasMousePressed.
    /// </summary>
    private bool _oneMoreWasMousePressed;
    private double _maxLoadedPagesWidth;
    private Window _ownerWindow;
    /// <summary>
    /// Page views currently blank, with the time they were first seen blank and their loading
    /// adorner, which stays null until PAGE_LOADING_DELAY has passed.
    /// </summary>
    private readonly Dictionary<DocumentPageView, (DateTime Since, PageLoadingAdorner Adorner)> _blankPages =
        new Dictionary<DocumentPageView, (DateTime, PageLoadingAdorner)>();
    /// <summary>
    /// Created on first use in QueuePageLoadingCheck and stopped by UpdatePageLoadingIndicators
    /// once no visible page is blank.
    /// </summary>
    private DispatcherTimer _pageLoadingTimer;
    /// <summary>
    /// Coalesces the background UpdateImages requested by many GetPageCompleted events into one
    /// queued call.
    /// </summary>
    private bool _updateOnPageLoadedQueued;
    /// <summary>
    /// Coalesces stuck page view checks so at most one is waiting at ApplicationIdle priority.
    /// </summary>
    private bool _stuckPageViewCheckQueued;

    /// <summary>
    /// Touch positions of the current gesture; two entries collected close together in time start a
    /// pinch.
    /// </summary>
    private readonly List<Point> _pinchPoints = new List<Point>();
    private bool _isPinchTouch;
    /// <summary>
    /// Timestamp of the first touch of a gesture, 0 when none is pending; later touches are timed
    /// against it.
    /// </summary>
    private int _firstTouchTimeStamp;
    /// <summary>
    /// Window in milliseconds within which a second touch changes the meaning of the gesture; see
    /// OnTouchDown.
    /// </summary>
    private const int TOUCH_DELAY = 200;
    /// <summary>
    /// Finger distance at the last zoom step of a pinch; ChangeZoomFromTouch compares new distances
    /// with it.
    /// </summary>
    private double _zoomableDistance;
    private Point _lastDragScrollPoint;
    /// <summary>
    /// The local ForceCursor value before a middle-button drag, or UnsetValue when none was set, so
    /// the release restores exactly what was there.
    /// </summary>
    private object _forceCursorValue;
    /// <summary>
    /// Armed by ScrollToPoint without justScroll; the next ScrollChanged at a zoom other than 100
    /// scrolls to _pointOfAddaptiveScroll multiplied by Zoom.
    /// </summary>
    private bool _adaptiveScroll;
    private Point _pointOfAddaptiveScroll;
    /// <summary>
    /// Kept in a field so Clear can remove the same delegate instance with RemoveHandler.
    /// </summary>
    private readonly RequestNavigateEventHandler _hyperLinkClickHandler;
    /// <summary>
    /// Accumulated by AppendLog and published in full as the AutomationProperties.HelpText of the
    /// viewer.
    /// </summary>
    private StringBuilder _log = new StringBuilder();

    public event EventHandler<AddedPathEventArgs> StrokeAdded
    {
        add => _strokeAddedEvent.Add(value);
        remove => _strokeAddedEvent.Remove(value);
    }

    public event EventHandler<DocumentViewerStatesChangedEventArgs> StatesChanged
    {
        add => _statesChangedEvent.Add(value);
        remove => _statesChangedEvent.Remove(value);
    }

    public event EventHandler EscapeChanged
    {
        add => _escapeChangedEvent.Add(value);
        remove => _escapeChangedEvent.Remove(value);
    }

    public event EventHandler DeletePressed
    {
        add => _deletePressedEvent.Add(value);
        remove => _deletePressedEvent.Remove(value);
    }

    public event EventHandler PageChanged
    {
        add => _pageChangedEvent.Add(value);
        remove => _pageChangedEvent.Remove(value);
    }

    public event EventHandler<MouseButtonEventArgs> MouseDownChanged
    {
        add => _mouseDownChangedEvent.Add(value);
        remove => _mouseDownChangedEvent.Remove(value);
    }

    public event EventHandler MouseDownOutside
    {
        add => _mouseDownOutsideEvent.Add(value);
        remove => _mouseDownOutsideEvent.Remove(value);
    }

    public RenderMode RenderMode { get; set; }

    /// <summary>
    /// Text decoration markup needs the Turbo render mode and a current text selection.
    /// </summary>
    public bool CanCreateTextDecorationMarkup => RenderMode == RenderMode.Turbo && IsTextSelected();

    /// <summary>
    /// Run once in OnApplyTemplate with the versions combobox and then cleared, so it has to be
    /// assigned before the template is applied.
    /// </summary>
    public Action<ComboBox> BindVersionsControlAction { get; set; }

    /// <summary>
    /// The size control created here lets Init refresh its binding before a template exists;
    /// OnApplyTemplate replaces it with one bound to ViewPageNumber.
    /// </summary>
    public DocumentViewerEx()
    {
        _dictionaryPageAdorners = new Dictionary<int, PageAdorner>();
        _sizeControl = new PageSizeControl();
        _dispatcherHook = DispatcherHookHandler;
        PreviewKeyDown += DocumentViewerEx_PreviewKeyDown;
        ZoomChanged += DocumentViewerEx_ZoomChanged;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        PageViewsChanged += OnDocumentViewerExPageViewsChanged;
        _pageAdorners = new List<PageAdorner>();
        _hyperLinkClickHandler = OnHyperLinkClicked;
        AddHandler(Hyperlink.RequestNavigateEvent, _hyperLinkClickHandler);
    }

    public ITextSelectionBehavior TextSelectionBehavior => _textSelectionBehavior;

    /// <summary>
    /// Forwards the base PageViewsChanged notification to the PageChanged event.
    /// </summary>
    private void OnDocumentViewerExPageViewsChanged(object sender, EventArgs e)
    {
        _pageChangedEvent.Raise(this, EventArgs.Empty);
    }

    /// <summary>
    /// Pack URIs are links inside the document and navigate to a page; other URIs are passed to
    /// Process.Start only for http, https and mailto, and any other scheme is ignored.
    /// </summary>
    private void OnHyperLinkClicked(object sender, RequestNavigateEventArgs requestNavigateEventArgs)
    {
        if (requestNavigateEventArgs.Uri == null)
            return;
        if (requestNavigateEventArgs.Uri.Scheme != "pack")
        {
            var scheme = requestNavigateEventArgs.Uri.Scheme;
            if (scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps || scheme == Uri.UriSchemeMailto)
            {
                System.Diagnostics.Process.Start(requestNavigateEventArgs.Uri.AbsoluteUri);
            }
            return;
        }

        // Cleared so the scroll caused by the navigation is not undone by the press-revert logic
        // in the scroll handler.
        _wasMousePressed = false;
        var pageIndex = GetPageIndexFromUri(requestNavigateEventArgs.Uri);
        GoToPage(pageIndex);
    }

    /// <summary>
    /// Uses the first run of digits in the fragment, so a fragment "#page12" gives 12 and "#p3_7"
    /// gives 3; no digits, or a number too large for int, gives page 1.
    /// </summary>
    private int GetPageIndexFromUri(Uri uri)
    {
        var matches = System.Text.RegularExpressions.Regex.Matches(uri.Fragment, @"\d+");
        int pageIndex;
        if (matches.Count > 0 && int.TryParse(matches[0].Value, out pageIndex))
        {
            return pageIndex;
        }
        return 1;
    }

    #region Properties

    public ScrollViewer DocumentScrollViewer { get; private set; }

    public Adorner PageBorderAdorner { get; private set; }

    public double PluginZoomScale { get; set; }

    public DocumentKind? DocumentKind => _documentContext?.Strategy.DocumentKind;

    public bool IsPageBorderRequired
    {
        get { return (bool)GetValue(IsPageBorderRequiredProperty); }
        set { SetValue(IsPageBorderRequiredProperty, value); }
    }

    public ScaleTransform ScaleTransform
    {
        get { return (ScaleTransform)GetValue(ScaleTransformProperty); }
        set { SetValue(ScaleTransformProperty, value); }
    }

    public LineEndingType LineEndings
    {
        get { return (LineEndingType)GetValue(LineEndingsProperty); }
        set { SetValue(LineEndingsProperty, value); }
    }

    public GeometryKind DrawingMode
    {
        get { return (GeometryKind)GetValue(DrawingModeProperty); }
        set { SetValue(DrawingModeProperty, value); }
    }

    public Color MarkupStrokeColor
    {
        get { return (Color)GetValue(MarkupStrokeColorProperty); }
        set { SetValue(MarkupStrokeColorProperty, value); }
    }

    public int MarkupStrokeThickness
    {
        get { return (int)GetValue(MarkupStrokeThicknessProperty); }
        set { SetValue(MarkupStrokeThicknessProperty, value); }
    }

    public InlineObjectCard.MarkupCommandType? MarkupType
    {
        get { return (InlineObjectCard.MarkupCommandType?)GetValue(MarkupTypeProperty); }
        set { SetValue(MarkupTypeProperty, value); }
    }

    /// <summary>
    /// Each case enables one mode through its CLR setter, and OnStatesChanged turns the other modes
    /// off first. LineEndings and DrawingMode are set after enabling because the Enable methods
    /// reset them; EnableRedPencilLineMode sets RightArrow and EnableRedFigureMode sets Ellipse, so
    /// reversing the order would lose the chosen value.
    /// </summary>
    private static void MarkupTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue == e.NewValue)
        {
            return;
        }
        var viewer = (DocumentViewerEx)sender;
        var type = (InlineObjectCard.MarkupCommandType?)e.NewValue;
        if (type != null)
        {
            switch (type)
            {
                case InlineObjectCard.MarkupCommandType.Point:
                {
                    viewer.IsTextNoteModeEnabled = true;
                    return;
                }
                case InlineObjectCard.MarkupCommandType.Ink:
                {
                    viewer.IsRedPencilModeEnabled = true;
                    return;
                }
                case InlineObjectCard.MarkupCommandType.TextDecoration:
                {
                    viewer.IsTextStickyNoteModeEnabled = true;
                    return;
                }
                case InlineObjectCard.MarkupCommandType.Line:
                {
                    viewer.IsRedPencilLineModeEnabled = true;
                    viewer.LineEndings = LineEndingType.None;
                    return;
                }
                case InlineObjectCard.MarkupCommandType.Arrow:
                {
                    viewer.IsRedPencilLineModeEnabled = true;
                    viewer.LineEndings = LineEndingType.RightArrow;
                    return;
                }
                case InlineObjectCard.MarkupCommandType.Polyline:
                {
                    viewer.IsRedFigureModeEnabled = true;
                    viewer.DrawingMode = GeometryKind.Polyline;
                    return;
                }
                case InlineObjectCard.MarkupCommandType.Ellipse:
                {
                    viewer.IsRedFigureModeEnabled = true;
                    viewer.DrawingMode = GeometryKind.Ellipse;
                    return;
                }
                case InlineObjectCard.MarkupCommandType.Rectangle:
                {
                    viewer.IsRedFigureModeEnabled = true;
                    viewer.DrawingMode = GeometryKind.Rectangle;
                    return;
                }
                case InlineObjectCard.MarkupCommandType.Cloud:
                {
                    viewer.IsRedFigureModeEnabled = true;
                    viewer.DrawingMode = GeometryKind.TagCloud;
                    return;
                }
            }
        }
        // Reached for null and for any type not listed above.
        viewer.DisableAll();
    }

    #endregion

    /// <summary>
    /// The handler is removed from the previous window before the new parent window is looked up,
    /// so moving the viewer between windows leaves no stale subscription. handledEventsToo is true
    /// so presses that other controls already handled are still seen.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        _ownerWindow?.RemoveHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OwnerWindowPreviewMouseDown));
        _ownerWindow = LayoutHelper.FindParent<Window>(this);
        _ownerWindow?.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OwnerWindowPreviewMouseDown), true);
    }

    private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
    {
        _ownerWindow?.RemoveHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OwnerWindowPreviewMouseDown));
        _ownerWindow = null;
        Dispatcher.Hooks.OperationPosted -= _dispatcherHook;
    }

    /// <summary>
    /// Raises MouseDownOutside for presses anywhere in the owner window except inside this viewer
    /// and on the toolbar item named drawAreaCompareButton; sources that are not FrameworkElements
    /// are ignored.
    /// </summary>
    private void OwnerWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        var source = e.OriginalSource as FrameworkElement;
        if (source == null)
            return;

        if (source.DataContext is ToolbarButtonItem tbi && tbi.Name == "drawAreaCompareButton")
            return;

        // A press inside a different DocumentViewerEx still counts as outside this one.
        var pageViewer = LayoutHelper.FindParent<DocumentViewerEx>(source);
        if (pageViewer != null && ReferenceEquals(pageViewer, this))
            return;

        _mouseDownOutsideEvent.Raise(this, EventArgs.Empty);
    }

    public void ChangeDrawingPanelState(bool isStraightLine, bool visibility, LineEndingType lineEndingType, Color color, int? typeId)
    {
        MarkupStrokeColor = color;
    }

    public void ChangeDrawingPanelState(LineEndingType lineEndingType, Color color)
    {
        LineEndings = lineEndingType;
        MarkupStrokeColor = color;
    }

    /// <summary>
    /// Returns null until the page has been loaded and its adorner created in
    /// DocumentPageViewLoaded.
    /// </summary>
    public Adorner GetRedPencilAdorner(int pageNumber)
    {
        if (!_dictionaryPageAdorners.ContainsKey(pageNumber))
        {
            return null;
        }
        return _dictionaryPageAdorners[pageNumber];
    }

    private void DocumentViewerEx_ZoomChanged(object sender, RoutedEventArgs e) => UpdateScaleTransform();

    /// <summary>
    /// Zoom is a percentage, so Zoom 150 gives 1 / 1.5 ≈ 0.667 on both axes.
    /// </summary>
    private void UpdateScaleTransform()
    {
        var scaleFactor = 1 / (Zoom / 100);
        ScaleTransform = new ScaleTransform(scaleFactor, scaleFactor);
    }

    /// <summary>
    /// Looks the scroll bar up by part name in the template of PART_ContentHost; the result is null
    /// if that template has no such part.
    /// </summary>
    public ScrollBar GetVerticalScrollBar()
    {
        var scrollViewer = GetPartContentHost();
        return scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
    }

    public ScrollBar GetHorizontalScrollBar()
    {
        var scrollViewer = GetPartContentHost();
        return scrollViewer.Template.FindName("PART_HorizontalScrollBar", scrollViewer) as ScrollBar;
    }

    /// <summary>
    /// Zero while no document or paginator is set.
    /// </summary>
    public int PageCount => Document == null || Document.DocumentPaginator == null ? 0 : Document.DocumentPaginator.PageCount;

    #region IDocumentViewer

    /// <summary>
    /// The old behaviour is unsubscribed before the swap so it can no longer raise
    /// ObjectSelectionChanged through this viewer.
    /// </summary>
    public void SetTextSelectionBehavior(ITextSelectionBehavior textSelectionBehavior)
    {
        if (_textSelectionBehavior != null)
            _textSelectionBehavior.ObjectSelectionChanged -= OnObjectSelectionChanged;
        _textSelectionBehavior = textSelectionBehavior;
        if (_textSelectionBehavior != null)
            _textSelectionBehavior.ObjectSelectionChanged += OnObjectSelectionChanged;
    }

    public event EventHandler ObjectSelectionChanged;

    private void OnObjectSelectionChanged(object sender, EventArgs e)
    {
        ObjectSelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Heights come from the tiles manager's page sizes, not from layout, so they are available
    /// before pages are rendered; without a tiles manager the list is empty.
    /// </summary>
    public List<double> GetPagesHeight()
    {
        var pagesHeightArray = new List<double>();
        if(_tilesManager == null)
            return pagesHeightArray;
        for (int i = 0; i < _tilesManager.PageCount; i++)
        {
            var (Width, Height) = _tilesManager.GetPageSize(i);
            pagesHeightArray.Add(Height);
        }
        return pagesHeightArray;
    }

    /// <summary>
    /// Adds one spacing per page: three pages of 1000 with spacing 10 give 3000 + 10 × 2 + 10 =
    /// 3030.
    /// </summary>
    public double GetDocumentHeight()
    {
        if(_tilesManager == null)
            return 0;
        return GetPagesHeight().Sum() +
               VerticalPageSpacing * (_tilesManager.PageCount - 1) + VerticalPageSpacing;
    }

    /// <summary>
    /// The widest page width reported by the tiles manager, or 0 without one.
    /// </summary>
    public double GetDocumentWidth()
    {
        var pageMaxWidth = 0;

        if(_tilesManager == null)
            return 0;
        for (int i = 0; i < _tilesManager.PageCount; i++)
        {
            pageMaxWidth = Math.Max(_tilesManager.GetPageSize(i).width, pageMaxWidth);
        }
        return pageMaxWidth;
    }

    public double GetVerticalPageSpacing()
    {
        return VerticalPageSpacing;
    }

    /// <summary>
    /// mousePosition is in this viewer's coordinates; the first page view that contains it, edges
    /// included, is returned.
    /// </summary>
    public DocumentPageView GetPageView(Point mousePosition)
    {
        if (PageViews.Count == 0)
        {
            return null;
        }
        foreach (DocumentPageView view in PageViews)
        {
            var viewerPoint = TranslatePoint(mousePosition, view);
            if (viewerPoint.X >= 0 &&
                viewerPoint.Y >= 0 &&
                viewerPoint.X <= view.ActualWidth &&
                viewerPoint.Y <= view.ActualHeight)
            {
                return view;
            }
        }
        return null;
    }

    /// <summary>
    /// Gives (0, 0) while no tiles manager is set.
    /// </summary>
    private (int Width, int Height) GetPageSize(int pageNumber)
    {
        if(_tilesManager == null)
            return default((int Width, int Height));
        return _tilesManager.GetPageSize(pageNumber);
    }

    #endregion

    #region PreviewKeyDown && PreviewKeyUp

    /// <summary>
    /// Escape switches every mode off before EscapeChanged is raised, so handlers see the modes
    /// already cleared; neither key is marked handled.
    /// </summary>
    private void DocumentViewerEx_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Escape)
        {
            DisableAll();
            _escapeChangedEvent.Raise(this, EventArgs.Empty);
        }

        if (e.Key == System.Windows.Input.Key.Delete)
        {
            _deletePressedEvent.Raise(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The checks on the first three modes skip the false assignment, and with it a StatesChanged
    /// event, for modes already off; the two text modes are set to false every time.
    /// </summary>
    private void DisableAll()
    {
        if (IsRedPencilModeEnabled)
        {
            IsRedPencilModeEnabled = false;
        }

        if (IsRedPencilLineModeEnabled)
        {
            IsRedPencilLineModeEnabled = false;
        }

        if (IsRedFigureModeEnabled)
        {
            IsRedFigureModeEnabled = false;
        }

        IsTextNoteModeEnabled = false;
        IsTextStickyNoteModeEnabled = false;
    }

    #endregion

    #region Working with tiles

    /// <summary>
    /// The page views of the previous OnPageViewsChanged call, used to find views that have gone
    /// away.
    /// </summary>
    private IReadOnlyCollection<DocumentPageView> _oldPageViews = Array.Empty<DocumentPageView>();

    /// <summary>
    /// Runs in three stages: a pending adaptive scroll, then the one-shot revert after a mouse
    /// press, then row correction, choice of the current page number and a tile refresh for each
    /// visible view. The handler is async void, so exceptions are caught and logged here.
    /// </summary>
    private async void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (_adaptiveScroll)
        {
            // At Zoom 100 the adaptive scroll stays armed and the event is handled normally; for
            // example a point (2, 3) at Zoom 150 scrolls to offsets (300, 450).
            if (!Zoom.Equals(100))
            {
                var newHorizontalOffset = _pointOfAddaptiveScroll.X * Zoom;
                var newVerticalOffset = _pointOfAddaptiveScroll.Y * Zoom;
                if (!double.IsNaN(newHorizontalOffset))
                {
                    DocumentScrollViewer.ScrollToHorizontalOffset(newHorizontalOffset);
                }

                if (!double.IsNaN(newVerticalOffset))
                {
                    DocumentScrollViewer.ScrollToVerticalOffset(newVerticalOffset);
                }

                _adaptiveScroll = false;
                return;
            }
        }

        if (_wasMousePressed)
        {
            // A zoom after the press keeps its scroll; the new zoom is recorded and the flag stays
            // armed.
            if (Math.Abs(_specialZoomValue - Zoom) > double.Epsilon)
            {
                _specialZoomValue = Zoom;
                return;
            }

            // Undoes this scroll step once by subtracting its change; the ScrollChanged caused by
            // the undo then passes through the normal path.
            _wasMousePressed = false;
            DocumentScrollViewer.ScrollToHorizontalOffset(DocumentScrollViewer.HorizontalOffset - e.HorizontalChange);
            DocumentScrollViewer.ScrollToVerticalOffset(DocumentScrollViewer.VerticalOffset - e.VerticalChange);
            return;
        }

        // Run before the page number is chosen so the number is taken from the corrected position.
        KeepRowsInPlaceOnExtentWidthChange(e);

        var visibleViews = PageViews
            .Cast<DocumentPageView>()
            .Select(documentPageView => documentPageView)
            .ToArray();
        // ViewPageNumber is one-based while PageNumber is zero-based, hence the + 1. No visible
        // views leave the number unchanged, three pick the middle one and four or more pick the
        // first.
        switch (visibleViews.Length)
        {
            case 1:
                ViewPageNumber = visibleViews[0].PageNumber + 1;
                break;
            case 2:
                var topOfSecondPage = visibleViews[1].TranslatePoint(new Point(0, 0), this);

                // The second page becomes current once its top rises above 30% of the height when
                // scrolling down, or above 60% otherwise. With ActualHeight 800 and the second top
                // at 300 (ratio 0.375), scrolling down keeps the first page and scrolling up shows
                // the second.
                if (topOfSecondPage.Y / ActualHeight > (e.VerticalChange > 0 ? 0.3 : 0.6))
                {
                    ViewPageNumber = visibleViews[0].PageNumber + 1;
                }
                else
                {
                    ViewPageNumber = visibleViews[1].PageNumber + 1;
                }
                break;
            case 3:
                ViewPageNumber = visibleViews[1].PageNumber + 1;
                break;
            case 0:
                break;
            default:
                ViewPageNumber = visibleViews[0].PageNumber + 1;
                break;
        }
        // Views are updated one after another; an exception stops the remaining views for this
        // event and is logged.
        try
        {
            foreach (var view in visibleViews)
            {
                await UpdateImageAsync(view, false);
            }

        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Keeps the rows the user is viewing in place while the extent width changes during a horizontal zoom animation.
    /// Only width-changing ScrollChanged events with an unchanged viewport width are corrected; zoom changes,
    /// the settling time after them and proportional extent changes are left alone.
    /// </summary>
    /// <param name="e"></param>
    private void KeepRowsInPlaceOnExtentWidthChange(ScrollChangedEventArgs e)
    {
        // Zoom is recorded on every call so the next event compares with this one.
        var zoomChanged = !Zoom.Equals(_lastScrollChangedZoom);
        _lastScrollChangedZoom = Zoom;
        // Tick difference in milliseconds since the last zoom; the int subtraction stays correct
        // when Environment.TickCount wraps around.
        var settling = Environment.TickCount - _lastZoomChangeTicks < ZOOM_SETTLE_MS;
        // Only pure width changes are corrected: no zoom in this event, outside the settling
        // window, extent width changed and viewport width unchanged.
        if (zoomChanged || settling || e.ExtentWidthChange.Equals(0) || !e.ViewportWidthChange.Equals(0))
        {
            return;
        }

        // Intermediate width ticks of a horizontal zoom animation: restore the offset relative to the centre. Cancel via HorizontalOffset.
        var oldExtentWidth = e.ExtentWidth - e.ExtentWidthChange;
        // Extents before the change; a non-positive old extent is skipped so the ratios below
        // never divide by zero.
        var oldExtentHeight = e.ExtentHeight - e.ExtentHeightChange;
        if (oldExtentWidth <= 0 || oldExtentHeight <= 0)
        {
            return;
        }

        var extentWidthRatio = e.ExtentWidth / oldExtentWidth;
        var extentHeightRatio = e.ExtentHeight / oldExtentHeight;

        // Old 1000×4000 growing to 1200×4800 gives equal ratios of 1.2 and is left alone;
        // 1000×4000 growing to 1200×4000 gives 1.2 against 1.0 and is corrected.
        if (Math.Abs(extentWidthRatio / extentHeightRatio - 1) < SCALED_EXTENT_TOLERANCE)
        {
            return;
        }

        // An extent narrower than the viewport behaves as if it were the viewport width, so both
        // widths are clamped to it before comparing.
        var settledWidth = Math.Max(oldExtentWidth, e.ViewportWidth);
        var extentWidth = Math.Max(e.ExtentWidth, e.ViewportWidth);
        if (extentWidth.Equals(settledWidth))
        {
            return;
        }

        // Keeps the centre in place by adding half the growth to the previous offset: previous
        // offset 100, width 1000 growing to 1200 gives 100 + 100 = 200; negative results clamp to
        // 0.
        var startOffset = e.HorizontalOffset - e.HorizontalChange + (extentWidth - settledWidth) / 2;
        DocumentScrollViewer.ScrollToHorizontalOffset(Math.Max(0, startOffset));
    }

    #endregion Working with tiles

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.Property == ZoomProperty)
        {
            // Starts the settling window during which KeepRowsInPlaceOnExtentWidthChange stays
            // inactive.
            _lastZoomChangeTicks = Environment.TickCount;

            // Queued at Input priority instead of called here, so it runs after the property
            // change and after dispatcher work of higher priority.
            Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                new Action(ApplyZoomToPageViews));

            QueueStuckPageViewCheck();
        }

        // On a document change, loading indicators of the old document are removed and the
        // GetPageCompleted subscription moves from the old paginator to the new one.
        if (e.Property == DocumentProperty)
        {
            HideAllPageLoadingIndicators();
            var oldPaginator = (e.OldValue as IDocumentPaginatorSource)?.DocumentPaginator;
            if (oldPaginator != null)
                oldPaginator.GetPageCompleted -= PaginatorGetPageCompleted;
            var newPaginator = (e.NewValue as IDocumentPaginatorSource)?.DocumentPaginator;
            if (newPaginator != null)
                newPaginator.GetPageCompleted += PaginatorGetPageCompleted;
        }
    }

    /// <summary>
    /// Copies AllowDrop onto each FixedPage that loads successfully. Only the first success while
    /// no update is queued schedules a Background UpdateImages together with the stuck-page and
    /// loading checks; later pages arriving before that update runs are covered by it.
    /// </summary>
    private void PaginatorGetPageCompleted(object sender, GetPageCompletedEventArgs e)
    {
        if (!e.Cancelled && e.Error == null && e.DocumentPage?.Visual is FixedPage fixedPage)
            fixedPage.AllowDrop = AllowDrop;
        if (e.Cancelled || e.Error != null || _updateOnPageLoadedQueued)
            return;
        _updateOnPageLoadedQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            _updateOnPageLoadedQueued = false;
            UpdateImages(false);
        }));
        QueueStuckPageViewCheck();
        QueuePageLoadingCheck();
    }

    /// <summary>
    /// The 200 ms timer is created lazily and started only when not already running; it stops
    /// itself once no visible page is blank.
    /// </summary>
    private void QueuePageLoadingCheck()
    {
        if (_pageLoadingTimer == null)
        {
            _pageLoadingTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(200),
            };
            _pageLoadingTimer.Tick += (sender, args) => UpdatePageLoadingIndicators();
        }
        if (!_pageLoadingTimer.IsEnabled)
        {
            _pageLoadingTimer.Start();
        }
    }

    /// <summary>
    /// Entries for views no longer shown are dropped first. For each shown view: not blank hides
    /// its indicator; blank and unseen records the time; blank with an adorner re-arranges it to
    /// follow the visible area; blank for at least PAGE_LOADING_DELAY without one creates it. With
    /// 200 ms ticks a page first seen blank at 0 gets its adorner at the 400 ms tick.
    /// </summary>
    private void UpdatePageLoadingIndicators()
    {
        var now = DateTime.UtcNow;
        var anyBlankPage = false;
        var views = PageViews.ToList();

        foreach (var view in _blankPages.Keys.Where(view => !views.Contains(view)).ToList())
        {
            HidePageLoadingIndicator(view);
        }
        foreach (var view in views)
        {
            if (!IsPageBlank(view))
            {
                HidePageLoadingIndicator(view);
                continue;
            }

            anyBlankPage = true;
            if (!_blankPages.TryGetValue(view, out var info))
            {
                _blankPages[view] = (now, null);
            }
            else if (info.Adorner != null)
            {
                info.Adorner.InvalidateArrange();
            }
            else if (now - info.Since >= PAGE_LOADING_DELAY)
            {
                // Without an adorner layer the entry keeps its timestamp and creation is retried
                // on the next tick.
                var adornerLayer = AdornerLayer.GetAdornerLayer(view);
                if (adornerLayer != null)
                {
                    var adorner = new PageLoadingAdorner(view, () => GetVisiblePart(view));
                    adornerLayer.Add(adorner);
                    _blankPages[view] = (info.Since, adorner);
                }
            }
        }

        if (!anyBlankPage)
        {
            _pageLoadingTimer.Stop();
        }
    }

    /// <summary>
    /// Non-blank unless a document is set, the view is visible and at least 1 px wide, and tiles
    /// are rendered outside the Regular mode. A missing page counts as blank, and so does a page
    /// with no canvas or with every canvas reporting IsBlank.
    /// </summary>
    private bool IsPageBlank(DocumentPageView view)
    {
        if (Document == null || view.ActualWidth < 1 || !view.IsVisible)
            return false;
        if (_tilesManager == null || _tilesManager.RenderMode == RenderMode.Regular)
            return false;
        if (IsPageMissing(view))
        {
            return true;
        }

        if (!(view.DocumentPage.Visual is FixedPage fixedPage))
            return false;
        var canvasControls = FindCanvasChild(fixedPage);
        return canvasControls == null || canvasControls.All(canvas => canvas.IsBlank);
    }

    /// <summary>
    /// The part of the page view inside the scroll viewer's viewport, in the view's own
    /// coordinates, or Rect.Empty when none of it is visible.
    /// </summary>
    private Rect GetVisiblePart(DocumentPageView view)
    {
        try
        {
            var scrollViewer = DocumentScrollViewer;
            if (scrollViewer == null || !view.IsVisible)
            {
                return Rect.Empty;
            }

            var viewBounds = view.TransformToAncestor(scrollViewer)
                .TransformBounds(new Rect(view.RenderSize));
            var visibleInScroller = Rect.Intersect(
                viewBounds,
                new Rect(0, 0, scrollViewer.ViewportWidth, scrollViewer.ViewportHeight));

            return visibleInScroller.IsEmpty
                ? Rect.Empty
                : scrollViewer.TransformToDescendant(view).TransformBounds(visibleInScroller);
        }
        catch (InvalidOperationException)
        {
            // Transforms throw InvalidOperationException when the view is not connected to the
            // scroll viewer, for example while it is being removed.
            return Rect.Empty;
        }
    }

    /// <summary>
    /// The entry is removed whether or not an adorner had been created yet.
    /// </summary>
    private void HidePageLoadingIndicator(DocumentPageView view)
    {
        if (!_blankPages.TryGetValue(view, out var info))
            return;

        _blankPages.Remove(view);
        if (info.Adorner != null)
        {
            AdornerLayer.GetAdornerLayer(view)?.Remove(info.Adorner);
        }
    }

    /// <summary>
    /// Iterates over a copy of the keys because HidePageLoadingIndicator removes entries.
    /// </summary>
    private void HideAllPageLoadingIndicators()
    {
        foreach (var view in _blankPages.Keys.ToList())
        {
            HidePageLoadingIndicator(view);
        }
    }

    /// <summary>
    /// Синхронизирует <see cref="DocumentPageView"/> с текущим масштабом <see cref="DocumentViewer.Zoom"/>
    /// через приватные <c>DocumentPageView._pageZoom</c> и <c>DocumentPageView.SetPageZoom</c>.
    /// </summary>
    private void ApplyZoomToPageViews()
    {
        if (PageZoomField == null || SetPageZoomMethod == null)
            return;

        // Zoom is a percentage; 150 becomes a factor of 1.5.
        var expectedZoom = Zoom / 100.0;
        if (expectedZoom <= 0)
            return;

        foreach (DocumentPageView pageView in PageViews)
        {
            // Views whose field does not hold a double are skipped.
            if (!(PageZoomField.GetValue(pageView) is double currentZoom))
                continue;
            // A relative tolerance of 0.01%: at factor 1.5, values within 0.00015 count as equal
            // and nothing is invoked.
            if (Math.Abs(currentZoom - expectedZoom) <= 0.0001 * expectedZoom)
                continue;

            // After the internal zoom changes, the view and its ancestors need a new measure pass
            // for the new size to reach layout.
            SetPageZoomMethod.Invoke(pageView, new object[] { expectedZoom });
            InvalidateMeasureUpToGrid(pageView);
        }
    }

    /// <summary>
    /// Маркирует предков страницы для пересчёта размеров (InvalidateMeasure) вплоть до DocumentGrid включительно.
    /// </summary>
    private static void InvalidateMeasureUpToGrid(DocumentPageView pageView)
    {
        // Walks up from the page view, invalidating measure on each UIElement, and stops after
        // DocumentGrid; without one it continues to the root.
        for (DependencyObject element = pageView; element != null; element = VisualTreeHelper.GetParent(element))
        {
            (element as UIElement)?.InvalidateMeasure();
            // Compared by type name because DocumentGrid is not a public type.
            if (element.GetType().Name == "DocumentGrid")
                break;
        }
    }

    /// <summary>
    /// ApplicationIdle priority runs the check once layout and rendering have settled; the flag
    /// keeps a single check queued at a time.
    /// </summary>
    private void QueueStuckPageViewCheck()
    {
        if (_stuckPageViewCheckQueued)
            return;
        _stuckPageViewCheckQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
        {
            _stuckPageViewCheckQueued = false;
            ReleaseStuckPageViews();
        }));
    }

    /// <summary>
    /// Для страниц, отрисованная ширина которых не соответствует текущему масштабу, выставляет ожидаемый
    /// PageZoom и пересчитывает разметку вплоть до DocumentGrid.
    /// </summary>
    private void ReleaseStuckPageViews()
    {
        // All three reflected members are required; the method does nothing if any was not found.
        if (SuspendLayoutField == null || PageZoomField == null || SetPageZoomMethod == null)
            return;

        var expectedZoom = Zoom / 100.0;
        if (expectedZoom <= 0)
            return;

        foreach (DocumentPageView pageView in PageViews)
        {
            // Missing pages have no reliable size and views not yet laid out have nothing to
            // compare.
            if (IsPageMissing(pageView) || pageView.ActualWidth <= 0)
                continue;

            // A page 800 wide at factor 1.25 should render 1000 wide; a 1% tolerance accepts 990
            // to 1010.
            var expectedRenderedWidth = pageView.DocumentPage.Size.Width * expectedZoom;
            if (Math.Abs(pageView.ActualWidth - expectedRenderedWidth) <= 0.01 * expectedRenderedWidth)
                continue; //Страница сформировалась так, как надо
            // Views with layout suspended are left alone.
            if ((bool)SuspendLayoutField.GetValue(pageView))
                continue;
            // The internal zoom is set only when it differs, but measure is invalidated either way
            // so a view with the right zoom and a stale size is measured again.
            if (PageZoomField.GetValue(pageView) is double currentZoom &&
                Math.Abs(currentZoom - expectedZoom) > 0.0001 * expectedZoom)
            {
                SetPageZoomMethod.Invoke(pageView, new object[] { expectedZoom });
            }
            InvalidateMeasureUpToGrid(pageView);
        }
    }

    /// <summary>
    /// A null page, the DocumentPage.Missing placeholder and an infinite size all count as missing.
    /// </summary>
    private static bool IsPageMissing(DocumentPageView documentPageView) =>
        documentPageView.DocumentPage is not { } page || ReferenceEquals(page, DocumentPage.Missing) ||
        double.IsInfinity(page.Size.Width) || double.IsInfinity(page.Size.Height);

    #region Horizontal Mouse Wheel

    /// <summary>
    /// With either Shift key held the wheel scrolls horizontally: a notch with Delta +120 moves the
    /// view 120 left. Marking the event handled stops the vertical scroll.
    /// </summary>
    private void scrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        var viewer = (ScrollViewer)sender;
        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
        {
            viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset - e.Delta);
            e.Handled = true;
        }
    }

    #endregion Horizontal Mouse Wheel

    /// <summary>
    /// Calculate page offset
    /// </summary>
    /// <param name="documentPageView"></param>
    /// <param name="fixedPage"></param>
    /// <param name="topOffset"></param>
    /// <param name="leftOffset"></param>
    /// <param name="fittableSize"></param>
    /// <param name="rScale"></param>
    public void GetPageStates(DocumentPageView documentPageView, FixedPage fixedPage, out int topOffset, out int leftOffset, out Size fittableSize,
        out int fixedPageWidthScaled, out int fixedPageHeightScaled, out double rScale)
    {
        // Position of the page view's top-left in viewer coordinates; negative values mean part of
        // the page is scrolled off above or to the left.
        var offsetPoint = documentPageView.TranslatePoint(new Point(0, 0), this);
        UpdateLayout();
        // Ratio of the rendered width to the FixedPage width, i.e. the on-screen scale of the
        // page; the UpdateLayout before it settles the page's current size.
        rScale = documentPageView.ActualWidth / fixedPage.ActualWidth;
        fixedPageWidthScaled = (int)(fixedPage.ActualWidth * rScale);
        fixedPageHeightScaled = (int)(fixedPage.ActualHeight * rScale);

        // Visible height: for a page top 300 above the viewer, scaled height 1200 and viewport 800
        // it is min(900, 800) = 800; for a top 500 below the viewer's top it is min(300, 1200) =
        // 300. The width follows the same rule.
        var fHeight = offsetPoint.Y < 0 ? Math.Min(fixedPageHeightScaled + offsetPoint.Y, ViewportHeight) : Math.Min(ViewportHeight - offsetPoint.Y, fixedPageHeightScaled);
        var fWidth = offsetPoint.X < 0 ? Math.Min(fixedPageWidthScaled + offsetPoint.X, ViewportWidth) : Math.Min(ViewportWidth - offsetPoint.X, fixedPageWidthScaled);

        // A negative size means the page lies entirely outside the viewport on that axis; the full
        // viewport is used instead.
        if (fHeight < 0)
        {
            fHeight = ViewportHeight;
        }
        if (fWidth < 0)
        {
            fWidth = ViewportWidth;
        }
        fittableSize = new Size(fWidth, fHeight);
        // How many scaled pixels of the page are hidden above and to the left, e.g. a top at −300
        // gives 300; 0 when the page starts inside the view.
        topOffset = offsetPoint.Y >= 0 ? 0 : (int)Math.Abs(offsetPoint.Y);
        leftOffset = offsetPoint.X >= 0 ? 0 : (int)Math.Abs(offsetPoint.X);
    }

    /// <summary>
    /// Zero-based number of the page that last received a right-click border.
    /// </summary>
    public int SelectedPageViewNumber
    {
        get { return (int)GetValue(SelectedPageViewNumberProperty); }
        set { SetValue(SelectedPageViewNumberProperty, value); }
    }

    public static readonly DependencyProperty SelectedPageViewNumberProperty =
        DependencyProperty.Register("SelectedPageViewNumber", typeof(int), typeof(DocumentViewerEx));

    /// <summary>
    /// One-based number of the current page, updated by the scroll handler and bound by the
    /// page-size display; each change raises ViewPageChanged.
    /// </summary>
    public int ViewPageNumber
    {
        get { return (int)GetValue(ViewPageNumberProperty); }
        set { SetValue(ViewPageNumberProperty, value); }
    }

    public static readonly DependencyProperty ViewPageNumberProperty =
        DependencyProperty.Register("ViewPageNumber", typeof(int), typeof(DocumentViewerEx), new PropertyMetadata(OnViewPageNumberChanged));

    public event EventHandler ViewPageChanged;

    private static void OnViewPageNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var viewer = (DocumentViewerEx)d;
        viewer.ViewPageChanged?.Invoke(viewer, EventArgs.Empty);
    }

    public ITilesManager TilesManager => _tilesManager;

    /// <summary>
    /// Call after a document is prepared; the tiles manager set here feeds page sizes, blank
    /// detection and every CanvasControl created afterwards.
    /// </summary>
    public void Init(DocumentContext context, ITilesManager tilesManager)
    {
        _documentContext = context;
        _tilesManager = tilesManager;

        // The conformance is read from the original stream only for PDF strategies and is null
        // otherwise.
        PdfAConformance = context?.Strategy is PdfDocumentStrategy
            ? PdfAConformanceReader.Read(context.GetStream(DocumentUsageArea.Original))
            : null;

        ShowPageBorders = false;

        // Refreshes the page-size display so it is evaluated again for the new document.
        if (_sizeControl != null)
        {
            var bindingExpression = _sizeControl.GetBindingExpression(DataContextProperty);
            bindingExpression?.UpdateTarget();
        }

        // Deferred to ContextIdle so the inverse scale is computed from the zoom in effect after
        // layout.
        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(UpdateScaleTransform));
    }

    /// <summary>
    /// Length of the original stream, or 0 when there is no context or stream.
    /// </summary>
    public long CurrentFileSize => _documentContext?.GetStream(DocumentUsageArea.Original)?.Length ?? 0;
    public string PdfAConformance { get; private set; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        DocumentScrollViewer = GetPartContentHost();
        // PART_ContentHost is expected in the template; the scroll and horizontal-wheel handlers
        // are attached to it here.
        DocumentScrollViewer.ScrollChanged += scrollViewer_ScrollChanged;
        DocumentScrollViewer.PreviewMouseWheel += scrollViewer_PreviewMouseWheel;

        // Optional; when absent, OnMouseMove and OnMouseLeave leave the opacity untouched.
        _sizeContainer = GetTemplateChild("PART_SizeContainer") as FrameworkElement;

        var sizeContainer = GetTemplateChild("PART_PageSize") as ContentControl;
        if (sizeContainer == null)
        {
            return;
        }

        // The page-size display follows ViewPageNumber through PageNumberToSizeConverter, which
        // receives this viewer as its parameter.
        var binding = new Binding("ViewPageNumber")
        {
            Source = this,
            Converter = new PageNumberToSizeConverter(),
            ConverterParameter = this,
            Mode = BindingMode.OneWay
        };

        _sizeControl = new PageSizeControl();
        _sizeControl.SetBinding(DataContextProperty, binding);

        sizeContainer.Content = _sizeControl;
        // The versions combobox is bound once and the action dropped so it cannot run again on a
        // later template.
        _versionsControl = GetTemplateChild("versionsCombobox") as ComboBox;
        if (_versionsControl != null && BindVersionsControlAction != null)
        {
            BindVersionsControlAction.Invoke(_versionsControl);
            BindVersionsControlAction = null;
        }
    }

    /// <summary>
    /// Hides the page-size container when the mouse leaves the viewer.
    /// </summary>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        if (_sizeContainer != null)
        {
            _sizeContainer.Opacity = 0;
        }
        base.OnMouseLeave(e);
    }

    /// <summary>
    /// Fades the page-size container as the cursor moves away from it. Y is negated so points above
    /// the container's top count as positive, and negative components count as zero. With the
    /// cursor 40 to the right and 60 above the origin, (40 + 60) / 2 = 50 gives opacity 0.5; below
    /// 10 the opacity is 1, from 100 on it is 0.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (_sizeContainer != null)
        {
            var position = e.GetPosition(_sizeContainer);
            position.Y = -position.Y;

            if (position.X < 0)
            {
                position.X = 0;
            }

            if (position.Y < 0)
            {
                position.Y = 0;
            }

            var distance = (position.X + position.Y) / 2;

            if (distance > 100)
            {
                distance = 100;
            }

            if (distance < 10)
            {
                distance = 0;
            }

            distance = 1 - distance / 100;
            _sizeContainer.Opacity = distance;
        }
        base.OnMouseMove(e);
    }

    #region Zoom by Special Point

    /// <summary>
    /// Installed only by the zoom commands. It checks each posted dispatcher operation's internal
    /// Name and acts on the first SetScale or UpdateDocumentLayout operation of DocumentGrid that
    /// belongs to this viewer.
    /// </summary>
    private void DispatcherHookHandler(object sender, DispatcherHookEventArgs e)
    {
        var operation = e.Operation.GetType();
        var methodName = operation.GetProperty("Name", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(e.Operation, null).ToString();

        if ((methodName != "MS.Internal.Documents.DocumentGrid.SetScaleDelegate")
            && (methodName != "MS.Internal.Documents.DocumentGrid.UpdateDocumentLayoutDelegate"))
        {
            return;
        }
        var method = operation.GetField("_method", BindingFlags.NonPublic | BindingFlags.Instance);
        if (method != null)
        {
            _operationMethod = method.GetValue(e.Operation);
            // The grid's owner field identifies the viewer; operations of other viewers are left
            // alone and the hook stays installed.
            var owner = ((Delegate)_operationMethod).Target;
            if (owner.
                    GetType().InvokeMember("_documentViewerOwner", BindingFlags.GetField
                                                                   | BindingFlags.Instance | BindingFlags.NonPublic
                        , null, owner, null) != this)
            {
                _operationMethod = null;
                return;
            }
            // отписываем хук
            Dispatcher.Hooks.OperationPosted -= _dispatcherHook;

            // The hook is removed above so only one operation per zoom command is redirected. The
            // original delegate is stored, its argument saved and replaced, and the method field
            // is swapped so the dispatcher calls SetScaleDelegateOverload instead.
            var args = operation.GetField("_args", BindingFlags.NonPublic | BindingFlags.Instance);
            if (args != null)
            {
                _operationArgument = args.GetValue(e.Operation);
                args.SetValue(e.Operation, _operationMethod);
            }

            method.SetValue(e.Operation, new DispatcherOperationCallback(SetScaleDelegateOverload));
        }
    }

    /// <summary>
    /// Runs the intercepted zoom in place of DocumentGrid. It removes the text editor's selection
    /// while the original delegate runs and restores it afterwards, then scrolls so the document
    /// point under the mouse stays under it.
    /// </summary>
    private object SetScaleDelegateOverload(object source)
    {
        var textEditor = typeof(DocumentViewerBase).InvokeMember("_textEditor", BindingFlags.GetField
                                                                                | BindingFlags.Instance | BindingFlags.NonPublic
            , null, this, null);
        if (textEditor == null)
            return null;
        var selectionField = textEditor.GetType().GetField("_selection", BindingFlags.Instance | BindingFlags.NonPublic);
        if (selectionField != null)
        {
            var selection = selectionField.GetValue(textEditor);

            var zoomMethod = (DispatcherOperationCallback)_operationMethod;
            selectionField.SetValue(textEditor, null);

            // A mouse outside the viewer's bounds falls back to the viewport centre.
            var mousePosition = Mouse.GetPosition(this);

            if (mousePosition.X < 0 || mousePosition.Y < 0 || mousePosition.X > ActualWidth || mousePosition.Y > ActualHeight)
            {
                mousePosition = new Point(ViewportWidth / 2,
                    ViewportHeight / 2);
            }
            // The variable named verticalOffsetPercent holds the fraction along the width, capped
            // at 1. Offset 200, mouse X 300 and extent 2000 give 0.25; after the extent grows to
            // 4000 the new offset is 0.25 × 4000 − 300 = 700.
            var verticalOffsetPercent = (HorizontalOffset + mousePosition.X) / ExtentWidth;
            if (verticalOffsetPercent > 1)
            {
                verticalOffsetPercent = 1;
            }
            // horizontalOffsetPercent holds the fraction along the height and is applied to
            // VerticalOffset below.
            var horizontalOffsetPercent = (VerticalOffset + mousePosition.Y) / ExtentHeight;
            if (horizontalOffsetPercent > 1)
            {
                horizontalOffsetPercent = 1;
            }
            // A NullReferenceException from the original delegate is swallowed so the selection is
            // still restored.
            try
            {
                zoomMethod(_operationArgument);
            }
            catch (NullReferenceException)
            {
            }
            selectionField.SetValue(textEditor, selection);

            // Offsets are changed only on an axis whose extent exceeds the viewport, and negative
            // results clamp to 0.
            if (ExtentHeight > ViewportHeight)
            {
                var newVerticalPosition = horizontalOffsetPercent * ExtentHeight - mousePosition.Y;
                VerticalOffset = newVerticalPosition > 0 ? newVerticalPosition : 0;
            }
            if (ExtentWidth > ViewportWidth)
            {
                var newHorizontalPosition = verticalOffsetPercent * ExtentWidth - mousePosition.X;
                HorizontalOffset = newHorizontalPosition > 0 ? newHorizontalPosition : 0;
            }
        }
        // Lets UpdateScaleTransform and other listeners react to the new zoom.
        RaiseEvent(new RoutedEventArgs(ZoomChangedEvent));

        return null;
    }

    /// <summary>
    /// The hook goes in before the base call so the scale operation posted by the base command is
    /// intercepted; old tiles are then dropped because their scale no longer matches.
    /// </summary>
    protected override void OnDecreaseZoomCommand()
    {
        Dispatcher.Hooks.OperationPosted += _dispatcherHook;
        base.OnDecreaseZoomCommand();
        if (PageViews.Count != 0)
        {
            UpdateImages(true);
        }
    }

    protected override void OnIncreaseZoomCommand()
    {
        Dispatcher.Hooks.OperationPosted += _dispatcherHook;
        base.OnIncreaseZoomCommand();
        if (PageViews.Count != 0)
        {
            UpdateImages(true);
        }
    }

    #endregion Zoom by Special Point

    #region Touch Zoom

    /// <summary>
    /// A second touch within 50 ms of the first, with two points collected, starts a pinch; one
    /// between 50 and 200 ms clears the points and turns panning off. Otherwise panning is allowed.
    /// Touches 1000 and 1030 make a pinch; 1000 and 1100 disable panning.
    /// </summary>
    protected override void OnTouchDown(TouchEventArgs e)
    {
        _pinchPoints.Add(new Point(e.TouchDevice.GetTouchPoint(this).Position.X, e.TouchDevice.GetTouchPoint(this).Position.Y));
        if (_firstTouchTimeStamp == 0)
        {
            _firstTouchTimeStamp = e.Timestamp;
        }
        else
        {
            if (e.Timestamp - _firstTouchTimeStamp < TOUCH_DELAY && e.Timestamp - _firstTouchTimeStamp > 50)
            {
                _pinchPoints.Clear();
                DocumentScrollViewer.PanningMode = PanningMode.None;
                return;
            }
            // With two points in time but not exactly two collected, the event returns without
            // calling the base handler.
            if (e.Timestamp - _firstTouchTimeStamp < 50)
            {
                if (_pinchPoints.Count != 2)
                {
                    return;
                }

                _zoomableDistance = Distance(_pinchPoints[0], _pinchPoints[1]);
                _isPinchTouch = true;
                e.Handled = true;
            }
        }
        DocumentScrollViewer.PanningMode = PanningMode.Both;
        base.OnTouchDown(e);
    }

    /// <summary>
    /// The first-touch time is reset only when more than 200 ms have passed, so a quick lift and
    /// touch is still timed against the earlier touch.
    /// </summary>
    protected override void OnTouchUp(TouchEventArgs e)
    {
        if (e.Timestamp - _firstTouchTimeStamp > TOUCH_DELAY)
        {
            _firstTouchTimeStamp = 0;
        }
        _pinchPoints.Clear();
        DocumentScrollViewer.PanningMode = PanningMode.None;
        _isPinchTouch = false;
    }

    /// <summary>
    /// During a pinch, a move within 5 px of a stored finger position is taken as that finger
    /// moving: the zoom is stepped from its distance to the other finger and the stored position is
    /// updated. Moves farther from both stored points are ignored.
    /// </summary>
    protected override void OnTouchMove(TouchEventArgs e)
    {
        var current = e.TouchDevice.GetTouchPoint(this).Position;
        if (_isPinchTouch)
        {
            for (var i = 0; i < 2; i++)
            {
                if (_pinchPoints.Count < 2)
                {
                    return;
                }
                var distanceToStart = Distance(_pinchPoints[i], current);

                if (distanceToStart < 5 && distanceToStart > 0.01)
                {
                    var distanceToAnother = Distance((i == 0) ? _pinchPoints[1] : _pinchPoints[0], current);
                    ChangeZoomFromTouch(distanceToAnother);
                    _pinchPoints[i] = new Point(current.X, current.Y);
                }
            }
            e.Handled = true;
        }
        else
        {
            base.OnTouchMove(e);
        }
    }

    /// <summary>
    /// Queued on the dispatcher. Each step changes Zoom by a factor of 1 ± 2 / distance only when
    /// the distance changed by more than 1.5 px: at 200 px apart Zoom 100 becomes 101 or 99. The
    /// baseline is updated in every case.
    /// </summary>
    private void ChangeZoomFromTouch(double currentDistance)
    {
        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
        {
            if (Math.Abs(_zoomableDistance - currentDistance) > 1.5)
            {
                if (_zoomableDistance < currentDistance)
                {
                    Zoom *= (1 + (1 / _zoomableDistance) * 2);
                }
                else
                {
                    Zoom *= (1 - (1 / _zoomableDistance) * 2);
                }
            }
            _zoomableDistance = currentDistance;
        }));
    }

    /// <summary>
    /// Euclidean distance between two points.
    /// </summary>
    private static double Distance(Point p, Point q)
    {
        var dx = p.X - q.X;
        var dy = p.Y - q.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    #endregion Touch Zoom

    #region Page Content

    /// <summary>
    /// Canvases live in the Grid that is the visual of the FixedPage's VisualBrush background; null
    /// is returned both when that structure is absent and when it holds no CanvasControl.
    /// </summary>
    private static List<CanvasControl> FindCanvasChild(FixedPage fixedPage)
    {
        if (fixedPage.Background is not VisualBrush background)
            return null;

        if (background.Visual is not Grid grid) 
            return null;

        var controls = grid.Children.OfType<CanvasControl>().ToList();
        return controls.Count == 0 ? null : controls;
    }

    /// <summary>
    /// Builds the tile canvas for a page that has none, sized to the FixedPage's desired size, and
    /// waits for stamps before attaching it. After the await it checks again that the view still
    /// shows this page and that no other canvas was attached meanwhile; in either case the new
    /// canvas is stopped.
    /// </summary>
    private async Task AddCanvasChildAsync(FixedPage fixedPage, DocumentPageView documentPageView,
        int pageNumber, bool needDeleteOldTiles, System.Threading.CancellationToken cancellationToken)
    {
        if (fixedPage == null || FindCanvasChild(fixedPage) != null)
        {
            return;
        }

        var tileMakerFactory = new CanvasTileMakerFactory();
        var canvasControl = new CanvasControl(_tilesManager, fixedPage, tileMakerFactory);
        canvasControl.Measure(fixedPage.DesiredSize);
        canvasControl.Arrange(new Rect(new Point(), fixedPage.DesiredSize));
        canvasControl.UpdateLayout();
        var grid = new Grid();
        grid.Children.Add(canvasControl);
        try
        {
            if (_stampAdornerManager != null)
            {
                await _stampAdornerManager.AddStampsAsync(documentPageView, cancellationToken);
            }
            cancellationToken.ThrowIfCancellationRequested();
        }
        catch (System.OperationCanceledException)
        {
            // The canvas is stopped before the cancellation is rethrown; UpdateImageAsync catches
            // it.
            canvasControl.Stop();
            throw;
        }
        if (documentPageView.PageNumber != pageNumber)
        {
            // another rendering of this page started while the stamps loaded
            canvasControl.Stop();
            return;
        }
        if (FindCanvasChild(fixedPage) != null)
        {
            // while the stamps loaded, the page got its own canvas; don't duplicate it
            canvasControl.Stop();
            UpdateExistingCanvasControls(documentPageView, fixedPage, needDeleteOldTiles);
            return;
        }
        // The text selection behaviour initialises its content in the same grid as the tiles.
        _textSelectionBehavior.InitPageContent(grid, fixedPage, documentPageView);
        var visualBrush = new VisualBrush(grid)
        {
            Stretch = Stretch.None,
            ViewboxUnits = BrushMappingMode.Absolute
        };
        var viewBoxSize = new Rect(0, 0, fixedPage.DesiredSize.Width, fixedPage.DesiredSize.Height);
        // Translating (0, 0) from this viewer to itself yields (0, 0), so the viewbox covers the
        // page size from its top-left corner.
        visualBrush.Viewbox = new Rect(TranslatePoint(new Point(0, 0), this), viewBoxSize.Size);
        fixedPage.Background = visualBrush;
        // Pushes the current viewport geometry into the freshly attached canvas so it starts with
        // the right tiles.
        UpdateExistingCanvasControls(documentPageView, fixedPage, needDeleteOldTiles);
    }

    /// <summary>
    /// Асинхронный метод отрисовки тайлов на странице: вместо полного ре-рендеринга страницы FixedPage
    /// обновляет тайлы на уже отрисованной странице, а при их отсутствии добавляет новый слой тайлов.
    /// </summary>
    /// <param name="documentPageView">Страница (у неё задаётся Background, что отрисовывается именно она)</param>
    /// <param name="needDeleteOldTiles">Чуть подробнее в комментариях к методу UpdateExistingCanvasControls</param>
    /// <returns>В основном для отслеживания итога выполнения метода (Completed, Faulted и т.д.)</returns>
    private async Task UpdateImageAsync(DocumentPageView documentPageView, bool needDeleteOldTiles)
    {
        // Returns without work while there is no document, for zero-sized views and for missing
        // pages.
        if (Document == null)
        {
            return;
        }

        if (Math.Abs(documentPageView.ActualWidth) < 0.0001 ||
            Math.Abs(documentPageView.ActualHeight) < 0.0001)
        {
            return;
        }

        if(IsPageMissing(documentPageView)) 
        {
            return;
        }

        var pageNumber = documentPageView.PageNumber;
        // The FixedPage is taken from the paginator for this page number, not from the view's
        // DocumentPage.
        var fixedPage = Document.DocumentPaginator.GetPage(pageNumber).Visual as FixedPage;
        if (fixedPage == null)
        {
            return;
        }
        // The token of this update is passed to AddCanvasChildAsync; Clear cancels outstanding
        // updates through CancelAll, and cancellation is swallowed below.
        using (var pageUpdate = _pageUpdates.BeginUpdate(fixedPage))
        {
             try 
            {
                // Обновляем существующие тайлы, а при их отсутствии добавляем новые.
                if (!UpdateExistingCanvasControls(documentPageView, fixedPage, needDeleteOldTiles))
                    await AddCanvasChildAsync(fixedPage, documentPageView, pageNumber, needDeleteOldTiles, pageUpdate.Token);
            }
            catch (System.OperationCanceledException)
            {
                // this page is no longer the current rendering of this view
            }
        }
    }

   
    /// <summary>
    /// Метод обновляет "тайлы" на документе. "Тайлы" - кусочки изображения страницы в определённом масштабе.
    /// Этот метод не создаёт заново страницу документа, вместо этого идёт поиск контентного виджета (CanvasControl),
    /// и передаётся информация об изменении размеров окна прокрутки, прокрутке страницы и т.д, всё это с целью
    /// заставить виджет отрисовать ещё какие-то тайлы или удалить ненужные. 
    /// </summary>
    private bool UpdateExistingCanvasControls(DocumentPageView documentPageView, FixedPage fixedPage, bool needDeleteOldTiles)
    {
        // Computed before looking for canvases; GetPageStates calls UpdateLayout on every call.
        GetPageStates(documentPageView, fixedPage, out var topOffset, out var leftOffset, out var fittableSize, out var fixedPageWidthScaled,
            out var fixedPageHeightScaled, out var rScale);

        // Returns true once every canvas received the page number, offsets, visible size and
        // scale; false tells the caller to create the canvas.
        var canvasControls = FindCanvasChild(fixedPage);
        if (canvasControls != null)
        {
            foreach (var c in canvasControls)
            {
                c.ChangePageView(documentPageView.PageNumber, topOffset, leftOffset, fittableSize, rScale, fixedPageWidthScaled,
                    fixedPageHeightScaled, needDeleteOldTiles);
            }

            return true;
        }

        return false;
    }

    private void UpdateImages(bool needDeleteOldTiles)
    {
        if (PageViews.Count < 1)
        {
            return;
        }

        // Started before the queued work so pages still blank after the update get their
        // indicator.
        QueuePageLoadingCheck(); // new pages may arrive to show that they're still loading
        // Refreshes after a zoom, which drop old tiles, run at Input priority; other refreshes
        // wait for SystemIdle.
        var priority = needDeleteOldTiles ? DispatcherPriority.Input : DispatcherPriority.SystemIdle;
        // The async lambda runs as an async void Action; each view's exception is logged so one
        // failing page does not stop the others.
        Dispatcher.BeginInvoke(priority, new Action(async () =>
        {
            foreach (DocumentPageView view in PageViews)
            {
                try
                {
                    await UpdateImageAsync(view, needDeleteOldTiles);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
        }));
    }

    /// <summary>
    /// Public entry point for a tile refresh of the shown pages.
    /// </summary>
    public void UpdateTiles(bool needDeleteOldTiles = false)
    {
        UpdateImages(needDeleteOldTiles);
    }

    #endregion

    #region Events

    

    /// <summary>
    /// Stops canvases of views that left, starts those of current views, hooks Loaded on views not
    /// yet loaded and refreshes the tiles.
    /// </summary>
    protected override void OnPageViewsChanged()
    {
        base.OnPageViewsChanged();

        foreach (var documentPageView in _oldPageViews.Except(PageViews).ToList())
        {
            OnPageViewUnloaded(documentPageView);
        }
        foreach (var documentPageView in PageViews)
        {
            OnPageViewLoaded(documentPageView);
        }

        foreach (var documentPageView in PageViews.Where(documentPageView => !documentPageView.IsLoaded))
        {
            // Removing before adding keeps a single subscription when PageViews changes several
            // times before a view loads.
            documentPageView.Loaded -= DocumentPageViewLoaded;
            documentPageView.Loaded += DocumentPageViewLoaded;
        }

        _oldPageViews = PageViews;
        UpdateImages(false);
    }

    /// <summary>
    /// Runs for each page view as it loads: creates its tiles if missing and attaches a PageAdorner
    /// bound to every editing property of the viewer. Views of another paginator and views without
    /// an adorner layer return early and keep the Loaded subscription, so a later load can retry.
    /// </summary>
    public async void DocumentPageViewLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!(sender is DocumentPageView documentPageView))
                return;

            if (Document == null || !documentPageView.DocumentPaginator.Equals(Document.DocumentPaginator))
                return;

            var adornerLayer = AdornerLayer.GetAdornerLayer(documentPageView);
            if (adornerLayer == null)
                return;

            documentPageView.Loaded -= DocumentPageViewLoaded;

            if (!IsPageMissing(documentPageView))
            {
                // Монтируем тайлы сразу при загрузке страницы.
                var initialPage = documentPageView.DocumentPaginator.GetPage(documentPageView.PageNumber).Visual as FixedPage;
                // Tiles are created now when the page has no children or no canvas yet.
                if (initialPage != null && (initialPage.Children.Count == 0 || FindCanvasChild(initialPage) == null))
                {
                    await UpdateImageAsync(documentPageView, false);
                }
            }

            var adorner = new PageAdorner(documentPageView);
            adorner.PathAdded += RedPencilAdornerPathAdded;
            // Each binding has this viewer as its source, so one mode change reaches the adorners
            // of all loaded pages.
            var bindingToIsEditingEnabled = new Binding("IsRedPencilModeEnabled")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.IsEditingEnabledProperty, bindingToIsEditingEnabled);

            var bindingToIsRedPencilEnabled = new Binding("IsRedPencilLineModeEnabled")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.IsRedPencilLineEnabledProperty, bindingToIsRedPencilEnabled);

            var bindingToIsRedFigureEnabled = new Binding("IsRedFigureModeEnabled")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.IsRedFigureEnabledProperty, bindingToIsRedFigureEnabled);

            var bindingToIsLineEndings = new Binding("LineEndings")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.LineEndingsProperty, bindingToIsLineEndings);

            var bindingToIsDrawingMode = new Binding("DrawingMode")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.DrawingModeProperty, bindingToIsDrawingMode);

            var bindingToIsMarkupStrokeColor = new Binding("MarkupStrokeColor")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.MarkupStrokeColorProperty, bindingToIsMarkupStrokeColor);

            var bindingToIsMarkupStrokeThickness = new Binding("MarkupStrokeThickness")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.MarkupStrokeThicknessProperty, bindingToIsMarkupStrokeThickness);

            var bindingToIsTextNoteModeEnabled = new Binding("IsTextNoteModeEnabled")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.IsTextNoteModeEnabledProperty, bindingToIsTextNoteModeEnabled);

            var bindingToIsTextStickyNoteModeEnabled = new Binding("IsTextStickyNoteModeEnabled")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.IsTextStickyNoteModeEnabledProperty, bindingToIsTextStickyNoteModeEnabled);

            var bindingAreaCalculationModeEnabled = new Binding("IsAreaCalculationModeEnabled")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.IsAreaCalculationModeEnabledProperty, bindingAreaCalculationModeEnabled);

            var bindingLengthCalculationModeEnabled = new Binding("IsLengthCalculationModeEnabled")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.IsLengthCalculationModeEnabledProperty, bindingLengthCalculationModeEnabled);

            var bindingChainCalculationModeEnabled = new Binding("IsChainCalculationModeEnabled")
            {
                Source = this
            };

            BindingOperations.SetBinding(adorner, PageAdorner.IsChainCalculationModeEnabledProperty, bindingChainCalculationModeEnabled);


            // A reloaded page replaces its adorner in the map; the previous one is detached from
            // PathAdded so it stops raising StrokeAdded.
            if (_dictionaryPageAdorners.ContainsKey(documentPageView.PageNumber))
            {
                _dictionaryPageAdorners[documentPageView.PageNumber].PathAdded -=
                    RedPencilAdornerPathAdded;
                _dictionaryPageAdorners[documentPageView.PageNumber] = adorner;
            }
            else
            {
                _dictionaryPageAdorners.Add(documentPageView.PageNumber, adorner);
            }

            adornerLayer.Add(adorner);

            _pageAdorners.Add(adorner);

            var pageSize = GetPageSize(documentPageView.PageNumber);
            // Keeps the widest page size seen among loaded pages.
            _maxLoadedPagesWidth = Math.Max(_maxLoadedPagesWidth, pageSize.Width);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Re-raises strokes drawn on any page adorner as StrokeAdded with this viewer as sender.
    /// </summary>
    internal void RedPencilAdornerPathAdded(object sender, AddedPathEventArgs e)
    {
        _strokeAddedEvent.Raise(this, e);
    }

    /// <summary>
    /// Middle-button press starts drag scrolling: it records the position, saves the local
    /// ForceCursor value, shows the ScrollAll cursor and captures the mouse.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        _textSelectionBehavior.OnMouseDown(e);
        if (e.MiddleButton == MouseButtonState.Pressed)
        {
            _lastDragScrollPoint = e.GetPosition(this);
            _forceCursorValue = ReadLocalValue(ForceCursorProperty);
            ForceCursor = true;
            Cursor = Cursors.ScrollAll;
            CaptureMouse();
        }
        base.OnPreviewMouseDown(e);
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
        _textSelectionBehavior.OnMouseMove(e);
        var sv = GetPartContentHost();
        if (sv != null && IsMouseCaptured && e.MiddleButton == MouseButtonState.Pressed)
        {
            var newPos = e.GetPosition(this);
            // The content follows the mouse: moving 20 px right lowers the horizontal offset by
            // 20.
            sv.ScrollToHorizontalOffset(sv.HorizontalOffset - newPos.X + _lastDragScrollPoint.X);
            sv.ScrollToVerticalOffset(sv.VerticalOffset - newPos.Y + _lastDragScrollPoint.Y);
            _lastDragScrollPoint = newPos;
        }

        // Re-arms the one-shot scroll revert on each move while the left button is held.
        if (_oneMoreWasMousePressed)
        {
            _wasMousePressed = true;
        }
        base.OnPreviewMouseMove(e);
    }

    /// <summary>
    /// Ending a middle drag restores the arrow cursor, releases capture and puts ForceCursor back,
    /// clearing it when there was no local value.
    /// </summary>
    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
        _textSelectionBehavior.OnMouseUp(e);
        if (IsMouseCaptured && e.ChangedButton == MouseButton.Middle)
        {
            Cursor = Cursors.Arrow;
            ReleaseMouseCapture();
            if (_forceCursorValue == DependencyProperty.UnsetValue)
                ClearValue(ForceCursorProperty);
            else
                SetValue(ForceCursorProperty, _forceCursorValue);
        }
        base.OnPreviewMouseUp(e);
    }

    /// <summary>
    /// Presses on Glyphs do not arm the scroll revert; presses whose device target is a Border
    /// disarm it. The zoom is recorded so a later zoom can be told apart from a scroll.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        _specialZoomValue = Zoom;
        if (!(e.Source is Glyphs))
        {
            _wasMousePressed = true;
            _oneMoreWasMousePressed = true;
        }
        if (e.Device.Target is Border)
        {
            _wasMousePressed = false;
            _oneMoreWasMousePressed = false;
        }
        _mouseDownChangedEvent.Raise(this, e);
        base.OnPreviewMouseLeftButtonDown(e);
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        _oneMoreWasMousePressed = false;
        base.OnPreviewMouseLeftButtonUp(e);
    }
    
   

    /// <summary>
    /// A right click on empty viewer space removes the page border; one on a page moves the border
    /// there. A source outside any page leaves the current border in place.
    /// </summary>
    protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
    {
        var documentPageView = GetDocumentPageView(e.Source as DependencyObject);

        if (e.Source is DocumentViewerEx)
        {
            RemovePageBorderAdornerFromPage();
        }
        else
        {
            AddPageBorderAdornerToPage(documentPageView);
        }

        _mouseDownChangedEvent.Raise(this, e);
        base.OnPreviewMouseRightButtonDown(e);
    }

    /// <summary>
    /// Marks left clicks handled without calling the base handler, so neither the base handling nor
    /// bubbling parents see them.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        e.Handled = true;
    }

    public event EventHandler SearchRequested;

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Modifiers must be exactly Control, so Ctrl+Shift+C and Ctrl+Shift+F go to the base
        // handler.
        if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
        {
            _textSelectionBehavior.CopySelectedText();
            e.Handled = true;
        }
        else if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
        {
            SearchRequested?.Invoke(this, EventArgs.Empty);
            e.Handled = true;
        }
        else
        {
            base.OnPreviewKeyDown(e);
        }
    }
    /// <summary>
    /// Ищет страницу документа, которой принадлежит элемент.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    private static DocumentPageView GetDocumentPageView(DependencyObject element)
    {
        // Walks up the visual tree and stops at this viewer, so elements outside any page give
        // null.
        while (element != null && !(element is DocumentViewerEx))
        {
            if (element is DocumentPageView view)
            {
                return view;
            }
            element = VisualTreeHelper.GetParent(element);
        }

        return null;
    }

    /// <summary>
    /// Removes every PageBorderAdorner on the page the current border adorns, not only the tracked
    /// one, then forgets the reference.
    /// </summary>
    private void RemovePageBorderAdornerFromPage()
    {
        if (PageBorderAdorner == null)
            return;

        if (PageBorderAdorner.AdornedElement is DocumentPageView pageView)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(pageView);

            if (layer != null)
            {
                Adorner[] adorners = layer.GetAdorners(pageView);
                if (adorners != null)
                {
                    foreach (var toroDecorator in adorners.OfType<PageBorderAdorner>())
                    {
                        layer.Remove(toroDecorator);
                    }
                }
            }
        }

        PageBorderAdorner = null;
    }

    /// <summary>
    /// Only one border exists at a time; the old one is removed first. Visibility follows
    /// IsPageBorderRequired.
    /// </summary>
    private void AddPageBorderAdornerToPage(DocumentPageView documentPageView)
    {
        if (documentPageView == null)
        {
            return;
        }

        RemovePageBorderAdornerFromPage();

        PageBorderAdorner = new PageBorderAdorner(documentPageView);
        var binding = new Binding("IsPageBorderRequired")
        {
            Source = this,
            Converter = new BooleanToVisibilityConverter(),            
        };

        PageBorderAdorner.SetBinding(VisibilityProperty, binding);

        AdornerLayer layer = AdornerLayer.GetAdornerLayer(documentPageView);
        // Without an adorner layer the border is kept as PageBorderAdorner but not shown, and
        // SelectedPageViewNumber is left unchanged.
        if (layer == null)
            return;
        layer.Add(PageBorderAdorner);

        SelectedPageViewNumber = documentPageView.PageNumber;
    }

    /// <summary>
    /// Routed event wrapper around ZoomChangedEvent.
    /// </summary>
    public event RoutedEventHandler ZoomChanged
    {
        add { AddHandler(ZoomChangedEvent, value); }
        remove { RemoveHandler(ZoomChangedEvent, value); }
    }

    #endregion

    /// <summary>
    /// Tears the viewer down: detaches its handlers, cancels pending page requests before dropping
    /// the document, cancels tile updates and clears all page adorners.
    /// </summary>
    public void Clear()
    {
        PreviewKeyDown -= DocumentViewerEx_PreviewKeyDown;
        ZoomChanged -= DocumentViewerEx_ZoomChanged;
        Loaded -= OnLoaded;
        Unloaded -= OnUnloaded;
        _ownerWindow?.RemoveHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OwnerWindowPreviewMouseDown));
        _ownerWindow = null;
        Dispatcher.Hooks.OperationPosted -= _dispatcherHook;
        RemoveHandler(Hyperlink.RequestNavigateEvent, _hyperLinkClickHandler);

        _cachedPages.Clear();
        foreach (var adorner in _dictionaryPageAdorners.Values)
        {
            adorner.PathAdded -= RedPencilAdornerPathAdded;
        }
        _dictionaryPageAdorners.Clear();

        if (DocumentScrollViewer != null)
        {
            DocumentScrollViewer.ScrollChanged -= scrollViewer_ScrollChanged;
        }

        if (Document != null)
        {
            foreach (var documentPageView in PageViews)
            {
                // Pending asynchronous page requests of each view are cancelled while the
                // paginator is still reachable through Document.
                Document.DocumentPaginator.CancelAsync(documentPageView);
            }

            Document = null;
        }

        _pageUpdates.CancelAll();

        foreach (var adorner in _pageAdorners)
        {
            adorner.Clear();
        }
        _pageAdorners.Clear();
        GC.Collect();
    }

    /// <summary>
    /// Enabling select mode through OnStatesChanged turns every other mode off and raises
    /// StatesChanged.
    /// </summary>
    public void DropCommands()
    {
        OnStatesChanged(IsSelectModeEnabledProperty, true);
    }

    public void ClearAndRemovePageAdorner()
    {
        foreach (var adorner in _pageAdorners)
        {
            adorner.Clear();
        }
        _pageAdorners.Clear();
    }

    /// <summary>
    /// With justScroll the offsets are applied after short delays; otherwise the point is kept and
    /// applied by the scroll handler, multiplied by Zoom, at the next ScrollChanged with a zoom
    /// other than 100.
    /// </summary>
    public void ScrollToPoint(Point point, bool justScroll)
    {
        _pointOfAddaptiveScroll = point;
        if (justScroll)
        {
            // Fire-and-forget; the task is not observed.
            _ = JustScrollAsync(point);
        }
        else
        {
            _adaptiveScroll = true;
        }
    }

    private async Task JustScrollAsync(Point point)
    {
        // This method is needed to make a delayed scrolling when elements appear or disappear from the pagePanelView. It is needed for example when drawing mode is turned on or off.
        await Task.Delay(100);
        // Horizontal offset first, vertical 100 ms later.
        DocumentScrollViewer.ScrollToHorizontalOffset(point.X);
        await Task.Delay(100);
        DocumentScrollViewer.ScrollToVerticalOffset(point.Y);
    }

    #region Zoom to Graphic element

    /// <summary>
    /// Navigates to the element's page and zooms to the element once its page view is loaded,
    /// waiting for PageViewsChanged and Loaded when the view does not exist yet.
    /// </summary>
    public void ZoomToGraphicElement(GraphicLayerElementAdorner graphicElementAdorner)
    {
        var graphicElement = graphicElementAdorner.GraphicLayerElement;
        // The rendering of the page may happen here. Therefore do not ask the elements of the page before the ViewPageNumber update and call of the GoToPage method

        #region Go to page

        if (ViewPageNumber != graphicElement.PageNumber + 1)
        {
            GoToPage(graphicElement.PageNumber + 1);
        }

        #endregion Go to page

        var page = PageViews.FirstOrDefault(p => p.PageNumber == graphicElement.PageNumber && p.IsLoaded);
        if (page != null)
        {
            ProcessZoomToElement(graphicElementAdorner);
        }
        // The page elements are just created.
        else
        {
            // This handler is removed once the page view of the element appears.
            void OnPageViewsChanged(object sender, EventArgs args)
            {
                var loadedPage = PageViews.FirstOrDefault(p => p.PageNumber == graphicElement.PageNumber);
                if (loadedPage == null)
                {
                    return;
                }
                // The handler removes itself once a view for the page is present, so it fires for
                // that one change only.
                PageViewsChanged -= OnPageViewsChanged;

                void OnPageLoadedHandler(object s, RoutedEventArgs e) 
                {
                    loadedPage.Loaded -= OnPageLoadedHandler;
                    ProcessZoomToElement(graphicElementAdorner);
                }

                if (!loadedPage.IsLoaded)
                {
                    loadedPage.Loaded += OnPageLoadedHandler;
                }
                else
                {
                    OnPageLoadedHandler(loadedPage, null);
                }
            }

            PageViewsChanged += OnPageViewsChanged;
        }
    }

    /// <summary>
    /// Scrolls only when the page view is already loaded; the point is placed 35% down the viewport
    /// and centred horizontally.
    /// </summary>
    public void ScrollToPoint(Point diffPositionPoint, int pageIndex)
    {
        if (PageViews.Any(p => p.PageNumber == pageIndex && p.IsLoaded))
        {
            ScrollTo(pageIndex, diffPositionPoint.X, diffPositionPoint.Y, 0.35);
        }
    }

    #endregion Zoom to Graphic element

    /// <summary>
    /// The whole accumulated log is written to HelpText on every call, so it grows until ClearLog.
    /// </summary>
    public void AppendLog(string log)
    {
        _log.AppendLine(log);
        // Exposed through UI Automation as the viewer's help text.
        SetValue(AutomationProperties.HelpTextProperty, _log.ToString());
    }

    public void ClearLog()
    {
        _log.Clear();
    }

    public void CopySelectedText()
    {
        _textSelectionBehavior.CopySelectedText();
    }

    public bool IsTextSelected()
    {
        return _textSelectionBehavior.IsTextSelected(this);
    }

    /// <summary>
    /// Without a behaviour the outputs are page -1 and a default area, and false is returned.
    /// </summary>
    public bool TryGetImageSelection(out int pageIndex, out FZRectangle area)
    {
        if (_textSelectionBehavior != null)
            return _textSelectionBehavior.TryGetImageSelection(out pageIndex, out area);
        pageIndex = -1;
        area = default(FZRectangle);
        return false;
    }

    public void SelectTextInArea(int pageIndex, FZRectangle area)
    {
        _textSelectionBehavior.SelectTextInArea(pageIndex, area);
    }

    /// <summary>
    /// Without a behaviour the outputs are page -1 and a null table, and false is returned.
    /// </summary>
    public bool TryGetTableSelection(out int pageIndex, out PageTable table)
    {
        if (_textSelectionBehavior != null)
            return _textSelectionBehavior.TryGetTableSelection(out pageIndex, out table);
        pageIndex = -1;
        table = null;
        return false;
    }

    public void SelectTable(int pageIndex, PageTable table)
    {
        _textSelectionBehavior?.SelectTable(pageIndex, table);
    }

    /// <summary>
    /// Only pages currently shown have their text note quads removed.
    /// </summary>
    public void OnAnnotationRemoved(Guid annotationId)
    {
        foreach (var documentPageView in PageViews)
        {
            var fixedPage = documentPageView.DocumentPage.Visual as FixedPage;
            if (fixedPage != null)
                AnnotationQuadsControl.GetAnnotationQuadsControl(fixedPage)?.RemoveTextNote(annotationId);
        }
    }

    public void GoToPage(int pageIndex)
    {
        // Cleared so the scroll caused by this navigation is not reverted as a post-click scroll.
        _wasMousePressed = false;
        base.GoToPage(pageIndex);
    }

    /// <summary>
    /// pageIndex is zero-based; x and y are in page units and end up centred horizontally and at
    /// half the viewport height.
    /// </summary>
    public void GoToPageAndScroll(int pageIndex, double x, double y)
    {
        ScrollTo(pageIndex, x, y);
    }

    /// <summary>
    /// Once set, AddCanvasChildAsync awaits stamps for each new page canvas before attaching it.
    /// </summary>
    public void SetStampAdornerManager(IPdfStampsAdornerManager stampAdornerManager)
    {
        _stampAdornerManager = stampAdornerManager;
    }

    #region Zoom to Annotation

    /// <summary>
    /// Navigates to the annotation's page and zooms to its adorner, matched by MarkupId among the
    /// annotation's adorners, using the annotation's position at scale 1.
    /// </summary>
    public void ZoomToAnnotation(IAnnotationAdornerHelper adornerHelper, AnnotationContainer annotation)
    {
        var pageNumber = annotation.PageNumber;

        #region Go to page

        if (ViewPageNumber != pageNumber + 1)
        {
            GoToPage(pageNumber + 1);
        }

        #endregion Go to page

        var page = PageViews.FirstOrDefault(p => p.PageNumber == pageNumber && p.IsLoaded);
        if (page != null)
        {
            var adorner = adornerHelper
                .GetAnnotationAdorners(annotation.AnnotationId)
                .OfType<IBaseAdorner>()
                .FirstOrDefault(x => x.MarkupId == annotation.Id);
            // An annotation without a matching adorner leaves the zoom unchanged.
            if (adorner == null) return;
            var point = annotation.GetPosition();
            ProcessZoomToElement(pageNumber, 1, 1, point.X, point.Y, adorner);
        }
        // The page elements are just created.
        else
        {
            void OnPageViewsChanged(object sender, EventArgs args)
            {
                var loadedPage = PageViews.FirstOrDefault(p => p.PageNumber == pageNumber);
                if (loadedPage == null) return;
                PageViewsChanged -= OnPageViewsChanged;

                void OnPageLoadedHandler(object s, RoutedEventArgs e)
                {
                    loadedPage.Loaded -= OnPageLoadedHandler;
                    // Here the adorners are looked up by annotation and page number.
                    var adorner = adornerHelper
                        .GetAnnotationAdorners(annotation.AnnotationId, pageNumber)
                        .OfType<IBaseAdorner>()
                        .FirstOrDefault(x => x.MarkupId == annotation.Id);
                    if (adorner == null) return;
                    var point = annotation.GetPosition();
                    ProcessZoomToElement(pageNumber, 1, 1, point.X, point.Y, adorner);
                }

                if (!loadedPage.IsLoaded)
                {
                    loadedPage.Loaded += OnPageLoadedHandler;
                }
                else
                {
                    OnPageLoadedHandler(loadedPage, null);
                }
            }

            PageViewsChanged += OnPageViewsChanged;
        }
    }

    /// <summary>
    /// Waits until the element is loaded so its actual size is known, then zooms using the
    /// element's scale and the corner link point computed from the document size.
    /// </summary>
    private void ProcessZoomToElement(GraphicLayerElementAdorner graphicElementAdorner)
    {
        var graphicElement = graphicElementAdorner.GraphicLayerElement;
        var adornerContent = graphicElement.GraphicLayerElementContent;

        #region Get element

        var element = adornerContent.Element;
        if (element == null)
        {
            return;
        }

        #endregion Get element

        void ElementOnLoaded(object sender, RoutedEventArgs args)
        {
            if (!(sender is FrameworkElement element))
            {
                return;
            }

            element.Loaded -= ElementOnLoaded;

            var linkPoint = graphicElementAdorner.GraphicLayerElementControl.GetGraphicElementCornerLink(
                new Size(GetDocumentWidth(), GetDocumentHeight()) );
            ZoomTo(graphicElement.PageNumber, graphicElement.Scale.X, graphicElement.Scale.Y, linkPoint.X, linkPoint.Y,
                    element.ActualWidth, element.ActualHeight);
        }

        if (!element.IsLoaded)
        {
            element.Loaded += ElementOnLoaded;
        }
        else
        {
            ElementOnLoaded(element, null);
        }
    }

    /// <summary>
    /// Waits for the adorner to report loaded, since its width and height are only meaningful then.
    /// </summary>
    private void ProcessZoomToElement(int pageNumber, double scaleX, double scaleY, double x, double y, IBaseAdorner annotationAdorner)
    {
        if (annotationAdorner == null)
        {
            return;
        }

        void ElementOnLoaded(object sender, EventArgs args)
        {
            annotationAdorner.AdornerLoaded -= ElementOnLoaded;
            var w = annotationAdorner.AdornerWidth;
            var h = annotationAdorner.AdornerHeight;
            ZoomTo(pageNumber, scaleX, scaleY, x, y, w, h);
        }

        if (!annotationAdorner.IsAdornerLoaded)
        {
            annotationAdorner.AdornerLoaded += ElementOnLoaded;
        }
        else
        {
            ElementOnLoaded(annotationAdorner, null);
        }
    }

    /// <summary>
    /// Масштабирует документ под графический объект и прокручивает к нему.
    /// </summary>
    /// <param name="pageNumber">Номер страницы</param>
    /// <param name="scaleX">Масштаб графического объекта по X</param>
    /// <param name="scaleY">Масштаб графического объекта по Y</param>
    /// <param name="x">Координата X</param>
    /// <param name="y">Координата Y</param>
    /// <param name="width">Ширина графического объекта</param>
    /// <param name="height">Высота графического объекта</param>
    private void ZoomTo(int pageNumber, double scaleX, double scaleY, double x, double y, double width, double height)
    {
        var elementSize = new Size(width * scaleX, height * scaleY);
        var docSize = new Size(GetDocumentWidth(), GetDocumentHeight());
        var viewerSize = new Size(DocumentScrollViewer.ActualWidth, DocumentScrollViewer.ActualHeight);
        var extentSize = new Size(DocumentScrollViewer.ExtentWidth, DocumentScrollViewer.ExtentHeight);
        // A factor relative to the current zoom, multiplied by PluginZoomScale and applied to
        // Zoom.
        var scale = GetScaleForAdorner(elementSize, docSize, viewerSize, extentSize);
        scale *= PluginZoomScale;
        Zoom *= scale;

        // Scrolls after the zoom so positions are computed at the new scale.
        ScrollTo(pageNumber, x, y);
    }

    /// <summary>
    /// Places the point at half the viewport height.
    /// </summary>
    public void ScrollTo(int pageIndex, double x, double y)
    {
        ScrollTo(pageIndex, x, y, 0.5);
    }

    /// <summary>
    /// pageIndex is zero-based while GoToPage is one-based. Scrolling waits until the FixedPage is
    /// loaded; the vertical offset is set before the horizontal one.
    /// </summary>
    public void ScrollTo(int pageIndex, double x, double y, double verticalFraction)
    {
        GoToPage(pageIndex + 1);

        var page = GetPage(pageIndex);
        var fixedPage = (FixedPage)page.Visual;

        WhenLoaded(fixedPage, () => {
            ScrollToY(fixedPage, y, verticalFraction);
            ScrollToX(fixedPage, x);
        });
    }

    /// <summary>
    /// Runs the action now for a loaded element, otherwise once on its next Loaded event; the
    /// handler removes itself before running.
    /// </summary>
    private static void WhenLoaded(FrameworkElement element, Action action)
    {
        if (element.IsLoaded)
        {
            action();
            return;
        }

        RoutedEventHandler handler = null;
        handler = (_, _) =>
        {
            element.Loaded -= handler;
            action();
        };

        element.Loaded += handler;
    }

    /// <summary>
    /// Page top at −500 in the scroll viewer, y = 400 at Zoom 150 (600 px), viewport 800 and
    /// fraction 0.5: diff = −500 + 600 − 400 = −300, so offset 2000 becomes 1700; results clamp to
    /// 0.
    /// </summary>
    private void ScrollToY(FixedPage fixedPage, double y, double verticalFraction)
    {
        var point = fixedPage.TranslatePoint(new Point(), DocumentScrollViewer);
        // position of the element top relative the document scroll origin
        var diffY = point.Y + y * Zoom / 100 - DocumentScrollViewer.ViewportHeight * verticalFraction;
        var verticalOffset = Math.Max(0, DocumentScrollViewer.VerticalOffset + diffY);
        DocumentScrollViewer.ScrollToVerticalOffset(verticalOffset);
    }

    private void ScrollToX(FixedPage fixedPage, double x)
    {
        const double horizontalCenterV = 0.5;
        var point = fixedPage.TranslatePoint(new Point(), DocumentScrollViewer);
        // Centres on ActualWidth of the scroll viewer, which includes a visible vertical scroll
        // bar, rather than on ViewportWidth.
        var diffX = point.X + x * Zoom / 100 - DocumentScrollViewer.ActualWidth * horizontalCenterV;
        var horizontalOffset = Math.Max(0, DocumentScrollViewer.HorizontalOffset + diffX);
        DocumentScrollViewer.ScrollToHorizontalOffset(horizontalOffset);
    }

    /// <summary>
    /// Scales the document to the viewer as the element would fill it and compares with the current
    /// extent, taking the smaller axis. Document 1000×3000, viewer 800×600, element 200×100 give
    /// 4000×18000; with extent 2000×6000 the ratios are 2 and 3, so 2 is returned.
    /// </summary>
    private static double GetScaleForAdorner(Size adornerSize, Size docSize, Size viewerActualSize, Size viewerExtentSize)
    {
        var adornerOnViewer = new Size(docSize.Width * viewerActualSize.Width / adornerSize.Width,
            docSize.Height * viewerActualSize.Height / adornerSize.Height);
        var horizontalScale = adornerOnViewer.Width / viewerExtentSize.Width;
        var verticalScale = adornerOnViewer.Height / viewerExtentSize.Height;
        return Math.Min(horizontalScale, verticalScale);
    }

    #endregion Zoom to Annotation

    #region Document States Property

    /// <summary>
    /// Turning a mode on first clears every mode, so at most one stays on; turning one off touches
    /// only that property. StatesChanged is raised in both cases with the affected property.
    /// </summary>
    protected virtual void OnStatesChanged(DependencyProperty property, bool value)
    {
        if (value)
        {
            SetValue(IsSelectModeEnabledProperty, false);
            SetValue(IsTextStickyNoteModeEnabledProperty, false);
            SetValue(IsTextNoteModeEnabledProperty, false);
            SetValue(IsRedPencilLineModeEnabledProperty, false);
            SetValue(IsRedPencilModeEnabledProperty, false);
            SetValue(IsRedPencilLineModeEnabledProperty, false);
            SetValue(IsRedFigureModeEnabledProperty, false);
            SetValue(IsLengthCalculationModeEnabledProperty, false);
            SetValue(IsAreaCalculationModeEnabledProperty, false);
            SetValue(IsChainCalculationModeEnabledProperty, false);
        }
        SetValue(property, value);

        _statesChangedEvent.Raise(this, new DocumentViewerStatesChangedEventArgs(this, property));
    }

    /// <summary>
    /// Setting through this CLR setter also resets the colour and takes focus; a binding or
    /// SetValue on the dependency property bypasses these side effects, as with the other mode
    /// setters.
    /// </summary>
    public bool IsSelectModeEnabled
    {
        get { return (bool)GetValue(IsSelectModeEnabledProperty); }
        set
        {
            if (value)
            {
                MarkupStrokeColor = Colors.Red;
                Focus();
            }

            OnStatesChanged(IsSelectModeEnabledProperty, value);
        }
    }

    public static readonly DependencyProperty IsSelectModeEnabledProperty =
        DependencyProperty.Register("IsSelectModeEnabled", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(true));

    /// <summary>
    /// True goes through EnableRedPencilMode, which also sets colour and drawing mode; false only
    /// clears the mode.
    /// </summary>
    public bool IsRedPencilModeEnabled
    {
        get { return (bool)GetValue(IsRedPencilModeEnabledProperty); }
        set
        {
            if (value)
            {
                EnableRedPencilMode();
            }
            else
            {
                SwitchRedPencilMode(false);
            }
        }
    }

    /// <summary>
    /// Sets colour and Pencil drawing mode before switching the mode on.
    /// </summary>
    public void EnableRedPencilMode(int? typeId = null)
    {
        MarkupStrokeColor = Colors.Red;
        DrawingMode = GeometryKind.Pencil;
        Focus();
        SwitchRedPencilMode(true);
    }

    public void DisableRedPencilMode()
    {
        SwitchRedPencilMode(false);
    }

    private void SwitchRedPencilMode(bool value)
    {
        OnStatesChanged(IsRedPencilModeEnabledProperty, value);
    }

    public static readonly DependencyProperty IsRedPencilModeEnabledProperty =
        DependencyProperty.Register("IsRedPencilModeEnabled", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(false));

    public bool IsRedPencilLineModeEnabled
    {
        get { return (bool)GetValue(IsRedPencilLineModeEnabledProperty); }
        set
        {
            if (value)
            {
                EnableRedPencilLineMode();
            }
            else
            {
                SwitchRedPencilLineMode(false);
            }
        }
    }

    /// <summary>
    /// Resets LineEndings to RightArrow, so callers wanting another ending must set it after this
    /// call, as MarkupTypeChanged does.
    /// </summary>
    public void EnableRedPencilLineMode(int? typeId = null)
    {
        LineEndings = LineEndingType.RightArrow;
        MarkupStrokeColor = Colors.Red;
        DrawingMode = GeometryKind.Line;
        Focus();
        SwitchRedPencilLineMode(true);
    }

    public void DisableRedPencilLineMode()
    {
        SwitchRedPencilLineMode(false);
    }

    private void SwitchRedPencilLineMode(bool value)
    {
        OnStatesChanged(IsRedPencilLineModeEnabledProperty, value);
    }

    public static readonly DependencyProperty IsRedPencilLineModeEnabledProperty =
        DependencyProperty.Register("IsRedPencilLineModeEnabled", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(false));

    public bool IsRedFigureModeEnabled
    {
        get { return (bool)GetValue(IsRedFigureModeEnabledProperty); }
        set
        {
            if (value)
            {
                EnableRedFigureMode();
            }
            else
            {
                SwitchRedFigureMode(false);
            }
        }
    }

    /// <summary>
    /// Sets Ellipse as the drawing mode; MarkupTypeChanged overrides it afterwards for other
    /// figures.
    /// </summary>
    public void EnableRedFigureMode(int? typeId = null)
    {
        MarkupStrokeColor = Colors.Red;
        DrawingMode = GeometryKind.Ellipse;
        Focus();
        SwitchRedFigureMode(true);
    }

    public void DisableRedFigureMode()
    {
        SwitchRedFigureMode(false);
    }

    private void SwitchRedFigureMode(bool value)
    {
        OnStatesChanged(IsRedFigureModeEnabledProperty, value);
    }

    public static readonly DependencyProperty IsRedFigureModeEnabledProperty =
        DependencyProperty.Register("IsRedFigureModeEnabled", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(false));

    /// <summary>
    /// No extra side effects; the value goes straight through OnStatesChanged.
    /// </summary>
    public bool IsTextNoteModeEnabled
    {
        get { return (bool)GetValue(IsTextNoteModeEnabledProperty); }
        set
        {
            OnStatesChanged(IsTextNoteModeEnabledProperty, value);
        }
    }

    public static readonly DependencyProperty IsTextNoteModeEnabledProperty =
        DependencyProperty.Register("IsTextNoteModeEnabled", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(false));

    public bool IsTextStickyNoteModeEnabled
    {
        get { return (bool)GetValue(IsTextStickyNoteModeEnabledProperty); }
        set
        {
            OnStatesChanged(IsTextStickyNoteModeEnabledProperty, value);
        }
    }

    public static readonly DependencyProperty IsTextStickyNoteModeEnabledProperty =
        DependencyProperty.Register("IsTextStickyNoteModeEnabled", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Enabling through this setter resets line endings and colour and takes focus before the mode
    /// switch.
    /// </summary>
    public bool IsLengthCalculationModeEnabled
    {
        get { return (bool) GetValue(IsLengthCalculationModeEnabledProperty); }
        set 
        {
            if (value)
            {
                LineEndings = LineEndingType.RightArrow;
                MarkupStrokeColor = Colors.Red;
                Focus();
            }

            OnStatesChanged(IsLengthCalculationModeEnabledProperty, value);
        }
    }

    /// <summary>
    /// Plain CLR flag with no side effects in this class.
    /// </summary>
    public bool IsAreaCompareDrawing { get; set; }

    public static readonly DependencyProperty IsLengthCalculationModeEnabledProperty =
        DependencyProperty.Register("IsLengthCalculationModeEnabled", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(false));

    public bool IsChainCalculationModeEnabled
    {
        get { return (bool) GetValue(IsChainCalculationModeEnabledProperty); }
        set
        {
            if (value)
            {
                LineEndings = LineEndingType.RightArrow;
                MarkupStrokeColor = Colors.Red;
                Focus();
            }

            OnStatesChanged(IsChainCalculationModeEnabledProperty, value);
        }
    }

    public static readonly DependencyProperty IsChainCalculationModeEnabledProperty =
        DependencyProperty.Register("IsChainCalculationModeEnabled", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(false));

    public bool IsAreaCalculationModeEnabled
    {
        get { return (bool) GetValue(IsAreaCalculationModeEnabledProperty); }
        set
        {
            if (value)
            {
                LineEndings = LineEndingType.RightArrow;
                MarkupStrokeColor = Colors.Red;
                Focus();
            }

            OnStatesChanged(IsAreaCalculationModeEnabledProperty, value);
        }
    }

    public static readonly DependencyProperty IsAreaCalculationModeEnabledProperty =
        DependencyProperty.Register("IsAreaCalculationModeEnabled", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(false));

    #endregion

    #region Private methods

    /// <summary>
    /// Looks up PART_ContentHost in the applied template; the result is null if the part is not a
    /// ScrollViewer.
    /// </summary>
    private ScrollViewer GetPartContentHost()
    {
        return Template.FindName("PART_ContentHost", this) as ScrollViewer;
    }

    #endregion

    #region Mouse Position

    /// <summary>
    /// Mouse position relative to the viewer.
    /// </summary>
    public Point GetMousePosition()
    {
        return Mouse.GetPosition(this);
    }

    #endregion

    #region Zoom Control (Calculate Zoom Values)

    /// <summary>
    /// Fits the current page, not the first one: ViewPageNumber 3 fits page index 2, and 0 stays at
    /// index 0. With viewport height 900, margin 20 and page height 1100 the zoom becomes 80.
    /// </summary>
    public void FitToHeightCustom()
    {
        //FitToHeight Формирует размер относительно первой страницы, устанавливаем её сами.
        if (Document?.DocumentPaginator == null)
            return;
        int topPageIndex = ViewPageNumber;
        if (topPageIndex > 0)
            topPageIndex--;
        var pageSize = Document.DocumentPaginator.GetPage(topPageIndex).Size;
        // The margin is 10 when the horizontal scroll bar is visible and 20 otherwise.
        var vScrollShift = GetHorizontalScrollBar().IsVisible ? 10 : 20; // небольшой отступ
        // Captured before Zoom changes; the returned action recentres the page after the new
        // layout.
        var pendingAlignment = PrepareShowFittedPage(GetPage(topPageIndex), keepVerticalPosition: false);
        Zoom = (ViewportHeight - vScrollShift) / pageSize.Height * 100;
        this.RaiseEvent(new RoutedEventArgs(ZoomChangedEvent));
        pendingAlignment?.Invoke();
    }

    public void FitToWidthCustom()
    {
        if (Document?.DocumentPaginator == null)
            return;
        int topPageIndex = ViewPageNumber;
        if (topPageIndex > 0)
            topPageIndex--;
        var pageSize = Document.DocumentPaginator.GetPage(topPageIndex).Size;
        var hScrollShift = GetVerticalScrollBar().IsVisible ? 10 : 20;
        // Keeps the position of the viewport top within the page while fitting the width.
        var pendingAlignment = PrepareShowFittedPage(GetPage(topPageIndex), keepVerticalPosition: true);
        Zoom = (ViewportWidth - hScrollShift) / pageSize.Width * 100;
        this.RaiseEvent(new RoutedEventArgs(ZoomChangedEvent));
        pendingAlignment?.Invoke();
    }

    /// <summary>
    /// Запоминает положение страницы до изменения масштаба и возвращает действие, которое после зума
    /// центрирует страницу по горизонтали, а по вертикали центрирует её
    /// или (keepVerticalPosition) сохраняет прежнее положение верхнего края вида на странице.
    /// </summary>
    private Action PrepareShowFittedPage(DocumentPage page, bool keepVerticalPosition)
    {
        // Returns null when the page is not a loaded FixedPage or there is no scroll viewer, and
        // callers then skip the alignment.
        if (page?.Visual is not FixedPage fixedPage || !fixedPage.IsLoaded || DocumentScrollViewer == null)
            return null;

        var oldScale = Zoom / 100;
        Point oldOffset = fixedPage.TranslatePoint(new Point(), DocumentScrollViewer);
        // How far down the page, in page units, the viewport top lies: a page top at −600 at
        // factor 1.5 gives 400; negative when the page starts below the viewport top.
        double oldTopInPage = -oldOffset.Y / oldScale;

        var pageSize = page.Size;

        // The alignment runs at ContextIdle, after the layout for the new zoom, and only if the
        // page is still loaded.
        return () =>
        {
            // wait for the layout after the zoom
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                if (fixedPage.IsLoaded && DocumentScrollViewer != null)
                    ShowFittedPage(fixedPage, pageSize, oldTopInPage, keepVerticalPosition);
            }));
        };
    }

    private void ShowFittedPage(FixedPage fixedPage, Size pageSize, double oldTopInPage, bool keepStandingPosition)
    {
        double scale = Zoom / 100;
        Point offset = fixedPage.TranslatePoint(new Point(), DocumentScrollViewer);

        double pageWidth = pageSize.Width * scale;
        double pageHeight = pageSize.Height * scale;

        // Page left at 100, width 600 and viewport 1000: 100 + 300 − 500 = −100, so the offset
        // moves 100 left, clamped at 0.
        double hDiff = offset.X + pageWidth / 2 - DocumentScrollViewer.ViewportWidth / 2; // center the page horizontally
        DocumentScrollViewer.ScrollToHorizontalOffset(Math.Max(0, DocumentScrollViewer.HorizontalOffset + hDiff));

        // Keeping puts the same page position at the viewport top again, negative values meaning
        // the page top; centring leaves equal space above and below, e.g. a 600 page in an 800
        // viewport starts 100 below the top.
        double topAfterZoom = keepStandingPosition
            ? offset.Y + Math.Max(0, oldTopInPage) * scale // keep the page place from before the zoom
            : offset.Y - (DocumentScrollViewer.ViewportHeight - pageHeight) / 2; // center the page vertically
        DocumentScrollViewer.ScrollToVerticalOffset(Math.Max(0, DocumentScrollViewer.VerticalOffset + topAfterZoom));
    }

    /// <summary>
    /// Records zoom, a page, a page point and the viewport width so RestoreViewState can bring back
    /// the same view.
    /// </summary>
    public ViewState CaptureViewState()
    {
        if (DocumentScrollViewer == null)
            return null;

        FixedPage topPage = null;
        var topPageIndex = -1;
        var topPoint = new Point();
        foreach (var pageView in PageViews)
        {
            if (!(GetPage(pageView.PageNumber)?.Visual is FixedPage fixedPage) || !fixedPage.IsLoaded)
                continue;

            var point = fixedPage.TranslatePoint(new Point(), DocumentScrollViewer);
            bool isBetter;
            // Prefers the page whose top is at or above the viewport top and closest to it; if no
            // page starts above, the one starting nearest below wins.
            if (topPage == null)
                isBetter = true;
            else if (point.Y <= 0)
                isBetter = topPoint.Y > 0 || point.Y > topPoint.Y;
            else
                isBetter = topPoint.Y > 0 && point.Y < topPoint.Y;

            if (isBetter)
            {
                topPage = fixedPage;
                topPageIndex = pageView.PageNumber;
                topPoint = point;
            }
        }

        if (topPage == null)
            return null;

        var scale = Zoom / 100;
        // x is the page position at the viewport's horizontal centre and y the page position at
        // the viewport top, both in page units.
        var x = (DocumentScrollViewer.ActualWidth / 2 - topPoint.X) / scale;
        var y = -topPoint.Y / scale;
        return new ViewState(Zoom, topPageIndex, x, y, DocumentScrollViewer.ViewportWidth);
    }

    /// <summary>
    /// Ignores a null state and a page index beyond the current document.
    /// </summary>
    public void RestoreViewState(ViewState state)
    {
        if (state == null || Document?.DocumentPaginator == null || state.PageIndex >= PageCount)
            return;

        Zoom = GetZoomForViewport(state);
        this.RaiseEvent(new RoutedEventArgs(ZoomChangedEvent));
        // Scrolling waits for ContextIdle so the new zoom has been laid out; the fraction 0 puts
        // state.Y at the viewport top and state.X at the centre.
        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
        {
            if (DocumentScrollViewer == null || !(GetPage(state.PageIndex)?.Visual is FixedPage fixedPage))
                return;

            GoToPage(state.PageIndex + 1);
            UpdateLayout();
            WhenLoaded(fixedPage, () =>
            {
                ScrollToY(fixedPage, state.Y, 0);
                ScrollToX(fixedPage, state.X);
            });
        }));
    }

    /// <summary>
    /// Keeps the saved zoom unless the viewport width changed by more than a factor of 1.25: 1000
    /// to 1100 keeps it, 1000 to 1500 scales Zoom 100 to 150. A missing width on either side keeps
    /// it too.
    /// </summary>
    private double GetZoomForViewport(ViewState state)
    {
        var viewportWidth = DocumentScrollViewer?.ViewportWidth ?? 0;
        if (state.ViewportWidth <= 0 || viewportWidth <= 0)
            return state.Zoom;

        var ratio = viewportWidth / state.ViewportWidth;
        if (ratio <= 1.25 && ratio >= 0.8)
            return state.Zoom;

        return state.Zoom * ratio;
    }

    /// <summary>
    /// pageToFit is one-based. A page relatively narrower than the viewport fits by height: 600×800
    /// (0.75) in 1200×800 (1.5) gives Zoom 100 from the height.
    /// </summary>
    public void ZoomFit(int pageToFit)
    {
        var pageSize = Document.DocumentPaginator.GetPage(pageToFit - 1).Size;
        if (pageSize.Width / pageSize.Height <= ViewportWidth / ViewportHeight)
        {
            Zoom = ViewportHeight / pageSize.Height * 100;
        }
        else
        {
            Zoom = ViewportWidth / pageSize.Width * 100;
        }
        this.RaiseEvent(new RoutedEventArgs(ZoomChangedEvent));

        // ViewPageNumber is set after GoToPage so the page-size display shows the fitted page at
        // once.
        GoToPage(pageToFit);

        ViewPageNumber = pageToFit;
    }

    /// <summary>
    /// Chooses between the built-in height and width fits using the first page's aspect ratio.
    /// </summary>
    public void PreviewFit()
    {
        var pageSize = Document.DocumentPaginator.GetPage(0).Size;
        if (pageSize.Width / pageSize.Height <= ViewportWidth / ViewportHeight)
        {
            FitToHeight();
        }
        else
        {
            FitToWidth();
        }
    }
    #endregion

    #region Cache methods

    /// <summary>
    /// Restarts tile rendering on the page's canvases when its view is shown again.
    /// </summary>
    private void OnPageViewLoaded(DocumentPageView pageView)
    {
        ForeachCanvasControl(pageView, c => c.Start());
    }

    /// <summary>
    /// Stops tile rendering for page views that are no longer shown.
    /// </summary>
    private void OnPageViewUnloaded(DocumentPageView pageView)
    {
        ForeachCanvasControl(pageView, c => c.Stop());
    }

    private void ForeachCanvasControl(DocumentPageView pageView, Action<CanvasControl> action)
    {
        if (GetPage(pageView.PageNumber)?.Visual is FixedPage fixedPage)
        {
            var canvesControes = FindCanvasChild(fixedPage);
            if (canvesControes != null)
            {
                foreach (var canvasControl in canvesControes)
                {
                    action(canvasControl);
                }
            }
        }
    }

    /// <summary>
    /// A cached page is reused only while its FixedPage is loaded; otherwise it is fetched again
    /// from the paginator and the cache entry overwritten.
    /// </summary>
    private DocumentPage GetPage(int pageNumber)
    {
        if (_cachedPages.TryGetValue(pageNumber, out var page) && ((FixedPage)page.Visual).IsLoaded)
        {
            return page;
        }

        page = Document?.DocumentPaginator?.GetPage(pageNumber);
        if (page != null)
        {
            _cachedPages[pageNumber] = page;
        }
        return page;
    }
    #endregion

}
