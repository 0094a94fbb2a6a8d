/*
 * Lets the user draw a comparison rectangle on the document's page views and keeps one adorner per
 * page view showing that rectangle. Draw arms the mode, and the next left click on the scroll
 * viewer creates the first control and starts dragging it. The drag's resize events update the
 * shared rectangle, push it to every other adorner and raise the public change events.
 * SyncAdorners runs after page loads, page changes and rectangle changes, so adorners appear and
 * disappear as pages scroll in and out. A null _page shows the rectangle on every page, while a
 * page number limits it to that page and makes it movable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Compare
{
    public class AreaCompareDrawer : IDisposable
    {
        /// <summary>
        /// Name of the cursor resource embedded in this assembly; the constructor reads it through
        /// GetManifestResourceStream.
        /// </summary>
        private const string COMPARE_AREA_CURSOR = "Welletec.Pilot.XpsRender.Resources.compareArea.cur";

        private readonly IDocumentViewer _documentViewer;
        private readonly IXpsRenderViewModel _xpsRenderViewModel;
        private readonly Cursor _areaCompareCursor;
        /// <summary>
        /// Holds at most one adorner per page view; SyncAdorners, CreateAdorner and RemoveAdorner
        /// keep it matched to the adorner layers.
        /// </summary>
        private readonly Dictionary<DocumentPageView, AreaCompareAdorner> _adorners = [];

        /// <summary>
        /// Shared rectangle in page coordinates. Empty means nothing is shown, and IsShownOn then
        /// rejects every page.
        /// </summary>
        private Rect _rect = Rect.Empty;
        /// <summary>
        /// Page the rectangle belongs to, or null when it is mirrored on every page.
        /// </summary>
        private int? _page;
        private bool _drawOnSinglePage;
        private ImageSource _ghost;
        private string _offsetText;
        /// <summary>
        /// Control of the rectangle being drawn by the current drag. SyncAdorners never removes its
        /// adorner, so the drag is not torn down mid-gesture.
        /// </summary>
        private AreaCompareControl _creatingControl;

        public Rect CompareRect => _rect;
        /// <summary>
        /// Null when no rectangle exists. Otherwise it is the bound page, which is itself null for
        /// an all-pages rectangle.
        /// </summary>
        public int? CompareRectPage => _rect.IsEmpty ? null : _page;

        public event EventHandler<RectEventArgs> OnCompareRectChanged;
        public event EventHandler<RectEventArgs> OnCompareRectResizeCompleted;

        public AreaCompareDrawer(IDocumentViewer documentViewer, IXpsRenderViewModel xpsRenderViewModel)
        {
            _documentViewer = documentViewer;
            _xpsRenderViewModel = xpsRenderViewModel;

            if (_documentViewer != null)
            {
                _documentViewer.PageChanged += ViewerPageViewsChanged;
            }

            // The stream is only needed while the Cursor is built and is disposed at the end of
            // the constructor; Dispose releases the cursor itself.
            using var ms = Assembly.GetExecutingAssembly().GetManifestResourceStream(COMPARE_AREA_CURSOR);
            _areaCompareCursor = new Cursor(ms);
        }

        public bool IsAreaDrawing { get; private set; }

        private void ViewerPageViewsChanged(object sender, EventArgs e)
        {
            // Page views that are not loaded yet are handled later by PageViewLoaded, which
            // applies the cursor and syncs again.
            foreach (var pageView in _documentViewer.PageViews)
            {
                if (!pageView.IsLoaded)
                {
                    pageView.Loaded += PageViewLoaded;
                }
            }
            SyncAdorners();
        }

        private void PageViewLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is not DocumentPageView pageView) return;

            // Unsubscribes so each page view is handled only once per subscription.
            pageView.Loaded -= PageViewLoaded;
            if (IsAreaDrawing)
            {
                pageView.Cursor = _areaCompareCursor;
            }
            SyncAdorners();
        }

        public void AddOrChangeCompareRect(Rect rect, int? page)
        {
            _rect = rect;
            _page = page;
            // Existing controls get the new rectangle directly, and SyncAdorners then adds or
            // removes adorners if the page binding changed.
            foreach (var adorner in _adorners.Values)
            {
                adorner.Control.SetRect(rect);
            }
            SyncAdorners();
        }

        public void SetOffset(Vector? offset)
        {
            // Tiny or missing offsets hide the text. For example, (0.005, 0) has length 0.005,
            // which is not above 0.01, so the text becomes null.
            _offsetText = offset is { Length: > 0.01 } v
                ? string.Format(Resources.AreaCompareOffset, ToMillimeters(v.X), ToMillimeters(v.Y))
                : null;
            foreach (var a in _adorners.Values)
                a.Control.SetOffsetText(_offsetText);
        }

        /// <summary>
        /// Converts device-independent units (1/96 inch) to millimetres: 96 gives 96 * 25.4 / 96 =
        /// 25.4, formatted "+25.4". Negative values get "-" and zero prints "0.0".
        /// </summary>
        private static string ToMillimeters(double value) => (value * 25.4 / 96).ToString("+0.0;-0.0;0.0");

        public void SetSnap(Rect? snap)
        {
            foreach (var adorner in _adorners.Values)
                adorner.Control.SetSnap(snap);
        }

        public void SetGhost(ImageSource ghost)
        {
            _ghost = ghost;
            foreach (var adorner in _adorners.Values)
                adorner.Control.SetGhost(ghost);
        }

        private void SyncAdorners()
        {
            if (_documentViewer == null) return;

            var pageViews = _documentViewer.PageViews;

            // Iterates a copy because RemoveAdorner deletes entries from the dictionary.
            foreach (var view in _adorners.ToList())
            {
                if (view.Value.Control == _creatingControl) continue;
                // Removes adorners whose page view has scrolled away or no longer qualifies, for
                // example after the rectangle was bound to another page.
                if (!pageViews.Contains(view.Key) || !IsShownOn(view.Key))
                {
                    RemoveAdorner(view.Key);
                }
            }

            foreach (var pageView in pageViews)
            {
                // Page views without a paginator are skipped, since the control needs one to
                // measure the page.
                if (IsShownOn(pageView) && !_adorners.ContainsKey(pageView) && pageView.DocumentPaginator != null)
                {
                    CreateAdorner(pageView, CreateControl(pageView, _rect));
                }
            }
        }

        private bool IsShownOn(DocumentPageView pageView)
        {
            // Example: with _page 3, only the page view whose PageNumber is 3 qualifies. With
            // _page null, every page view qualifies as long as the rectangle is not empty.
            return !_rect.IsEmpty && (!_page.HasValue || pageView.PageNumber == _page);
        }

        private AreaCompareControl CreateControl(
            DocumentPageView pageView, Rect rect
        )
        {
            var control = new AreaCompareControl(pageView, rect);
            control.RectResized += OnRectResized;
            control.ResizeCompleted += OnResizeCompleted;
            // Only a rectangle bound to one page can be moved.
            control.CanMove = _page.HasValue;
            control.SetGhost(_ghost);
            control.SetOffsetText(_offsetText);
            return control;
        }

        private void OnRectResized(object sender, RectEventArgs e)
        {
            // The first resize event ends the armed drawing mode, so the drawing cursor is cleared
            // on pages and controls.
            IsAreaDrawing = false;
            _documentViewer.PageViews.ForEach(p => p.Cursor = null);
            _adorners.Values.ForEach(a => a.Control.Cursor = null);
            UpdateRect(sender, e.Rect);
            OnCompareRectChanged?.Invoke(sender, new RectEventArgs(_rect, _page, e.IsMove, false, e.DragRect, e.SnapRadius));
        }

        private void OnResizeCompleted(object sender, RectEventArgs e)
        {
            IsAreaDrawing = false;
            _documentViewer.PageViews.ForEach(p => p.Cursor = null);
            _adorners.Values.ForEach(a => a.Control.Cursor = null);
            // Only completion of the drag that created the rectangle finishes creation. Later
            // resizes of existing controls leave this branch alone.
            var isDraggedRect = sender == _creatingControl;
            if (isDraggedRect)
            {
                _creatingControl = null;
                _documentViewer.IsAreaCompareDrawing = false;
                foreach (var adorner in _adorners.Values)
                {
                    // Moving was off while creating, so it is switched on here only for a
                    // page-bound rectangle.
                    adorner.Control.CanMove = _page.HasValue;
                }
            }

            UpdateRect(sender, e.Rect);
            OnCompareRectResizeCompleted?.Invoke(sender,
                new RectEventArgs(_rect, _page, e.IsMove, isDraggedRect, e.DragRect, e.SnapRadius));
        }

        private void UpdateRect(object sender, Rect rect)
        {
            _rect = rect;
            foreach (var adorner in _adorners.Values)
            {
                // The sender already shows this rectangle, so only the other adorners are updated.
                if (adorner.Control != sender) adorner.Control.SetRect(rect);
            }
        }

        private void OnResizeCancelled(object sender, EventArgs e)
        {
            // A cancelled creation drag turns the mode off and resets the comparison settings
            // panel when one exists.
            StopCreatingArea();
            _xpsRenderViewModel.CompareSettingsPanelModel?.Reset();
        }

        public void RemoveCompareAdorners()
        {
            foreach (var pageView in _adorners.Keys.ToList())
            {
                RemoveAdorner(pageView);
            }

            // Clears every piece of rectangle state so the next Draw starts from nothing.
            _rect = Rect.Empty;
            _page = null;
            _ghost = null;
            _offsetText = null;
            _creatingControl = null;

            if (_documentViewer != null)
                _documentViewer.IsAreaCompareDrawing = false;
        }

        private void RemoveAdorner(DocumentPageView pageView)
        {
            if (!_adorners.TryGetValue(pageView, out var adorner)) return;

            var adornerLayer = AdornerLayer.GetAdornerLayer(pageView);
            // The adorner layer may be missing, in which case only the dictionary entry and the
            // handlers are dropped.
            adornerLayer?.Remove(adorner);
            adorner.Control.RectResized -= OnRectResized;
            adorner.Control.ResizeCompleted -= OnResizeCompleted;
            adorner.Control.ResizeCancelled -= OnResizeCancelled;
            _adorners.Remove(pageView);
        }

        public void StopCreatingArea()
        {
            IsAreaDrawing = false;
            _documentViewer.IsAreaCompareDrawing = false;
            // Detaches the armed click handler, so a pending Draw no longer starts an area.
            _documentViewer.DocumentScrollViewer.MouseLeftButtonDown -= DocumentScrollViewerOnMouseDown;
            _documentViewer.PageViews.ForEach(p => p.Cursor = null);
            foreach (var adorner in _adorners.Values.ToList())
            {
                adorner.Control.StopResize();
            }
        }

        private void DocumentScrollViewerOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Detaches itself at once so that only the first click after Draw starts an area.
            _documentViewer.DocumentScrollViewer.MouseLeftButtonDown -= DocumentScrollViewerOnMouseDown;
            var pageView = GetCurrentPageView();
            if (pageView == null) return;
            var startPoint = e.GetPosition(pageView);
            var control = new AreaCompareControl(pageView, startPoint);
            control.RectResized += OnRectResized;
            control.ResizeCompleted += OnResizeCompleted;
            control.ResizeCancelled += OnResizeCancelled;
            control.Cursor = _areaCompareCursor;

            _creatingControl = control;
            // State is set before CreateAdorner and SyncAdorners, so the sync treats this control
            // as the one being created and, when _page is null, mirrors it on the other visible
            // pages.
            _rect = control.GetCompareRect();
            _page = _drawOnSinglePage ? pageView.PageNumber : null;
            CreateAdorner(pageView, control);
            // Marks the click as handled so the scroll viewer does not process it further before
            // the drag begins.
            e.Handled = true;
            control.BeginDrag();
            SyncAdorners();
        }

        private void CreateAdorner(DocumentPageView pageView, AreaCompareControl control)
        {
            var adorner = new AreaCompareAdorner(pageView, control);
            var adornerLayer = AdornerLayer.GetAdornerLayer(pageView);
            adornerLayer?.Add(adorner);
            _adorners[pageView] = adorner;
        }

        private DocumentPageView GetCurrentPageView()
        {
            var position = _documentViewer.GetMousePosition();
            var pageViews = _documentViewer.PageViews;

            foreach (var pageView in pageViews)
            {
                // Hit-tests the viewer's mouse position against each page view's bounds, edges
                // included.
                var pageViewPosition = _documentViewer.TranslatePoint(position, pageView);
                if (pageViewPosition.X >= 0 && pageViewPosition.Y >= 0 && pageViewPosition.X <= pageView.ActualWidth &&
                    pageViewPosition.Y <= pageView.ActualHeight)
                {
                    return pageView;
                }
            }

            // When the pointer is over no page view, it falls back to the viewer's current page,
            // subtracting one to match PageNumber.
            var currentPage = _documentViewer.ViewPageNumber - 1;
            return pageViews.FirstOrDefault(p => p.PageNumber == currentPage);
        }

        /// <summary>
        /// Switches off the other viewer tools, back to select mode, so the next left click starts an
        /// area.
        /// </summary>
        public void Draw(bool singlePage)
        {
            _drawOnSinglePage = singlePage;
            IsAreaDrawing = true;
            _documentViewer.IsAreaCompareDrawing = true;
            _documentViewer.DisableRedPencilLineMode();
            _documentViewer.DisableRedPencilMode();
            _documentViewer.DisableRedFigureMode();
            _documentViewer.IsTextNoteModeEnabled = false;
            _documentViewer.IsLengthCalculationModeEnabled = false;
            _documentViewer.IsChainCalculationModeEnabled = false;
            _documentViewer.IsAreaCalculationModeEnabled = false;
            _documentViewer.IsSelectModeEnabled = true;
            // Only page views that exist now get the cursor here; those that load later get it in
            // PageViewLoaded while IsAreaDrawing is true.
            _documentViewer.PageViews.ForEach(p => p.Cursor = _areaCompareCursor);
            _documentViewer.DocumentScrollViewer.MouseLeftButtonDown += DocumentScrollViewerOnMouseDown;
        }

        public void Dispose()
        {
            if (_documentViewer != null)
            {
                // Disposes the cursor and unhooks the viewer event; the adorners are removed
                // through RemoveCompareAdorners.
                _documentViewer.PageChanged -= ViewerPageViewsChanged;
            }
            _areaCompareCursor.Dispose();
        }
    }
}
