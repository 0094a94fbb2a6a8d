/*
 * Handles selection on the viewer's fixed pages: text drags, double-click words, image regions,
 * tables and areas. It also runs text search and follows links. Page positions are converted with
 * DpiToSText before going to the tiles manager, and each result is published as the bindable
 * Selection property. InitPageContent puts overlay controls on every page and binds them to
 * Selection and SearchHighlights, so setting those properties is what redraws the highlights.
 * Mouse input flows down → move → up: down picks the kind of selection and records the page and
 * start point, move captures the mouse and rebuilds Selection, and up releases capture, follows
 * links or completes image selections. The page, image, area and table fields are shared by all
 * these methods and are reset together by ClearSelectionQuads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.TileRender;
using DocumentLinkDestination = Welletec.Pilot.XpsRender.TileRender.DocumentLinkDestination;
using DocumentExternalLinkDestination = Welletec.Pilot.XpsRender.TileRender.DocumentExternalLinkDestination;
using DocumentInternalLinkDestination = Welletec.Pilot.XpsRender.TileRender.DocumentInternalLinkDestination;
using ClipboardImageClipboard = Welletec.Pilot.XpsRender.Tools.ImageClipboard;
using FZRectangle = Welletec.Pilot.XpsRender.TileRender.FZRectangle;

namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// Selection behavior that reports OverridesDefault as true. It holds one selection at a time,
    /// on a single page, plus per-page search highlights.
    /// </summary>
    public class NativeTextSelectionBehavior : PropertyChangedBase, ITextSelectionBehavior
    {
        private readonly IDocumentViewer _viewer;
        private readonly ITilesManager _tilesManager;

        /// <summary>
        /// Page number of the current selection, passed to every tiles-manager call.
        /// ClearSelectionQuads sets it to -1.
        /// </summary>
        private int _selectionPageIndex;
        private FixedPage _selectionPage;
        /// <summary>
        /// Drag start in WPF page coordinates. EmptyPoint means no drag has started, and
        /// OnMouseMove ignores movement while it holds.
        /// </summary>
        private Point _mouseMoveStartPoint = EmptyPoint;
        /// <summary>
        /// True only between the first successful CaptureMouse in OnMouseMove and the release in
        /// OnMouseUp. OnMouseUp uses it to tell a drag from a plain click.
        /// </summary>
        private bool _isMouseCaptured;
        private bool _isSelectingViaMouseMove;

        // search
        private readonly SemaphoreSlim _searchLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Kept between calls so repeated requests step through the same result set instead of
        /// searching again.
        /// </summary>
        private DocumentSearch _currentSearch;

        private Selection _selection;
        private IReadOnlyDictionary<int, Quad2D[]> _searchHighlights;
        /// <summary>
        /// Set by TrySelectImage. _isImageFramed becomes true once the user drags inside the image;
        /// if the user has not dragged, OnMouseUp selects the whole image bounds.
        /// </summary>
        private bool _isImageSelected;
        private bool _isImageFramed;
        private FZRectangle _imageBounds;
        /// <summary>
        /// Set by SelectTextInArea so that CopySelectedText copies the stored _area instead of the
        /// selected text span.
        /// </summary>
        private bool _isAreaSelected;
        private FZRectangle _area;
        private PageTable _selectedTable;

        /// <summary>
        /// Sentinel (-1, -1); a valid drag start is never expected to equal it.
        /// </summary>
        private static readonly Point EmptyPoint = new Point(-1, -1);
        public NativeTextSelectionBehavior(IDocumentViewer viewer, ITilesManager tilesManager)
        {
            _viewer = viewer;
            _tilesManager = tilesManager;
        }

        /// <summary>
        /// Bound by the page overlay controls. Setting it notifies them, and they redraw the
        /// selection quads.
        /// </summary>
        public Selection Selection
        {
            get => _selection;
            set
            {
                _selection = value;
                NotifyOfPropertyChange(nameof(Selection));

                // When a selection is set from outside with no page recorded, the FixedPage is
                // found by matching PageNumber among the viewer's page views. If no view matches,
                // _selectionPage stays null, and the copy and query methods then return early.
                if (Selection != null && _selectionPage == null)
                {
                    var page = _viewer.PageViews.FirstOrDefault(x => x.PageNumber == Selection.PageIndex)?.DocumentPage.Visual as FixedPage;
                    _selectionPage = page;
                    _selectionPageIndex = Selection.PageIndex;
                }
            }
        }

        public IReadOnlyDictionary<int, Quad2D[]> SearchHighlights
        {
            get => _searchHighlights;
            private set
            {
                _searchHighlights = value;
                NotifyOfPropertyChange(nameof(SearchHighlights));
            }
        }

        public event EventHandler ObjectSelectionChanged;

        public bool OverridesDefault => true;

        /// <summary>
        /// Stacks three overlays on the page grid: search highlights, selection quads and
        /// annotation quads, in that order. Each one is measured and arranged to the fixed page's
        /// desired size before it is added, so it covers the whole page.
        /// </summary>
        public void InitPageContent(Grid grid, FixedPage fixedPage, DocumentPageView pageView)
        {
            var searchHighlights = new SearchHighlightsControl(pageView.PageNumber);
            searchHighlights.SetBinding(SearchHighlightsControl.HighlightsProperty, new Binding(nameof(SearchHighlights)) { Source = this });
            searchHighlights.SetBinding(SearchHighlightsControl.SelectionProperty, new Binding(nameof(Selection)) { Source = this });
            // ZoomCorrection follows the viewer's ScaleTransform, so the highlights can adjust
            // when zoom changes.
            searchHighlights.SetBinding(SearchHighlightsControl.ZoomCorrectionProperty, new Binding(nameof(IDocumentViewer.ScaleTransform)) { Source = _viewer });
            searchHighlights.Measure(fixedPage.DesiredSize);
            searchHighlights.Arrange(new Rect(new Point(), fixedPage.DesiredSize));
            grid.Children.Add(searchHighlights);

            var selectionQuadsControl = new SelectionQuadsControl(pageView.PageNumber);
            selectionQuadsControl.SetBinding(SelectionQuadsControlBehavior.SelectionProperty, new Binding(nameof(Selection)) { Source = this });
            selectionQuadsControl.Measure(fixedPage.DesiredSize);
            selectionQuadsControl.Arrange(new Rect(new Point(), fixedPage.DesiredSize));
            selectionQuadsControl.UpdateLayout();
            grid.Children.Add(selectionQuadsControl);
            // Registers the overlay on the FixedPage. OnMouseMove, CopySelectedText and the query
            // methods look it up from the page, so a page without it cannot start a drag.
            SelectionQuadsControl.SetSelectionQuadsControl(fixedPage, selectionQuadsControl);

            var annotationQuadsControl = new AnnotationQuadsControl(pageView.PageNumber, _tilesManager);
            annotationQuadsControl.Measure(fixedPage.DesiredSize);
            annotationQuadsControl.Arrange(new Rect(new Point(), fixedPage.DesiredSize));
            annotationQuadsControl.UpdateLayout();
            grid.Children.Add(annotationQuadsControl);
            // Unlike the selection overlay, this one is attached to the page view, not the
            // FixedPage.
            AnnotationQuadsControl.SetAnnotationQuadsControl(pageView, annotationQuadsControl);
        }

        public void UnselectAll()
        {
            ClearSelectionQuads();
        }

        /// <summary>
        /// Only left presses on a FixedPage start a selection. Other buttons leave the current
        /// selection and drag state untouched.
        /// </summary>
        public void OnMouseDown(MouseButtonEventArgs e)
        {
            // Drawing and calculation modes, or a press outside a FixedPage, cancel any pending
            // drag so later moves are ignored.
            if (PreventTextSelection() || !(e.Source is FixedPage fixedPage))
            {
                _isSelectingViaMouseMove = false;
                return;
            }

            // OnMouseUp makes the viewer focusable again.
            _viewer.Focusable = false;
            var pageNumber = PageNumberHolder.GetPageNumber(fixedPage);
            if (e.ChangedButton == MouseButton.Left)
            {
                // Every left press clears the previous selection first. This also resets
                // _mouseMoveStartPoint to EmptyPoint.
                ClearSelectionQuads();
                // SnapSelection returns the quad of the word under the cursor and its start and
                // end points.
                if (e.ClickCount == 2) //select word
                {
                    var pos = e.GetPosition(fixedPage);
                    var quad = _tilesManager.SnapSelection(
                        pageNumber, Standard.DpiHelper.DpiToSText((float)pos.X), Standard.DpiHelper.DpiToSText((float)pos.Y),
                        out var start, out var end);
                    // A default quad means nothing could be snapped, so the selection stays
                    // cleared.
                    if (quad.Equals(default(Quad2D)))
                        return;
                    _selectionPage = fixedPage;
                    _selectionPageIndex = pageNumber;
                    Selection = new Selection(pageNumber, new[] { quad }, (start, end), isSearchMatch: false);
                }
                else if (TrySelectImage(fixedPage, pageNumber, e.GetPosition(fixedPage)))
                {
                    // An image frame was hit. TrySelectImage has already recorded the page and
                    // bounds, so only the drag start is stored here.
                    _isSelectingViaMouseMove = true;
                    _mouseMoveStartPoint = e.GetPosition(fixedPage);
                }
                else
                {
                    // Plain text drag. The Selection is built later, in OnMouseMove, from this
                    // start point.
                    _isSelectingViaMouseMove = true;
                    _selectionPage = fixedPage;
                    _selectionPageIndex = pageNumber;
                    _mouseMoveStartPoint = e.GetPosition(fixedPage);
                }
            }
        }

        /// <summary>
        /// Rebuilds the selection on every move while the left button is held after a valid
        /// OnMouseDown.
        /// </summary>
        public void OnMouseMove(MouseEventArgs e)
        {
            if (PreventTextSelection())
                return;

            if (e.LeftButton == MouseButtonState.Pressed && _isSelectingViaMouseMove &&
                _selectionPage != null && SelectionQuadsControl.GetSelectionQuadsControl(_selectionPage) != null)
            {
                var mousePos = e.GetPosition(_selectionPage);
                // A move that has not left the start point, or a drag with no recorded start, such
                // as one after a double-click, makes no selection.
                if (mousePos == _mouseMoveStartPoint || _mouseMoveStartPoint == EmptyPoint)
                    return;

                // The mouse is captured on the first real movement so the drag keeps tracking
                // outside the page. If capture fails, this move is dropped and capture is tried
                // again on the next one.
                if (!_isMouseCaptured)
                {
                    _isMouseCaptured = _selectionPage.CaptureMouse();
                    if (!_isMouseCaptured)
                        return;
                }

                // Both points are converted on each move, so the start is always relative to the
                // original press.
                var startX = Standard.DpiHelper.DpiToSText((float)_mouseMoveStartPoint.X);
                var startY = Standard.DpiHelper.DpiToSText((float)_mouseMoveStartPoint.Y);
                var endX = Standard.DpiHelper.DpiToSText((float)mousePos.X);
                var endY = Standard.DpiHelper.DpiToSText((float)mousePos.Y);

                if (_isImageSelected)
                {
                    // Marks the image as dragged, so that OnMouseUp no longer expands the
                    // selection to the full image.
                    _isImageFramed = true;
                    SelectImagePart(startX, startY, endX, endY);
                }
                else
                {
                    // The tiles manager turns the two points into text quads. The raw points are
                    // kept as the selection's anchors for copying.
                    var selectionQuads = _tilesManager.GetSelectionQuads(
                        _selectionPageIndex,
                        startX, startY, endX, endY);
                    Selection = new Selection(
                        _selectionPageIndex,
                        selectionQuads,
                        (new Point2D { X = startX, Y = startY }, new Point2D { X = endX, Y = endY }),
                        isSearchMatch: false);
                }
            }
        }

        public void OnMouseUp(MouseButtonEventArgs e)
        {
            _viewer.Focusable = true;
            _isSelectingViaMouseMove = false;
            // Read before the capture flag is reset. Only presses that never captured the mouse
            // count as clicks that can follow a link.
            bool wasDragging = _isMouseCaptured;
            if (_isMouseCaptured)
            {
                _selectionPage?.ReleaseMouseCapture();
                _isMouseCaptured = false;
            }
            // A followed link ends handling, so image completion and refocusing are skipped.
            if (PreventTextSelection() || (!wasDragging && HandleLinkClick(e)))
                return;
            // Image clicked but not dragged: select its full bounds. For example, bounds
            // (10,20)-(110,80) give a single quad with exactly those corners.
            if (_isImageSelected && !_isImageFramed)
                SelectImagePart(_imageBounds.X0, _imageBounds.Y0, _imageBounds.X1, _imageBounds.Y1);
            // Raised on every mouse up while an image is selected, both after a drag and after a
            // plain click.
            if (_isImageSelected)
                ObjectSelectionChanged?.Invoke(this, EventArgs.Empty);
            if (e.Source is FixedPage)
                _viewer.Focus();
        }

        /// <summary>
        /// Returns true only when the hit test at the click point has the Link flag. The link is
        /// followed before returning.
        /// </summary>
        private bool HandleLinkClick(MouseButtonEventArgs e)
        {
            if (!(e.Source is FixedPage fixedPage))
                return false;
            int pageNumber = PageNumberHolder.GetPageNumber(fixedPage);

            var pos = e.GetPosition(fixedPage);
            var x = Standard.DpiHelper.DpiToSText((float)pos.X);
            var y = Standard.DpiHelper.DpiToSText((float)pos.Y);
            if ((_tilesManager.HitTestText(pageNumber, x, y) & HitTestResult.Link) == 0)
                return false;

            var link = _tilesManager.GetDocumentLink(pageNumber, x, y);
            GoToLink(link);
            return true;
        }

        /// <summary>
        /// Internal destinations add one to the page number before calling GoToPage, so destination
        /// 0 becomes GoToPage(1). Destination types not listed here are ignored.
        /// </summary>
        private void GoToLink(DocumentLink link)
        {
            switch (link.Destination.Type)
            {
                case DocumentLinkDestination.DestinationType.Internal:
                    var internalLink = (DocumentInternalLinkDestination)link.Destination;
                    _viewer.GoToPage(internalLink.PageNumber + 1);
                    break;
                case DocumentLinkDestination.DestinationType.External:
                    var externalLink = (DocumentExternalLinkDestination)link.Destination;
                    // Only absolute http, https and mailto URIs are opened. Relative or other
                    // schemes are silently dropped.
                    if (Uri.TryCreate(externalLink.Uri, UriKind.Absolute, out var externalUri) && IsBrowsableUri(externalUri))
                        System.Diagnostics.Process.Start(externalUri.AbsoluteUri);
                    break;
            }
        }

        private static bool IsBrowsableUri(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp
                || uri.Scheme == Uri.UriSchemeHttps
                || uri.Scheme == Uri.UriSchemeMailto;
        }

        /// <summary>
        /// True while any drawing, measuring or red-pencil mode is active. Every mouse handler
        /// checks it first.
        /// </summary>
        private bool PreventTextSelection()
        {
            return _viewer.IsAreaCompareDrawing
                || _viewer.IsAreaCalculationModeEnabled
                || _viewer.IsLengthCalculationModeEnabled
                || _viewer.IsChainCalculationModeEnabled
                || _viewer.IsRedPencilModeEnabled
                || _viewer.IsRedPencilLineModeEnabled
                || _viewer.IsRedFigureModeEnabled;
        }

        /// <summary>
        /// Resets all selection state and clears the overlay on every loaded page, not only the
        /// selected one.
        /// </summary>
        private void ClearSelectionQuads()
        {
            // Computed before the reset. The event fires only when an image or table selection is
            // dropped, not when plain text is cleared.
            bool hadSelection = _isImageSelected || _selectedTable != null;
            foreach (var page in _viewer.PageViews)
            {
                if (page.DocumentPage.Visual is FixedPage fixedPage)
                {
                    var selectionQuads = SelectionQuadsControl.GetSelectionQuadsControl(fixedPage);
                    selectionQuads?.ClearSelectionQuads();
                }
            }
            // Setting null skips the page lookup in the setter. The fields below are then reset
            // explicitly.
            Selection = null;
            _mouseMoveStartPoint = EmptyPoint;
            _selectionPageIndex = -1;
            _selectionPage = null;
            _isImageSelected = false;
            _isImageFramed = false;
            _imageBounds = default;
            _isAreaSelected = false;
            _area = default;
            _selectedTable = null;
            if (hadSelection)
                ObjectSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Succeeds only when the hit test reports the start of an image frame and the image bounds
        /// have positive width and height.
        /// </summary>
        private bool TrySelectImage(FixedPage fixedPage, int pageNumber, Point position)
        {
            float x = Standard.DpiHelper.DpiToSText((float)position.X);
            float y = Standard.DpiHelper.DpiToSText((float)position.Y);
            HitTestResult result = _tilesManager.HitTestText(pageNumber, x, y);
            if (!result.StartsImageFrame())
                return false;

            FZRectangle imageBounds = _tilesManager.GetImageBounds(pageNumber, x, y);
            if (imageBounds.Width <= 0 || imageBounds.Height <= 0)
                return false;

            _selectionPage = fixedPage;
            _selectionPageIndex = pageNumber;
            _isImageSelected = true;
            _isImageFramed = false;
            _imageBounds = imageBounds;
            return true;
        }

        /// <summary>
        /// Orders the two points so a drag works in any direction, then clamps them to the image.
        /// For example, image X 10..110 and a drag from x=150 to x=40 give 40..110.
        /// </summary>
        private void SelectImagePart(float x1, float y1, float x2, float y2)
        {
            float x0 = Clamp(Math.Min(x1, x2), _imageBounds.X0, _imageBounds.X1);
            float x = Clamp(Math.Max(x1, x2), _imageBounds.X0, _imageBounds.X1);
            float y0 = Clamp(Math.Min(y1, y2), _imageBounds.Y0, _imageBounds.Y1);
            float y = Clamp(Math.Max(y1, y2), _imageBounds.Y0, _imageBounds.Y1);
            var start = new Point2D { X = x0, Y = y0 };
            var end = new Point2D { X = x, Y = y };
            // Builds the rectangle's four corners in the same order as SelectTable does, with
            // start as the upper-left and end as the lower-right corner.
            var quad = new Quad2D(
                new Point2D { X = x0, Y = y },
                start,
                new Point2D { X = x, Y = y0 },
                end);
            Selection = new Selection(_selectionPageIndex, new[] { quad }, (start, end), isSearchMatch: false);
        }

        /// <summary>
        /// Returns min when value &lt; min and max when value &gt; max, so a value exactly on
        /// either bound is returned unchanged.
        /// </summary>
        private static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>
        /// Chooses what to copy in priority order: table, then area, then image region, then the
        /// text span between the overlay's anchors.
        /// </summary>
        public void CopySelectedText()
        {
            if (_selectionPage == null)
                return;

            if (_selectedTable != null)
            {
                TableClipboard.Copy(_selectedTable);
                return;
            }

            var control = SelectionQuadsControl.GetSelectionQuadsControl(_selectionPage);
            if (control == null)
                return;

            // The anchors come from the overlay, which holds the Selection's start and end points.
            var (start, end) = control.SelectedArea;
            if (_isAreaSelected)
                _tilesManager.CopyArea(_selectionPageIndex, _area);
            else if (_isImageSelected)
            {
                // The rectangle is the selected region. Its center is passed so the tiles manager
                // can find which image to crop.
                FZRectangle rect = new FZRectangle(start.X, start.Y, end.X, end.Y);
                var imageBuffer = _tilesManager.GetImage(
                    _selectionPageIndex, (start.X + end.X) / 2f, (start.Y + end.Y) / 2f, rect);
                ClipboardImageClipboard.Copy(imageBuffer);
            }
            else
                _tilesManager.CopySelection(_selectionPageIndex, start.X, start.Y, end.X, end.Y);
        }

        /// <summary>
        /// pageIndex is set even when false is returned. True requires an image selection whose
        /// region has positive width and height.
        /// </summary>
        public bool TryGetImageSelection(out int pageIndex, out FZRectangle area)
        {
            pageIndex = _selectionPageIndex;
            area = default;
            if (!_isImageSelected || _selectionPage == null)
                return false;

            var control = SelectionQuadsControl.GetSelectionQuadsControl(_selectionPage);
            if (control == null)
                return false;

            var (start, end) = control.SelectedArea;
            area = new FZRectangle(start.X, start.Y, end.X, end.Y);
            return area.Width > 0f && area.Height > 0f;
        }

        /// <summary>
        /// Valid only while a table set by SelectTable is still selected and a page is recorded.
        /// </summary>
        public bool TryGetTableSelection(out int pageIndex, out PageTable table)
        {
            pageIndex = _selectionPageIndex;
            table = _selectedTable;
            return table != null && _selectionPage != null;
        }

        /// <summary>
        /// A null table leaves the current selection unchanged. Otherwise the table's bounds become
        /// a single quad, and listeners are notified.
        /// </summary>
        public void SelectTable(int pageIndex, PageTable table)
        {
            if (table == null)
                return;

            ClearSelectionQuads();

            FZRectangle b = table.Bounds;
            var start = new Point2D { X = b.X0, Y = b.Y0 };
            var end = new Point2D { X = b.X1, Y = b.Y1 };
            var quad = new Quad2D(
                new Point2D { X = b.X0, Y = b.Y1 },
                start,
                new Point2D { X = b.X1, Y = b.Y0 },
                end);

            _selectedTable = table;
            Selection = new Selection(pageIndex, new[] { quad }, (start, end), isSearchMatch: false);
            ObjectSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// When the area contains no text quads, the call returns before clearing, so the existing
        /// selection is kept.
        /// </summary>
        public void SelectTextInArea(int pageIndex, FZRectangle area)
        {
            var selectionQuads = _tilesManager.GetAreaQuads(pageIndex, area);
            if (selectionQuads.Length == 0)
                return;

            ClearSelectionQuads();

            _isAreaSelected = true;
            _area = area;
            Selection = new Selection(
                pageIndex, selectionQuads,
                (new Point2D { X = area.X0, Y = area.Y0 }, new Point2D { X = area.X1, Y = area.Y1 }),
                isSearchMatch: false);
        }

        /// <summary>
        /// The viewer argument is not used. The answer comes from the overlay of the selected page.
        /// </summary>
        public bool IsTextSelected(IDocumentViewer viewer)
        {
            if (_selectionPage == null)
                return false;

            var control = SelectionQuadsControl.GetSelectionQuadsControl(_selectionPage);
            return control.IsAnySelected;
        }

        /// <summary>
        /// Converts the overlay's anchors back to WPF page units with STextToDpi.
        /// </summary>
        public (Point anchor, Point end) GetSelectionArea()
        {
            if (_selectionPage == null)
                return default;

            var control = SelectionQuadsControl.GetSelectionQuadsControl(_selectionPage);
            var (p0, p1) = control.SelectedArea;
            var start = new Point(Standard.DpiHelper.STextToDpi(p0.X), Standard.DpiHelper.STextToDpi(p0.Y));
            var end = new Point(Standard.DpiHelper.STextToDpi(p1.X), Standard.DpiHelper.STextToDpi(p1.Y));
            return (start, end);
        }

        /// <summary>
        /// Returns the left-most X and the larger lower-edge Y of the first quad in WPF units, or
        /// the default point when no quads exist.
        /// </summary>
        public Point GetSelectionAnchor()
        {
            if (_selectionPage == null)
                return default;

            var control = SelectionQuadsControl.GetSelectionQuadsControl(_selectionPage);
            var quads = control.GetSelectionQuads();
            if (!quads.Any())
                return default;

            var quad = quads.First();
            var minX = Math.Min(quad.Ll.X, quad.Ul.X);
            var maxY = Math.Max(quad.Ll.Y, quad.Lr.Y);
            return new Point(Standard.DpiHelper.STextToDpi(minX), Standard.DpiHelper.STextToDpi(maxY));
        }

        /// <summary>
        /// Flattens the quads into eight floats each: minX,topY, maxX,topY, maxX,bottomY,
        /// minX,bottomY. Y is flipped against page height, so with a height of 800, a quad spanning
        /// Y 100..120 gives topY 700 and bottomY 680.
        /// </summary>
        public float[] GetSelectionQuads()
        {
            if (_selectionPage == null)
                return null;

            var control = SelectionQuadsControl.GetSelectionQuadsControl(_selectionPage);
            var quads = control.GetSelectionQuads();
            if (!quads.Any())
                return null;

            // Page height is converted to the same units as the quads before subtracting.
            var pageHeight = Standard.DpiHelper.DpiToSText((float)_selectionPage.Height);
            var result = new List<float>();
            foreach (var quad in quads)
            {
                var minX = Math.Min(quad.Ll.X, quad.Ul.X);
                var maxX = Math.Max(quad.Lr.X, quad.Ur.X);
                var topY = pageHeight - Math.Min(quad.Ul.Y, quad.Ur.Y);
                var bottomY = pageHeight - Math.Max(quad.Ll.Y, quad.Lr.Y);
                result.AddRange(new[] { minX, topY, maxX, topY, maxX, bottomY, minX, bottomY });
            }

            return result.ToArray();
        }

        public int GetSelectionPageNumber()
        {
            return _selectionPageIndex;
        }

        /// <summary>
        /// Serializes searches through the semaphore. The lock is released even if the search
        /// throws.
        /// </summary>
        public async Task<bool> HandleSearch(TextSearchRequest search, bool searchUp, bool forceNewSearch,
            ITextSearchListener listener)
        {
            try
            {
                await _searchLock.WaitAsync();
                return await HandleSearchCore(search, searchUp, forceNewSearch, listener);
            }
            finally
            {
                _searchLock.Release();
            }
        }

        private async Task<bool> HandleSearchCore(TextSearchRequest search, bool searchUp, bool forceNewSearch,
            ITextSearchListener listener)
        {
            // A new search starts when none exists, the request differs by Equals, or
            // forceNewSearch is set. Otherwise the cached search moves on to its next result.
            if (_currentSearch == null || !_currentSearch.Request.Equals(search) || forceNewSearch)
            {
                // SearchOnPage is called for every accepted page while the dictionary is built, so
                // all page searches are requested before the first result is awaited. Pages
                // rejected by PageFilter get an already-completed empty list.
                var pageResults = Enumerable.Range(0, _tilesManager.PageCount)
                    .ToDictionary(i => i, i => search.PageFilter.Accept(i)
                        ? SearchOnPage(search, i, _tilesManager)
                        : Task.FromResult((IReadOnlyList<TextSearchResult>)Array.Empty<TextSearchResult>()));

                _currentSearch = new DocumentSearch(search, pageResults, listener);
            }

            // A null result means there is no further match in the chosen direction, and the
            // listener shows the end-of-document message.
            var result = await _currentSearch.NextResultAsync(searchUp);
            if (result != null)
            {
                ScrollAndSelectText(result.PageIndex, result.Quad);
            }
            else
            {
                listener.ShowEndDocumentMessage(search.Text, searchUp);
            }

            // Returns true whether or not a match was found.
            return true;
        }

        private static async Task<IReadOnlyList<TextSearchResult>> SearchOnPage(TextSearchRequest search, int pageIndex, ITilesManager tilesManager)
        {
            return await tilesManager.SearchText(pageIndex, search.Text, search.MatchCase, search.MatchWholeWord);
        }

        /// <summary>
        /// Clears the selection, scrolls so the quad's upper-left corner is in view, and selects
        /// the quad. The selection is flagged as a search match so ClearSearchHighlights can remove
        /// it.
        /// </summary>
        public void ScrollAndSelectText(int pageIndex, Quad2D quad)
        {
            ClearSelectionQuads();

            _viewer.GoToPageAndScroll(
                pageIndex,
                Standard.DpiHelper.STextToDpi(quad.Ul.X),
                Standard.DpiHelper.STextToDpi(quad.Ul.Y));

            Selection = new Selection(pageIndex, new[] { quad }, (quad.Ul, quad.Lr), isSearchMatch: true);
        }

        /// <summary>
        /// Groups the result quads by page for the highlight overlays. A null input sets
        /// SearchHighlights to null.
        /// </summary>
        public void HighlightSearchResults(IEnumerable<TextSearchResult> results)
        {
            SearchHighlights = results?.GroupBy(r => r.PageIndex)
                .ToDictionary(g => g.Key, g => g.Select(r => r.Quad).ToArray());
        }

        /// <summary>
        /// Removes the highlights and also the current selection, but only if that selection came
        /// from search.
        /// </summary>
        public void ClearSearchHighlights()
        {
            SearchHighlights = null;
            if (Selection?.IsSearchMatch == true)
                ClearSelectionQuads();
        }
    }
}
