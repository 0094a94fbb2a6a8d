/*
 * Runs a side-by-side comparison of two rendered documents and keeps their views in step. The two
 * documents sit in a slot dictionary, and their scroll, zoom, compare-area and page-filter events
 * are handed to a worker that mirrors each change onto the other document. A one-second, one-shot
 * timer delays comparison until compare-area edits settle; then a text or overlay comparison runs
 * asynchronously with its own cancellation source and progress bar. Its difference points form a
 * linked list that navigation walks in a loop. In overlay mode, dropping or drawing an area starts
 * a background search that snaps the area on the other document, and each document shows a ghost
 * image of the other document's area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Welletec.Pilot.Common;
using Welletec.Pilot.Controls.Properties;
using Welletec.Pilot.DocumentComparer.DataStructures;
using Welletec.Pilot.DocumentComparer.OverlayEngine;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.DocumentComparer.Compare
{
    /// <summary>
    /// Serves the settings panel, through ICompareExecutor, and the host that adds and removes
    /// documents. Every member that touches a render expects to run on the dispatcher thread,
    /// except work that is marshalled through _dispatcher.
    /// </summary>
    public class CompareManager : ICompareManager, ICompareExecutor, IDisposable
    {
        /// <summary>
        /// Shared with the worker's comparison, and used to report errors from the background area
        /// searches and ghost renders.
        /// </summary>
        private readonly ExceptionInvoker _exceptionInvoker;

        /// <summary>
        /// Slots 0 and 1 hold the compared documents. Many methods treat the first value as the
        /// owner of the settings panel and the progress bar.
        /// </summary>
        private readonly Dictionary<int, IComparableRender> _documentsInComparing = new Dictionary<int, IComparableRender>();

        /// <summary>
        /// Does the actual mirroring, comparing and coordinate mapping; this class only decides
        /// when to call it and with which documents.
        /// </summary>
        private readonly ICompareWorker _compareWorker;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly CompareSettingsPanelModel _compareSettingsPanelModel;
        /// <summary>
        /// A one-shot timer of 1000 ms, so each Start fires StartCompare once. Stop in StartCompare
        /// and SynchronizeCompareRect cancels a pending run, so several edits inside one second
        /// produce a single comparison.
        /// </summary>
        private readonly System.Timers.Timer _startTimer;
        /// <summary>
        /// Belongs to the comparison now running. CompareAsync compares its own source with this
        /// field, so results from a superseded or abandoned run are dropped.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private ComparedDocs _compareResult;
        /// <summary>
        /// Cursor into the DocPoints list of the last result. It moves to the first point after
        /// each comparison that found points, and navigation wraps around both ends.
        /// </summary>
        private LinkedListNode<DiffCooridnate> _currentPositionOfDifference;
        /// <summary>
        /// Set by RemoveFromCompare so that InitCompare leaves navigation visible when a document
        /// is swapped in. ExitFromCompareMode clears it.
        /// </summary>
        private bool _wasChangeNewDoc;
        private Task _compareTask;
        /// <summary>
        /// Tint of the ghost images of the compare areas.
        /// </summary>
        private static readonly System.Windows.Media.Color GHOST_COLOR = System.Windows.Media.Color.FromRgb(0, 110, 230);

        public ICompareSettings Settings => _compareSettingsPanelModel;

        public bool IsBusy { get; private set; }

        /// <summary>
        /// Kept separate from _ghostRender, so starting a new area search cancels only the previous
        /// search and leaves ghost rendering alone.
        /// </summary>
        private CancellationTokenSource _areaSearch;
        private CancellationTokenSource _ghostRender;

        // snap-магнит активного перетаскивания области
        private AreaMagnet _magnet;
        /// <summary>
        /// The document the active magnet moves. When a drag switches to the other document, the
        /// magnet is rebuilt.
        /// </summary>
        private IComparableRender _magnetTarget;

        /// <summary>
        /// The start timer is wired here but only started by the compare-area handlers and area
        /// searches.
        /// </summary>
        public CompareManager(IPageAnalyzer pageAnalyzer, IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _exceptionInvoker = new ExceptionInvoker();
            _compareWorker = new CompareWorker(pageAnalyzer);
            _compareSettingsPanelModel = new CompareSettingsPanelModel(this, dispatcher);
            _startTimer = new System.Timers.Timer(1000)
            {
                AutoReset = false
            };
            _startTimer.Elapsed += StartCompare;
        }

        /// <summary>
        /// A positive shift moves one point forward; zero or a negative shift moves one back,
        /// wrapping at the ends. The method returns the zero-based index of the new point. With 3
        /// points and the cursor on the last, shift 1 wraps to the first and returns 0. It needs a
        /// cursor, which exists only after a comparison found points.
        /// </summary>
        public int ShiftToDifference(int shift)
        {
            if (shift > 0)
            {
                _currentPositionOfDifference = _currentPositionOfDifference.Next ?? _currentPositionOfDifference.List.First;
            }
            else
            {
                _currentPositionOfDifference = _currentPositionOfDifference.Previous ?? _currentPositionOfDifference.List.Last;
            }

            NavigateToCurrentDifference();
            // The index is found by scanning from the head for the first item that equals the
            // current value under ==.
            return _currentPositionOfDifference.List.Select((item, index) => new { item, index }).First(x => x.item == _currentPositionOfDifference.Value).index;
        }

        /// <summary>
        /// Cancels the pending area search, the magnet and the ghost rendering before the areas
        /// vanish, so no late result can redraw an area that was just removed.
        /// </summary>
        public void RemoveCompareRects()
        {
            _areaSearch?.Cancel();
            StopMagnet();
            _ghostRender?.Cancel();
            _compareWorker.ResetCompareAreaOffset();
            foreach (var document in _documentsInComparing.Values)
            {
                document.RemoveCompareRects();
            }
        }

        /// <summary>
        /// Used by SnapCompareAreaAsync when the event carries no positive snap radius.
        /// </summary>
        private const double DEFAULT_SNAP_RADIUS = 20;

        // область можно двигать, только когда сравнение запущено, а область привязана к странице
        private bool CanMoveCompareArea =>
            _documentsInComparing.Count == 2
            && (Settings as ICompareMode)?.IsOverlay == true
            && _documentsInComparing.Values.All(d => d.CompareRectPage != null);

        /// <summary>
        /// Mirrors a moved area onto the other document as a move. It then refreshes the ghosts
        /// without awaiting, so callers return at once.
        /// </summary>
        private void OnCompareAreaMoved(IComparableRender moved)
        {
            _compareWorker.SynchronizeCompareRect(moved, _documentsInComparing.Values.ToList(),
                new RectEventArgs(moved.CompareRect, moved.CompareRectPage, isMove: true));
            _ = UpdateCompareAreaGhostsAsync();
        }

        /// <summary>
        /// Each call cancels the previous render, so only the latest area positions are drawn.
        /// Ghosts are drawn only when the area can be moved, which means two overlay documents that
        /// both have an area page.
        /// </summary>
        private async Task UpdateCompareAreaGhostsAsync()
        {
            _ghostRender?.Cancel();
            if (!CanMoveCompareArea)
            {
                return;
            }

            var cts = new CancellationTokenSource();
            _ghostRender = cts;
            var docs = _documentsInComparing.Values.ToList();
            try
            {
                var ghosts = new ImageSource[docs.Count];
                for (int i = 0; i < docs.Count; i++)
                {
                    // The reversed index gives docs[0] the ghost of docs[1] and the reverse, so
                    // each document shows the other document's area.
                    var c = docs[docs.Count - 1 - i];
                    ghosts[i] = await AreaLocator.RenderGhostAsync(c.GetDocumentContext(), GetSourcePage(c), c.CompareRect, GHOST_COLOR, cts.Token);
                }

                // All ghosts are applied together, and only if no newer call cancelled this one.
                // This keeps the two documents from showing ghosts of different generations.
                if (cts.IsCancellationRequested)
                {
                    return;
                }

                for (int i = 0; i < docs.Count; i++)
                {
                    docs[i].SetCompareRectGhost(ghosts[i]);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _exceptionInvoker.HandleError(ex);
            }
        }

        /// <summary>
        /// Runs after an area drag ends and searches the target document for the content of the
        /// source document's area. The search covers the dropped rectangle grown by the margin on
        /// every side. A match moves the target area, and the comparison is then scheduled.
        /// </summary>
        private async Task SnapCompareAreaAsync(IComparableRender target, Rect dragRect, double radius)
        {
            _areaSearch?.Cancel();
            var cts = new CancellationTokenSource();
            _areaSearch = cts;
            var source = _documentsInComparing.Values.FirstOrDefault(d => d != target);
            if (source == null || source.CompareRectPage == null || target.CompareRectPage == null)
            {
                // Without area pages on both sides there is nothing to search, so only the delayed
                // comparison is scheduled.
                _startTimer.Start();
                return;
            }

            // Example: a radius of 0 gives a margin of 20. A drop at (100,100) then searches the
            // area's size plus 40 in each direction, starting at (80,80).
            var margin = radius > 0 ? radius : DEFAULT_SNAP_RADIUS;
            // Keeps the area's current size and moves only its top-left corner to the drop point.
            var center = new Rect(dragRect.TopLeft, target.CompareRect.Size);
            var found = center;
            found.Inflate(margin, margin);
            Rect? result;
            try
            {
                result = await AreaLocator.LocateAsync(source.GetDocumentContext(), GetSourcePage(source), source.CompareRect,
                    target.GetDocumentContext(), GetSourcePage(target), found, cts.Token, requireReliable: false);
            }
            catch (OperationCanceledException)
            {
                // A cancelled search returns without starting the timer, because the newer search
                // that cancelled it will start the timer itself.
                return;
            }
            catch (Exception ex)
            {
                _exceptionInvoker.HandleError(ex);
                result = null;
            }

            // Drops the result if a newer search started or the target left the comparison while
            // the search ran.
            if (cts.IsCancellationRequested || !_documentsInComparing.ContainsValue(target))
            {
                return;
            }

            if (result != null)
            {
                // магнит - в пределах строгого радиуса
                var x = Math.Max(center.X - margin, Math.Min(center.X + margin, result.Value.X));
                var y = Math.Max(center.Y - margin, Math.Min(center.Y + margin, result.Value.Y));
                target.AddOrChangeCompareRect(new Rect(x, y, center.Width, center.Height), target.CompareRectPage);
                OnCompareAreaMoved(target);
            }

            // The comparison is scheduled whether or not a match was found.
            _startTimer.Start();
        }

        // индекс страницы в исходном документе: FilteredPages может показывать только часть страниц
        private static int GetSourcePage(IComparableRender doc) => GetSourcePage(doc, doc.CompareRectPage ?? 0);

        /// <summary>
        /// FilteredPages holds one-based source page numbers, one for each visible page. With
        /// [3,5], visible page 1 maps to source page 4. Without a filter, or past its end, the page
        /// number is returned unchanged.
        /// </summary>
        private static int GetSourcePage(IComparableRender doc, int page)
        {
            var pages = doc.FilteredPages;
            if (pages == null || page >= pages.Length)
            {
                return page;
            }

            return pages[page] - 1;
        }

        /// <summary>
        /// Handles an area newly drawn on one document. It searches the same page of the other
        /// document, clamped to that document's page count, and requires a reliable match. With no
        /// match, or after an error, the drawn rectangle is copied unchanged.
        /// </summary>
        private async Task PlaceNewCompareAreaAsync(IComparableRender drawn, IComparableRender other)
        {
            _areaSearch?.Cancel();
            var cts = new CancellationTokenSource();
            _areaSearch = cts;
            var rect = drawn.CompareRect;
            // Example: an area drawn on page 7 of a document, when the other document has 5 pages,
            // is searched on page 4 of the other document.
            var page = Math.Max(0, Math.Min(drawn.CompareRectPage ?? 0, other.PageCount - 1));
            Rect? found = null;
            try
            {
                found = await AreaLocator.LocateAsync(drawn.GetDocumentContext(), GetSourcePage(drawn), rect,
                    other.GetDocumentContext(), GetSourcePage(other, page),
                    new Rect(0, 0, double.MaxValue / 4, double.MaxValue / 4), cts.Token, requireReliable: true);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                _exceptionInvoker.HandleError(ex);
            }

            // The result is abandoned if a newer search started, the other document left, or the
            // drawn area was removed while the search ran.
            if (cts.IsCancellationRequested || !_documentsInComparing.ContainsValue(other) || drawn.CompareRectPage == null)
            {
                return;
            }

            other.AddOrChangeCompareRect(found ?? rect, page);
            OnCompareAreaMoved(other);
            _startTimer.Start();
        }

        /// <summary>
        /// Runs at once, with no timer delay, and jumps to the first difference when the run
        /// finishes.
        /// </summary>
        public void RestartCompare()
        {
            StartCompare(true);
        }

        /// <summary>
        /// The first document is the source of truth for page ranges; the worker copies its ranges
        /// to every document in the comparison.
        /// </summary>
        public void SynchronizeCompareByPages()
        {
            var doc = _documentsInComparing.Values.FirstOrDefault();
            if (doc != null)
            {
                _compareWorker.SynchronizeCompareByPages(doc, _documentsInComparing.Values.ToList());
            }
        }

        public void RemoveCompareByPages()
        {
            foreach (var document in _documentsInComparing.Values)
            {
                document.HideAllTollBars();
            }
        }

        /// <summary>
        /// The first document gets the left range and every other document gets the right range;
        /// all of them get both labels. The comparison then restarts, because the visible pages
        /// changed.
        /// </summary>
        public void SynchronizeCompareByPages(object sender, CompareByPagesEventArgs eventArgs)
        {
            foreach (var document in _documentsInComparing.Values)
            {
                if (document == _documentsInComparing.Values.First())
                {
                    document.ProcessFilterPagesChanged(eventArgs.LeftRange);
                }
                else
                {
                    document.ProcessFilterPagesChanged(eventArgs.RightRange);
                }

                document.SetTextForEmptyToolBar(eventArgs.LeftRangeText, eventArgs.RightRangeText);
            }
           
            this.RestartCompare();
        }

        /// <summary>
        /// The number is a zero-based position; ElementAt throws when it is out of range. Find
        /// returns the first node with an equal value, so equal points resolve to the earliest one.
        /// </summary>
        public void GoToDifference(int number)
        {
            var item = _currentPositionOfDifference.List.ElementAt(number);
            var findNode = _currentPositionOfDifference.List.Find(item);
            if (findNode != null)
            {
                _currentPositionOfDifference = findNode;
                NavigateToCurrentDifference();
            }
        }

        // переходит к отличию _currentPositionOfDifference в документе, где оно найдено,
        // остальные документы переходят к сопоставленной точке
        private void NavigateToCurrentDifference()
        {
            var difference = _currentPositionOfDifference?.Value;
            if (difference == null)
            {
                return;
            }

            var docs = _documentsInComparing.Values.ToList();
            // The document that owns the point is the one whose Points contain it; the first
            // document is used if none does.
            var current = docs.FirstOrDefault(d => d.Points.Contains(difference.PositionPoint)) ?? docs.FirstOrDefault();
            if (current == null)
            {
                return;
            }

            current.GoToDifference(difference);

            // через сопоставление координат, с фолбэком на исходное отличие
            foreach (var doc in docs)
            {
                if (doc == current)
                {
                    continue;
                }

                // A point that cannot be mapped is passed through unchanged, so the other document
                // still scrolls to the same coordinates.
                if (!_compareWorker.TryMapDifference(current, doc, difference, out var mapped))
                {
                    mapped = difference;
                }

                doc.GoToDifference(mapped);
            }
        }

        /// <summary>
        /// Prepares for drawing a new area. It clears the result info, cancels the area search and
        /// the magnet, and resets the worker's area offset. Difference marks are removed, but the
        /// existing areas are kept.
        /// </summary>
        public void StartAreaCreate()
        {
            Settings.SetInfo(CompareResult.None);
            _areaSearch?.Cancel();
            StopMagnet();
            _compareWorker.ResetCompareAreaOffset();
            foreach (var document in _documentsInComparing.Values)
            {
                document.RemoveDiffAdorner();
            }
        }

        private void StartCompareRect(object sender, ElapsedEventArgs e)
        {
            StartCompareRect(false);
        }

        /// <summary>
        /// Runs the comparison on the calling thread, while adorner cleanup is marshalled
        /// synchronously through the dispatcher. Any exception is swallowed.
        /// </summary>
        private void StartCompareRect(bool moveToDiff)
        {
            _startTimer.Stop();
            if (_documentsInComparing.Count < 2)
            {
                return;
            }

            _dispatcher.Invoke(() =>
            {
                foreach (var document in _documentsInComparing.Values)
                {
                    document.RemoveDiffAdorner();
                    document.EnableComparisionMode();
                }
            });

            try
            {
                if (Settings.IsText || Settings.IsOverlay)
                {
                    RunCompare(moveToDiff);
                }

                if (Settings.IsManual)
                {
                    _dispatcher.BeginInvoke(() => _documentsInComparing.Values.FirstOrDefault()?.ShowCompareSettingsPanel(Settings, _compareResult));
                }
            }
            catch (Exception)
            {
                /*ignore*/
            }
        }

        /// <summary>
        /// The first document is captured before insertion; when the pair is complete, its existing
        /// area is copied to the newcomer before the comparison starts.
        /// </summary>
        public void AddToCompare(IComparableRender xpsComparable)
        {
            var doc1 = _documentsInComparing.Values.FirstOrDefault();
            // The newcomer takes slot 0 when slot 0 is free and slot 1 otherwise, replacing
            // whatever slot 1 held. After slot 0 was removed, the newcomer goes into slot 0.
            _documentsInComparing[_documentsInComparing.ContainsKey(0) ? 1 : 0] = xpsComparable;
            if (doc1 != null && _documentsInComparing.Count == 2)
            {
                if (doc1.CompareRect != System.Windows.Rect.Empty)
                {
                    _compareWorker.SynchronizeCompareRect(doc1, _documentsInComparing.Values.ToList(), new RectEventArgs(doc1.CompareRect, doc1.CompareRectPage));
                }

                InitCompare();
            }
        }

        public void SavePreferences()
        {
            Settings.Save();
        }

        /// <summary>
        /// True while exactly one document waits for its partner.
        /// </summary>
        public bool WaitingForDocument()
        {
            return _documentsInComparing.Count == 1;
        }

        ~CompareManager()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            _startTimer.Elapsed -= StartCompareRect;
        }

        /// <summary>
        /// Replaces both slots outright, then wires and starts the comparison.
        /// </summary>
        public void StartCompareProcess(IComparableRender xps1, IComparableRender xps2)
        {
            _documentsInComparing[0] = xps1;
            _documentsInComparing[1] = xps2;
            this.InitCompare();
        }

        public bool IsInCompare(IComparableRender xpsComparable)
        {
            return _documentsInComparing.ContainsValue(xpsComparable);
        }

        public void ExitFromCompareMode()
        {
            _wasChangeNewDoc = false;

            // Cancelling and detaching the source makes a CompareAsync that finishes later fail
            // its source check and leave shared state untouched.
            _cancellationTokenSource?.Cancel();
            var cancellationTokenSource = _cancellationTokenSource;
            _cancellationTokenSource = null;
            if (_compareTask != null && _compareTask.Status == TaskStatus.Created && _compareTask.Status == TaskStatus.Running)
            {
                _compareTask.Wait(cancellationTokenSource.Token);
            }
            else
            {
                // EndCompareProcess with clear resets the settings instead of writing result info.
                _dispatcher.Invoke(() =>
                {
                    this.EndCompareProcess(true);
                });
            }

            _compareSettingsPanelModel.Reset();
            _compareSettingsPanelModel.IsEnabled = false;

            // Unsubscribes every handler InitCompare attached, so a later comparison of the same
            // renders is not driven twice.
            _dispatcher.Invoke(() =>
            {
                foreach (var xps in _documentsInComparing.Values)
                {
                    xps.HideAllTollBars();
                    xps.DisableComparisionMode();
                    xps.RemoveDiffAdorner();
                    xps.RemoveCompareRects();
                    xps.ScrollViewer.ScrollChanged -= SynchronizeScroll;
                    xps.ZoomChangedSync -= SynchronizeZoom;
                    xps.OnCompareRectChanged -= SynchronizeCompareRect;
                    xps.OnCompareRectResizeCompleted -= StartCompareRect;
                    xps.OnComparablePagesChanged -= SynchronizeCompareByPages;
                }

                _compareWorker.Reset();
            });

            // The dictionary is cleared last, because the dispatcher block above still enumerates
            // it.
            _documentsInComparing.Clear();
        }

        /// <summary>
        /// Unknown documents are ignored. Cancelling and detaching the source discards any running
        /// result, and IsBusy drops at once. The remaining document keeps its handlers, so a later
        /// AddToCompare can rebuild the pair.
        /// </summary>
        public void RemoveFromCompare(IComparableRender xpsComparable)
        {
            if (!_documentsInComparing.ContainsValue(xpsComparable))
            {
                return;
            }

            _wasChangeNewDoc = true;
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
            IsBusy = false;
            _compareWorker.Reset();
            foreach (var document in _documentsInComparing.Values)
            {
                document.RemoveDiffAdorner();
            }

            _documentsInComparing.Remove(_documentsInComparing.First(d => d.Value == xpsComparable).Key);
            xpsComparable.DisableComparisionMode();
            xpsComparable.ScrollViewer.ScrollChanged -= SynchronizeScroll;
            xpsComparable.ZoomChangedSync -= SynchronizeZoom;
            xpsComparable.OnCompareRectChanged -= SynchronizeCompareRect;
            xpsComparable.OnCompareRectResizeCompleted -= StartCompareRect;
            xpsComparable.OnComparablePagesChanged -= SynchronizeCompareByPages;
        }

        /// <summary>
        /// Removing each handler before adding it keeps exactly one subscription per handler, even
        /// when this runs again for documents already in the comparison.
        /// </summary>
        private void InitCompare()
        {
            foreach (var xpsImage in _documentsInComparing.Values)
            {
                xpsImage.EnableComparisionMode();
                xpsImage.ZoomChangedSync -= SynchronizeZoom;
                xpsImage.OnCompareRectChanged -= SynchronizeCompareRect;
                xpsImage.OnCompareRectResizeCompleted -= StartCompareRect;
                xpsImage.ScrollViewer.ScrollChanged -= SynchronizeScroll;
                xpsImage.OnComparablePagesChanged -= SynchronizeCompareByPages;
                xpsImage.ZoomChangedSync += SynchronizeZoom;
                xpsImage.OnCompareRectChanged += SynchronizeCompareRect;
                xpsImage.OnCompareRectResizeCompleted += StartCompareRect;
                xpsImage.ScrollViewer.ScrollChanged += SynchronizeScroll;
                xpsImage.OnComparablePagesChanged += SynchronizeCompareByPages;

                if (!_wasChangeNewDoc)
                {
                    xpsImage.HideNavigation();
                }
            }

            _compareWorker.Reset();
            // Text or overlay mode, outside the by-pages mode, starts comparing right away;
            // otherwise the panel opens with the previous result.
            if (!Settings.IsByPages
                && (Settings.IsText || Settings.IsOverlay))
            {
                _documentsInComparing.Values.FirstOrDefault()?.ShowCompareSettingsPanel(_compareSettingsPanelModel, null);
                StartCompare(true);
            }
            else
            {
                _documentsInComparing.Values.FirstOrDefault()?.ShowCompareSettingsPanel(_compareSettingsPanelModel, _compareResult);
            }
        }

        /// <summary>
        /// The timer's Elapsed event fires on a thread-pool thread, so the comparison is marshalled
        /// to the dispatcher and does not jump to a difference.
        /// </summary>
        private void StartCompare(object sender, ElapsedEventArgs e)
        {
            _dispatcher.BeginInvoke(() =>
            {
                StartCompare(false);
            });
        }

        private void StartCompare(bool moveToDiff)
        {
            // Stopping the timer keeps a direct restart from being followed by a second,
            // timer-driven run.
            _startTimer.Stop();

            if (_documentsInComparing.Count < 2)
            {
                return;
            }

            try
            {
                if (Settings.IsText
                    || Settings.IsOverlay)
                {
                    RunCompare(moveToDiff);
                }

                if (Settings.IsManual)
                {
                    // Manual mode clears the marks and stores an empty result, so the panel shows
                    // a result with no points.
                    _dispatcher.BeginInvoke(() =>
                    {
                        foreach (var document in _documentsInComparing.Values)
                        {
                            document.RemoveDiffAdorner();
                        }

                        _compareWorker.Reset();
                        _compareResult = new ComparedDocs(new List<DiffResult>(), new List<DiffResult>(), DocPointsSortMode.InterleavedByPage);
                        this.EndCompareProcess(false);
                    });
                }
            }
            catch (Exception)
            {
                /*ignore*/
            }
        }

        /// <summary>
        /// Mirrors the area while it is being edited. Stopping the timer makes the comparison wait
        /// for the completion event that ends the edit.
        /// </summary>
        private void SynchronizeCompareRect(object sender, RectEventArgs e)
        {
            _compareWorker.SynchronizeCompareRect(sender as IComparableRender, _documentsInComparing.Values.ToList(), e);
            _startTimer.Stop();

            if (e.IsMove && sender is IComparableRender moved)
            {
                DragMagnet(moved, e);
            }
        }

        // снэп во время перетаскивания области; точный поиск - после отпускания
        private void DragMagnet(IComparableRender moved, RectEventArgs e)
        {
            if (!CanMoveCompareArea || e.SnapRadius <= 0)
            {
                return;
            }

            if (_magnet == null || _magnetTarget != moved)
            {
                StopMagnet();
                var source = _documentsInComparing.Values.FirstOrDefault(d => d != moved);
                if (source == null)
                {
                    return;
                }

                _magnetTarget = moved;
                _magnet = new AreaMagnet(source.GetDocumentContext(), GetSourcePage(source), source.CompareRect,
                    moved.GetDocumentContext(), GetSourcePage(moved), moved.SetCompareRectSnap);
            }

            _magnet.Move(e.DragRect, e.SnapRadius);
        }

        /// <summary>
        /// Also called before any search or new edit, so a magnet never outlives the drag that
        /// created it.
        /// </summary>
        private void StopMagnet()
        {
            _magnet?.Dispose();
            _magnet = null;
            _magnetTarget = null;
        }

        /// <summary>
        /// Handles the end of an area edit. A newly drawn area in overlay mode goes to
        /// PlaceNewCompareAreaAsync, which starts the timer itself. Otherwise the area is mirrored
        /// and the ghosts are refreshed. A move then snaps, which starts the timer itself; any
        /// other edit starts the timer directly.
        /// </summary>
        protected void StartCompareRect(object sender, RectEventArgs e)
        {
            StopMagnet();

            if (e.IsNew && e.PageIndex.HasValue && Settings.IsOverlay
                && sender is IComparableRender drawn)
            {
                var other = _documentsInComparing.Values.FirstOrDefault(d => d != drawn);
                if (other != null)
                {
                    PlaceNewCompareAreaAsync(drawn, other);
                    return;
                }
            }

            _compareWorker.SynchronizeCompareRect(sender as IComparableRender, _documentsInComparing.Values.ToList(), e);
            _ = UpdateCompareAreaGhostsAsync();

            // зажатый Alt отключает привязку области после перетаскивания
            var snapDisabled = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Alt) != 0;
            if (e.IsMove && !snapDisabled && Settings.IsOverlay && sender is IComparableRender doc)
            {
                SnapCompareAreaAsync(doc, e.DragRect, e.SnapRadius);
                return;
            }

            _startTimer.Start();
        }

        /// <summary>
        /// Clear mode resets the settings; otherwise the result info is shown, the panel opens, and
        /// the view jumps to the current difference when asked and the result differs. Renders end
        /// comparison through a snapshot of the values. IsBusy drops in every case.
        /// </summary>
        private void EndCompareProcess(bool clear, bool moveToDifference = false)
        {
            if (clear)
            {
                Settings.Reset();
            }
            else
            {
                Settings.SetInfo(GetResultInfo(_compareResult));
            }

            foreach (var document in _documentsInComparing.Values.ToArray())
            {
                document.EndComparison();
            }

            if (_compareResult != null && !clear)
            {
                _documentsInComparing.Values.FirstOrDefault()?.ShowCompareSettingsPanel(Settings, _compareResult);

                var resultInfo = GetResultInfo(_compareResult);
                if (resultInfo == CompareResult.Different)
                {
                    if (moveToDifference && _currentPositionOfDifference != null
                        && _currentPositionOfDifference.List.Any())
                    {
                        NavigateToCurrentDifference();
                    }
                }

                if (resultInfo == CompareResult.None)
                {
                    foreach (var document in _documentsInComparing.Values)
                    {
                        document.RemoveDiffAdorner();
                    }
                }
            }

            this.IsBusy = false;
        }

        private void SynchronizeScroll(object sender, ScrollChangedEventArgs e)
        {
            _compareWorker.SynchronizeScroll(sender as ScrollViewer, _documentsInComparing.Values.ToList());
        }

        private void SynchronizeZoom(object sender, ZoomChangedDirectionWatcherEventArgs e)
        {
            _compareWorker.SynchronizeZoom(sender as IComparableRender, _documentsInComparing.Values.ToList(), e);
        }

        /// <summary>
        /// Cancelling the previous source makes its CompareAsync exit through the source check. The
        /// new source is stored before the task starts, so that check sees it.
        /// </summary>
        private void RunCompare(bool moveToDiff)
        {
            _cancellationTokenSource?.Cancel();

            foreach (var document in _documentsInComparing.Values)
            {
                document.RemoveDiffAdorner();
                document.StartComparison();
            }

            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;

            _compareTask = CompareAsync(cancellationTokenSource, moveToDiff);
        }

        private static string FormatCompareProgress(int percent) => $"{Resources.CompareInProgress} {percent}%";

        /// <summary>
        /// Shows a cancellable progress bar, runs the worker and then handles the outcome. The bar
        /// is hidden in the finally block even when the worker throws; the exception then ends this
        /// task and is not handled here.
        /// </summary>
        private async Task CompareAsync(CancellationTokenSource cancellation, bool moveToDiff)
        {
            var cancellationToken = cancellation.Token;
            IsBusy = true;

            // полоска прогресса сравнения; отмена из неё прерывает сравнение
            var progress = new BackgroundProgress(cancellation.Cancel)
            {
                Text = FormatCompareProgress(0),
                Maximum = 100,
            };
            var owner = _documentsInComparing.Values.FirstOrDefault();
            owner?.ShowCompareProgress(progress);

            var progressReporter = new System.Progress<CompareProgressInfo>(p =>
            {
                if (p.Total <= 0)
                {
                    return;
                }

                // Integer percent: 3 of 8 done gives 37. Total values of zero or less are ignored.
                var percent = Math.Min(100, p.Done * 100 / p.Total);
                if (percent <= progress.Value)
                {
                    return; // полоска идёт только вперёд
                }

                progress.Value = percent;
                progress.Text = FormatCompareProgress(percent);
            });

            ComparedDocs result;
            try
            {
                var modeEngine = CompareEngineMode.None;
                if (Settings.IsText)
                {
                    modeEngine = CompareEngineMode.Text;
                }

                // Overlay overrides text when both flags are set.
                if (Settings.IsOverlay)
                {
                    modeEngine = CompareEngineMode.Overlay;
                }

                result = await _compareWorker.CompareAsync(_documentsInComparing.Values.ToList(), cancellationToken, _exceptionInvoker, modeEngine, progressReporter);
            }
            finally
            {
                owner?.HideCompareProgress(progress);
            }

            // A newer run or an exit replaced the source, so this run must not touch any state.
            if (_cancellationTokenSource != cancellation)
            {
                return;
            }

            // The comparison was cancelled, from the bar or otherwise. The result is discarded,
            // the settings switch to manual mode and the renders leave comparison.
            if (cancellationToken.IsCancellationRequested)
            {
                _compareResult = null;
                Settings.CommandManualMode.Execute();
                Settings.SetInfo(CompareResult.None);
                foreach (var document in _documentsInComparing.Values.ToArray())
                {
                    document.EndComparison();
                }

                owner?.ShowCompareSettingsPanel(this.Settings, null);
                this.IsBusy = false;
                return;
            }

            _compareResult = result;
            if (_compareResult != null)
            {
                // An empty result leaves the cursor as it was.
                if (_compareResult.DocPoints.Count > 0)
                {
                    _currentPositionOfDifference = _compareResult.DocPoints.First;
                }
            }

            _compareSettingsPanelModel.RaiseCommandsCanExecute(GetResultInfo(_compareResult));

            EndCompareProcess(false, moveToDiff);
            // Realigns the scroll when the run does not jump to a difference and overlay areas are
            // set, queued on the dispatcher. It checks again that both documents are still
            // present.
            if (!moveToDiff && !cancellationToken.IsCancellationRequested && CanMoveCompareArea)
            {
                // после сравнения повторяем выравнивание прокрутки
                _dispatcher.BeginInvoke(() =>
                {
                    if (_documentsInComparing.Count == 2)
                    {
                        _compareWorker.AlignScroll(_documentsInComparing.Values.ToList());
                    }
                });
            }
        }

        /// <summary>
        /// A null result reports an error. Otherwise it is identical, then different when either
        /// document has points, and none when neither does.
        /// </summary>
        private CompareResult GetResultInfo(ComparedDocs result)
        {
            if (result == null)
            {
                return CompareResult.Error;
            }

            if (result.IsIdentical)
            {
                return CompareResult.Identical;
            }
            
            if (result.Doc1Points.Any() || result.Doc2Points.Any())
            {
                return CompareResult.Different;
            }

            return CompareResult.None;
        }
    }
}
