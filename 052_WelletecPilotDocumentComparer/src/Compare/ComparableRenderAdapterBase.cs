/*
 * Adapts one document viewer's view model for comparison. Compare-rectangle, zoom, toolbar,
 * progress and page-filter calls are forwarded to the IXpsRenderViewModel, while difference and
 * cross adorners are drawn on page views and scroll bars through two drawers.
 * EnableComparisionMode subscribes to page-load and zoom events, and each loaded page then redraws
 * its differences and the cross. A page load also finishes a scroll that GoToDifference requested
 * while the target page was not yet loaded. Draw marks every compared page and hooks scroll bar
 * size changes; RemoveDiffAdorner unhooks them, clears the adorners and cancels any pending
 * scroll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.DocumentComparer.DataStructures;
using Welletec.Pilot.DocumentComparer.UI;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.DocumentComparer.Compare
{
    public class ComparableRenderAdapterBase : IComparableRender, IComparableRect, ICompareByPagesHandler, IDisposable
    {
        /// <summary>
        /// Backing delegates for the two custom events below; the adapter stays subscribed to the
        /// view model only while at least one handler is attached here.
        /// </summary>
        private EventHandler<RectEventArgs> _compareRectChanged;
        private EventHandler<RectEventArgs> _compareRectResizeCompleted;

        public event EventHandler<RectEventArgs> OnCompareRectChanged
        {
            add
            {
                // The first handler added hooks the view model, whose events are then re-raised
                // with this adapter as sender; later handlers only chain onto the delegate.
                if (_compareRectChanged == null)
                    _renderViewModel.OnCompareRectChanged += RaiseCompareRectChanged;

                _compareRectChanged += value;
            }
            remove
            {
                _compareRectChanged -= value;

                // Once the last handler is gone the delegate is null, so the view model
                // subscription is dropped and the view model no longer reaches this adapter
                // through this event.
                if (_compareRectChanged == null)
                    _renderViewModel.OnCompareRectChanged -= RaiseCompareRectChanged;
            }
        }

        public event EventHandler<RectEventArgs> OnCompareRectResizeCompleted
        {
            add
            {
                // Same attach-on-first-handler scheme as OnCompareRectChanged, for the end of a
                // resize.
                if (_compareRectResizeCompleted == null)
                    _renderViewModel.OnCompareRectResizeCompleted += RaiseCompareRectResizeCompleted;

                _compareRectResizeCompleted += value;
            }
            remove
            {
                _compareRectResizeCompleted -= value;

                if (_compareRectResizeCompleted == null)
                    _renderViewModel.OnCompareRectResizeCompleted -= RaiseCompareRectResizeCompleted;
            }
        }

        /// <summary>
        /// Raised from the view model's zoom-direction event with this adapter as sender, but only
        /// while comparison mode is enabled.
        /// </summary>
        public event EventHandler<ZoomChangedDirectionWatcherEventArgs> ZoomChangedSync;

        private void RaiseCompareRectChanged(object sender, RectEventArgs e) => _compareRectChanged?.Invoke(this, e);
        private void RaiseCompareRectResizeCompleted(object sender, RectEventArgs e) => _compareRectResizeCompleted?.Invoke(this, e);

        private readonly IXpsRenderViewModel _renderViewModel;
        private readonly IDifferenceDrawer _differenceDrawer;
        private readonly ICompareCrossDrawer _compareCrossDrawer;

        /// <summary>
        /// Set by GoToDifference when the cross must still be scrolled into view, and cleared once
        /// that scroll happens or adorners are removed; _pageToScrollTo of -1 means no target page.
        /// </summary>
        private bool _needToSсroll;
        /// <summary>
        /// Created lazily by GetOrCreateAlignmentGuide and reset to null by RemoveAlignmentGuide.
        /// </summary>
        private AlignmentGuideAdorner _alignmentGuide;
        private int _pageToScrollTo = -1;

        /// <summary>
        /// DrawInternal does nothing while this list is empty, and a diff whose top-left point is
        /// in it is drawn as the main difference.
        /// </summary>
        public List<Point> Points { get; } = new List<Point>();

        protected ComparableRenderAdapterBase(IXpsRenderViewModel xpsRenderViewModel, IDifferenceDrawer differenceDifferenceDrawer, ICompareCrossDrawer compareCrossDrawer)
        {
            _renderViewModel = xpsRenderViewModel;
            _differenceDrawer = differenceDifferenceDrawer;
            _compareCrossDrawer = compareCrossDrawer;
        }

        private IDocumentViewer Viewer => _renderViewModel.DocumentViewer;

        public ScrollViewer ScrollViewer => _renderViewModel.ScrollViewer;

        public int[] FilteredPages => _renderViewModel.FilteredPages;

        public void ProcessFilterPagesChanged(int[] filteredPages)
        {
            // Comparison adorners are cleared before the view model applies the new filter, so
            // marks drawn for the previous page set are not left behind.
            RemoveDiffAdorner();
            _renderViewModel.ProcessFilterPagesChanged(filteredPages);
        }

        public virtual void ShowCompareSettingsPanel(ICompareSettings settings, ComparedDocs compareResult)
        {
            // With no compare result the panel is shown with a count of zero.
            var differenceCount = compareResult?.DocPoints.Count ?? 0;
            _renderViewModel.ShowCompareSettingsPanel(settings, differenceCount);
        }


        public void AddOrChangeCompareRect(Rect rect, int? pageIndex)
        {
            _renderViewModel.AddOrChangeCompareRect(rect, pageIndex);
        }

        public int? CompareRectPage => _renderViewModel.CompareRectPage;

        public void SetCompareRectGhost(ImageSource ghost)
        {
            _renderViewModel.SetCompareRectGhost(ghost);
        }

        public void SetCompareRectOffset(Vector? offset)
        {
            _renderViewModel.SetCompareRectOffset(offset);
        }

        public void SetCompareRectSnap(Rect? snap)
        {
            _renderViewModel.SetCompareRectSnap(snap);
        }

        public void RemoveCompareRects()
        {
            _renderViewModel.RemoveCompareRects();
        }

        public Rect CompareRect => _renderViewModel.CompareRect;

        public double Zoom
        {
            get => _renderViewModel.Zoom;
            set => _renderViewModel.Zoom = value;
        }

        /// <summary>
        /// With no filter, or an empty one, this is the viewer's full page count; otherwise it is
        /// the number of filtered pages, e.g. a filter of {0, 2, 5} gives 3.
        /// </summary>
        public int PageCount => FilteredPages == null || !FilteredPages.Any() ? Viewer.PageCount : FilteredPages.Length;

        public IReadOnlyList<double> GetPagesHeight() => Viewer.GetPagesHeight();

        public double GetVerticalPageSpacing() => Viewer.GetVerticalPageSpacing();

        public void ShowAlignmentGuide(AlignmentGuide guide)
        {
            if (guide == null)
            {
                // A null guide only hides the existing adorner, which stays cached and is reused
                // by the next guide.
                _alignmentGuide?.Hide();
                return;
            }

            var adorner = GetOrCreateAlignmentGuide();
            // The adorner is null when no scroll viewer or adorner layer is available, and then
            // the guide is silently not shown.
            adorner?.Show(guide);
        }

        private AlignmentGuideAdorner GetOrCreateAlignmentGuide()
        {
            if (_alignmentGuide != null)
                return _alignmentGuide;

            var scrollViewer = _renderViewModel.ScrollViewer;
            if (scrollViewer == null)
                return null;

            // The layer above the scroll viewer is preferred, with the scroll viewer itself as the
            // adorned element.
            var adornerLayer = AdornerLayer.GetAdornerLayer(scrollViewer);
            UIElement adornedElement = scrollViewer;

            // With no layer above the scroll viewer, the guide is adorned on its content and
            // placed in the view model's document layer.
            if (adornerLayer == null)
            {
                adornedElement = scrollViewer.Content as UIElement;
                adornerLayer = adornedElement == null
                    ? null
                    : _renderViewModel.GetAdornerLayer(AdornerLayerType.Document);
            }

            // When no layer is found nothing is cached, so the next call tries again.
            if (adornerLayer == null)
                return null;

            _alignmentGuide = new AlignmentGuideAdorner(adornedElement, scrollViewer);
            adornerLayer.Add(_alignmentGuide);
            return _alignmentGuide;
        }

        private void RemoveAlignmentGuide()
        {
            if (_alignmentGuide == null)
                return;

            // The guide is taken off the document layer and cleared, and the field is reset so the
            // next ShowAlignmentGuide builds a fresh adorner.
            _renderViewModel.RemoveAdornerFromLayer(_alignmentGuide, AdornerLayerType.Document);
            _alignmentGuide.ClearAdorner();
            _alignmentGuide = null;
        }

        public void EnableComparisionMode()
        {
            _renderViewModel.IsFullScreenModeAllowed = false;
            // Unsubscribing before subscribing keeps a second call from attaching the handlers
            // twice.
            _renderViewModel.OnPageViewLoaded -= OnPageViewLoaded;
            _renderViewModel.OnZoomChangedDirectionWatcher -= OnOnZoomChangedDirectionWatcher;
            _renderViewModel.OnPageViewLoaded += OnPageViewLoaded;
            _renderViewModel.OnZoomChangedDirectionWatcher += OnOnZoomChangedDirectionWatcher;
            _renderViewModel.IsRotationAllowed = false;
        }

        public void DisableComparisionMode()
        {
            // Restores full screen and rotation, detaches both handlers and hides the compare
            // panel.
            _renderViewModel.IsFullScreenModeAllowed = true;
            _renderViewModel.OnPageViewLoaded -= OnPageViewLoaded;
            _renderViewModel.OnZoomChangedDirectionWatcher -= OnOnZoomChangedDirectionWatcher;
            _renderViewModel.IsRotationAllowed = true;
            _renderViewModel.HideComparePanel();
        }

        private void OnOnZoomChangedDirectionWatcher(object sender, ZoomChangedDirectionWatcherEventArgs routedEventArgs) => ZoomChangedSync?.Invoke(this, routedEventArgs);

        public void OnDocumentShown()
        {
            // ViewPageNumber is one-based while page views use zero-based page numbers, hence the
            // -1.
            _differenceDrawer.Draw(Viewer.PageViews, Viewer.ViewPageNumber - 1);
            DrawDifferenceOnScrollBars();
            Viewer.UpdateTiles(false);
        }

        public void IncreaseZoom()
        {
            _renderViewModel.IncreaseZoom();
        }

        public void DecreaseZoom()
        {
            _renderViewModel.DecreaseZoom();
        }

        public virtual void GoToDifference(DiffCooridnate diffRect)
        {
            _needToSсroll = true;
            // The pending scroll is recorded before any navigation, so the page-load handler can
            // complete it once the target page view loads.
            _pageToScrollTo = diffRect.PageNumber;
            _compareCrossDrawer.SetDiffToShow(diffRect);

            // Converts to the one-based number used by ViewPageNumber and GoToPage, e.g. a diff on
            // page 3 navigates to page 4.
            var pageNumber = diffRect.PageNumber + 1;
            var viewer = _renderViewModel.DocumentViewer;

            // If the page is not loaded and not current, the viewer navigates and the cross is
            // drawn later from OnPageViewLoaded. If it is already current, drawing goes ahead and
            // the scroll stays pending.
            if (viewer.PageViews.FirstOrDefault(p => p.PageNumber == diffRect.PageNumber && p.IsLoaded) == null)
            {
                if (viewer.ViewPageNumber != pageNumber)
                {
                    viewer.GoToPage(pageNumber);
                    return;
                }
            }

            DrawCrossAndSpanTo(viewer, diffRect.PageNumber);
        }

        private void DrawCrossAndSpanTo(IDocumentViewer viewer, int pageNumber)
        {
            if (_needToSсroll)
            {
                // The scroll waits until the target page view is loaded; until then the flag stays
                // set, so a later page load retries it.
                if (_pageToScrollTo >= 0)
                {
                    if (viewer.PageViews.Any(p => p.PageNumber == _pageToScrollTo && p.IsLoaded))
                    {
                        // Scrolls to the top-left corner of the diff bounds on the target page.
                        viewer.ScrollToPoint(_compareCrossDrawer.GetDiffPoint(), _pageToScrollTo);
                        _needToSсroll = false;
                    }
                }
            }

            // The diff counts as main when its top-left point is one of this adapter's Points.
            var isMainDiff = Points.Contains(_compareCrossDrawer.GetDiffPoint());
            _compareCrossDrawer.Draw(viewer.PageViews, pageNumber, isMainDiff);
        }

        private void OnPageViewLoaded(object sender, EventArgs eventArgs)
        {
            if (sender is DocumentPageView page)
            {
                // Each newly loaded page gets its difference marks, and the cross is redrawn,
                // which also completes a pending scroll.
                _differenceDrawer.Draw(Viewer.PageViews, page.PageNumber);
                DrawCrossAndSpanTo(Viewer, page.PageNumber);
            }
        }

        public void StartComparison()
        {
            _renderViewModel.IsComparing = true;
        }

        public void ShowCompareProgress(BackgroundProgress progress)
        {
            _renderViewModel.BackgroundProgress = progress;
        }

        public void HideCompareProgress(BackgroundProgress progress)
        {
            // Progress is cleared only when this same object is still shown, so hiding an older
            // progress does not remove a newer one.
            if (ReferenceEquals(_renderViewModel.BackgroundProgress, progress))
                _renderViewModel.BackgroundProgress = null;
        }

        public void HideNavigation()
        {
            _renderViewModel.HideDocumentExplorer();
            _renderViewModel.ResetNavigation();
        }

        public IDocumentPaginatorSource DocumentPaginatorSource => _renderViewModel.Document;

        public virtual void EndComparison()
        {
            _renderViewModel.IsComparing = false;
            _renderViewModel.HideBlockingProgress();
        }

        public virtual void RemoveDiffAdorner()
        {
            // Cancels any pending scroll, so a later page load does not jump to an old difference.
            _needToSсroll = false;
            _pageToScrollTo = -1;

            RemoveAlignmentGuide();
            // Detaches the scroll bar handlers that DrawInternal attaches.
            Viewer.GetVerticalScrollBar().SizeChanged -= OnVerticatlScrollSizeChanged;
            Viewer.GetHorizontalScrollBar().SizeChanged -= OnHorizontalScrollSizeChanged;

            _differenceDrawer.RemoveAdorners();
            _compareCrossDrawer.RemoveAdorners();

            _renderViewModel.HideCompareInfo();
        }

        public virtual void Draw(IDiffAdornerFactory factory)
        {
            DrawInternal(factory);
        }

        internal void DrawInternal(IDiffAdornerFactory factory)
        {
            // With no points nothing is drawn and the scroll bar handlers are not attached.
            if (!Points.Any())
                return;

            // The factory is initialised with this viewer before the drawer uses it.
            _differenceDrawer.SetFactory(factory.Init(Viewer));

            // Computed once and applied to every page's cross.
            var isMainDiff = Points.Contains(_compareCrossDrawer.GetDiffPoint());

            // Draws pages 0 through ComparedPageCount - 1, e.g. a count of 3 draws pages 0, 1 and
            // 2.
            for (int i = 0; i < factory.ComparedPageCount; i++)
            {
                _differenceDrawer.Draw(Viewer.PageViews, i);
                _compareCrossDrawer.Draw(Viewer.PageViews, i, isMainDiff);
            }

            // Scroll bar size changes redraw the scroll bar difference markers at the new size,
            // until RemoveDiffAdorner detaches these handlers.
            Viewer.GetVerticalScrollBar().SizeChanged += OnVerticatlScrollSizeChanged;
            Viewer.GetHorizontalScrollBar().SizeChanged += OnHorizontalScrollSizeChanged;

            DrawDifferenceOnScrollBars();
        }

        public DocumentContext GetDocumentContext()
        {
            return _renderViewModel.Context;
        }

        private void OnVerticatlScrollSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            if (sender is ScrollBar verticalScrollBar)
            {
                // The viewport size is updated from the new height before the vertical markers are
                // redrawn against the document height.
                verticalScrollBar.ViewportSize = sizeChangedEventArgs.NewSize.Height;
                _differenceDrawer.DrawDifferenceOnVerticalScrollbar(verticalScrollBar, Viewer.GetDocumentHeight());
            }
        }

        private void OnHorizontalScrollSizeChanged(object sender, SizeChangedEventArgs scrollChangedEventArgs)
        {
            if (sender is ScrollBar scrollBar)
            {
                // Same as the vertical case, using the new width and the document width.
                scrollBar.ViewportSize = scrollChangedEventArgs.NewSize.Width;
                _differenceDrawer.DrawDifferenceOnHorizontalScrollbar(scrollBar, Viewer.GetDocumentWidth());
            }
        }

        private void DrawDifferenceOnScrollBars()
        {
            _differenceDrawer.DrawDifferenceOnVerticalScrollbar(Viewer.GetVerticalScrollBar(), Viewer.GetDocumentHeight());
            _differenceDrawer.DrawDifferenceOnHorizontalScrollbar(Viewer.GetHorizontalScrollBar(), Viewer.GetDocumentWidth());
        }

        public void Dispose()
        {
            // Disposal only leaves comparison mode; drawn adorners are not removed here.
            DisableComparisionMode();
        }

        public event EventHandler<CompareByPagesEventArgs> OnComparablePagesChanged
        {
            // Unlike the compare-rectangle events, handlers attach straight to the view model and
            // are not re-raised with this adapter as sender.
            add => _renderViewModel.OnComparablePagesChanged += value;
            remove => _renderViewModel.OnComparablePagesChanged -= value;
        }

        public void ShowEmptyToolBar()
        {
            _renderViewModel.ShowEmptyToolBar();
        }

        public void SetTextForEmptyToolBar(string leftRangeText, string rightRangeText)
        {
            _renderViewModel.SetTextForEmptyToolBar(leftRangeText, rightRangeText);
        }

        public void ShowToolBar()
        {
            _renderViewModel.ShowCompareByPagesToolBar();
        }

        public void HideAllTollBars()
        {
            _renderViewModel.HideCompareByPagesToolBar();
            // Hiding the toolbars also clears the page filter, which removes the difference
            // adorners as well.
            ProcessFilterPagesChanged(null);
        }

        public void SetMaxPages(int leftMaxPage, int rightMaxPage)
        {
            _renderViewModel.SetCompareMaxPages(leftMaxPage, rightMaxPage);
        }
    }
}
