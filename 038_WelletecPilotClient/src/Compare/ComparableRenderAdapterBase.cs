/*
 * Adapts an XPS render view model to the comparison interfaces: most members forward to the view
 * model, while the adapter keeps the difference points, the page of the selected difference and
 * whether a scroll is pending. EnableComparisionMode hooks page-load and zoom events. Draw paints
 * difference adorners and the cross marker on the compared pages and hooks scrollbar resizes so
 * the scrollbar marks are redrawn. GoToDifference either draws the cross at once or navigates and
 * leaves the drawing to the page-load handler. RemoveDiffAdorner and DisableComparisionMode undo
 * these hooks, and Dispose calls DisableComparisionMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.DocumentComparer.UI;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.Compare
{
    class ComparableRenderAdapterBase: IComparableRender, IComparableRect, ICompareByPagesHandler, IDisposable
    {
        private readonly IXpsRenderViewModel _renderViewModel;
        private readonly IDifferenceDrawer _differenceDrawer;
        private readonly ICompareCrossDrawer _compareCrossDrawer;
        /// <summary>
        /// Set by GoToDifference and cleared after the next DrawCrossAndSpanTo, so only the first
        /// cross drawing after a jump scrolls; later page loads redraw the cross without moving the
        /// view.
        /// </summary>
        private bool _needToSсroll;
        /// <summary>
        /// Zero-based page of the last chosen difference; -1 matches no loaded page view, so
        /// OnPageViewLoaded draws no cross until GoToDifference has run.
        /// </summary>
        private int _diffPageNumber = -1;
        /// <summary>
        /// Filled by callers; DrawInternal does nothing while it is empty, and a cross whose
        /// top-left point is in this list is drawn as a main difference.
        /// </summary>
        public List<Point> Points { get; } = new List<Point>();

        /// <summary>
        /// Re-raised from the view model's zoom watcher with this adapter as sender, but only while
        /// comparison mode is enabled.
        /// </summary>
        public event EventHandler<ZoomChangedDirectionWatcherEventArgs> ZoomChangedSync;
        public event EventHandler<RectEventArgs> OnCompareRectChanged
        {
            add => _renderViewModel.OnCompareRectChanged += value;
            remove => _renderViewModel.OnCompareRectChanged -= value;
        }
        public event EventHandler<RectEventArgs> OnCompareRectResizeCompleted
        {
            add => _renderViewModel.OnCompareRectResizeCompleted += value;
            remove => _renderViewModel.OnCompareRectResizeCompleted -= value;
        }

        protected ComparableRenderAdapterBase(
            IXpsRenderViewModel xpsRenderViewModel, 
            IDifferenceDrawer differenceDifferenceDrawer, 
            ICompareCrossDrawer compareCrossDrawer)
        {
            _renderViewModel = xpsRenderViewModel;
            _differenceDrawer = differenceDifferenceDrawer;
            _compareCrossDrawer = compareCrossDrawer;
        }

        private IDocumentViewer Viewer => _renderViewModel.DocumentViewer;
        public ScrollViewer ScrollViewer => _renderViewModel.ScrollViewer;
        public int[] FilteredPages => _renderViewModel.FilteredPages;

        /// <summary>
        /// Adorners are removed before the filter changes so marks drawn for the old page set do
        /// not stay on screen.
        /// </summary>
        public void ProcessFilterPagesChanged(int[] filteredPages)
        {
            RemoveDiffAdorner();
            _renderViewModel.ProcessFilterPagesChanged(filteredPages);
        }

        public virtual void ShowCompareSettingsPanel(ICompareSettings settings, ComparedDocs compareResult)
        {
            // A null compare result is shown as zero differences.
            int diffCount = compareResult?.DocPoints.Count ?? 0;
            _renderViewModel.ShowCompareSettingsPanel(settings, diffCount);
        }

        public void AddOrChangeCompareRect(Rect rect)
        {
            _renderViewModel.AddOrChangeCompareRect(rect);
        }

        public void RemoveCompareRects()
        {
            _renderViewModel.RemoveCompareRects();
        }

        public Rect CompareRect => _renderViewModel.CompareRect;

        public double Zoom
        {
            get { return _renderViewModel.Zoom; }
            set { _renderViewModel.Zoom = value; }
        }

        public int PageCount
        {
            get
            {
                // With FilteredPages {2, 5, 7} the count is 3; a null or empty filter falls back
                // to the viewer's full page count.
                if (FilteredPages == null || !FilteredPages.Any())
                    return Viewer.PageCount;
                return FilteredPages.Length;
            }
        }

        /// <summary>
        /// The handlers added here must be removed in DisableComparisionMode. Calling Enable twice
        /// subscribes once.
        /// </summary>
        public void EnableComparisionMode()
        {
            // Full screen and rotation stay off while comparing; DisableComparisionMode turns them
            // back on.
            _renderViewModel.IsFullScreenModeAllowed = false;
            _renderViewModel.OnPageViewLoaded -= OnPageViewLoaded;
            _renderViewModel.OnZoomChangedDirectionWatcher -= OnOnZoomChangedDirectionWatcher;
            _renderViewModel.OnPageViewLoaded += OnPageViewLoaded;
            _renderViewModel.OnZoomChangedDirectionWatcher += OnOnZoomChangedDirectionWatcher;
            _renderViewModel.IsRotationAllowed = false;
        }

        public void DisableComparisionMode()
        {
            _renderViewModel.IsFullScreenModeAllowed = true;
            _renderViewModel.OnPageViewLoaded -= OnPageViewLoaded;
            _renderViewModel.OnZoomChangedDirectionWatcher -= OnOnZoomChangedDirectionWatcher;
            _renderViewModel.IsRotationAllowed = true;
            _renderViewModel.HideComparePanel();
        }

        private void OnOnZoomChangedDirectionWatcher(object sender, ZoomChangedDirectionWatcherEventArgs routedEventArgs)
        {
            ZoomChangedSync?.Invoke(this, routedEventArgs);
        }

        public void OnDocumentShown()
        {
            // ViewPageNumber is one-based while page views are zero-based, so with page 3 shown
            // the differences for index 2 are drawn.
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
            // The target is stored first because, when navigation is needed, the cross is drawn
            // later by OnPageViewLoaded using these values.
            _needToSсroll = true;
            _diffPageNumber = diffRect.PageNumber;
            _compareCrossDrawer.SetDiffToShow(diffRect);
            // Difference pages are zero-based but GoToPage and ViewPageNumber are one-based, so a
            // difference on index 4 means page 5.
            var pageNumber = diffRect.PageNumber + 1;

            var viewer = _renderViewModel.DocumentViewer;
            var pageView = viewer.PageViews.FirstOrDefault(p => p.PageNumber == diffRect.PageNumber && p.IsLoaded);
            // If the page view is not loaded and the viewer is on another page, the method
            // navigates and returns; when that page loads, OnPageViewLoaded matches
            // _diffPageNumber and draws and scrolls. In every other case the cross is drawn
            // immediately.
            if (pageView == null && viewer.ViewPageNumber != pageNumber)
            {
                viewer.GoToPage(pageNumber);
                return;
            }

            DrawCrossAndSpanTo(viewer, diffRect.PageNumber);
        }

        /// <summary>
        /// Scrolls to the top-left corner of the difference only when a jump is pending, then
        /// redraws the cross, flagged as main when that corner is in Points.
        /// </summary>
        private void DrawCrossAndSpanTo(IDocumentViewer viewer, int pageNumber)
        {
            if (_needToSсroll)
            {
                viewer.ScrollToPoint(_compareCrossDrawer.GetDiffPoint(), pageNumber);
            }
            var isMainDiff = Points.Contains(_compareCrossDrawer.GetDiffPoint());
            _compareCrossDrawer.Draw(viewer.PageViews, pageNumber, isMainDiff);
            _needToSсroll = false;
        }

        /// <summary>
        /// Every page view that finishes loading has its difference adorners redrawn, and the page
        /// holding the selected difference also gets the cross.
        /// </summary>
        private void OnPageViewLoaded(object sender, EventArgs eventArgs)
        {
            // Senders that are not DocumentPageView are ignored.
            var view = sender as DocumentPageView;
            if (view != null)
            {
                _differenceDrawer.Draw(Viewer.PageViews, view.PageNumber);
                if (view.PageNumber == _diffPageNumber)
                    DrawCrossAndSpanTo(Viewer, view.PageNumber);
            }
        }

        public void StartComparison()
        {
            // The comparing flag and blocking progress set here are cleared again by
            // EndComparison.
            _renderViewModel.IsComparing = true;
            _renderViewModel.ShowBlockingProgress(Client.Properties.Resources.CompareInProgress);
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
            _renderViewModel.HideComparePanel();
        }

        public virtual void RemoveDiffAdorner()
        {
            // Detaching handlers that were never attached has no effect, so this can run before
            // any Draw.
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

        /// <summary>
        /// Initialises the factory with the viewer and gives it to the difference drawer, then
        /// draws the differences and the cross for each page index below ComparedPageCount.
        /// </summary>
        internal void DrawInternal(IDiffAdornerFactory factory)
        {
            // Returns before the factory is used or the scrollbar handlers are attached, so an
            // empty point list leaves the view untouched.
            if(!Points.Any()) return;
            _differenceDrawer.SetFactory(factory.Init(Viewer));
            var isMiatDiff = Points.Contains(_compareCrossDrawer.GetDiffPoint());
            for (int i = 0; i < factory.ComparedPageCount; i++)
            {
                _differenceDrawer.Draw(Viewer.PageViews, i);
                _compareCrossDrawer.Draw(Viewer.PageViews, i, isMiatDiff);
            }

            // These subscriptions are removed again in RemoveDiffAdorner.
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
            if (sender is System.Windows.Controls.Primitives.ScrollBar scrollBar)
            {
                // The viewport is set to the scrollbar's new height before the marks are redrawn
                // against the document height.
                scrollBar.ViewportSize = sizeChangedEventArgs.NewSize.Height;
                _differenceDrawer.DrawDifferenceOnVerticalScrollbar(scrollBar, Viewer.GetDocumentHeight());
            }
        }

        private void OnHorizontalScrollSizeChanged(object sender, SizeChangedEventArgs scrollChangedEventArgs)
        {
            if (sender is System.Windows.Controls.Primitives.ScrollBar scrollBar)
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
            // Disposing only leaves comparison mode; the difference adorners stay until
            // RemoveDiffAdorner is called.
            DisableComparisionMode();
        }

        public event EventHandler<CompareByPagesEventArgs> OnComparablePagesChanged
        {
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
            // Passes null as the page filter, which also removes the difference adorners through
            // ProcessFilterPagesChanged.
            ProcessFilterPagesChanged(null);
        }

        public void SetMaxPages(int leftMaxPage, int rightMaxPage)
        {
            _renderViewModel.SetCompareMaxPages(leftMaxPage, rightMaxPage);
        }
    }
}
