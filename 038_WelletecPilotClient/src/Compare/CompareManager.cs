/*
 * Keeps two document views side by side for comparison, in slots 0 and 1, and treats the first
 * value of the dictionary as the left view. Once both slots are filled, InitCompare subscribes
 * each view's zoom, scroll, compare-rectangle and page-filter events, and the compare worker
 * mirrors each change onto the other view. A comparison runs through the worker in CompareAsync.
 * Its result is kept in _compareResult, and _currentPositionOfDifference is a cursor into that
 * result's linked list of difference points. A one-second single-shot timer delays a restart until
 * a compare-rectangle resize has settled. IsBusy stops a second run from starting while one is
 * still in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.DocumentComparer.DataStructures;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.Viewer;
using Timer = System.Timers.Timer;

namespace Welletec.Pilot.Client.Compare
{
    public class CompareManager : ICompareManager, ICompareExecutor, IDisposable
    {
        /// <summary>
        /// Moves view work onto the UI context. Invoke blocks until the work is done, and
        /// BeginInvoke only queues it.
        /// </summary>
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly CompareSettingsPanelModel _compareSettingsPanelModel;
        private readonly ExceptionInvoker _exceptionInvoker;
        /// <summary>
        /// Started when a compare-rectangle resize completes and stopped while the rectangle is
        /// still changing. When it elapses, StartCompare(false) is queued on the dispatcher.
        /// </summary>
        private readonly Timer _startTimer;
        /// <summary>
        /// Replaced on every automatic compare start, and cancelled by ExitFromCompareMode and
        /// RemoveFromCompare.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Keys are only 0 or 1. AddToCompare fills 0 first and then 1, so there are never more
        /// than two views.
        /// </summary>
        private readonly Dictionary<int, IComparableRender> _documentsInComparing = new Dictionary<int, IComparableRender>();
        private readonly ICompareWorker _compareWorker;
        /// <summary>
        /// Null until the first comparison finishes. GetResultInfo maps null to CompareResult.None.
        /// </summary>
        private ComparedDocs _compareResult;
        /// <summary>
        /// Set to the first difference point after each run that finds at least one point. A run
        /// with no points leaves the previous position in place.
        /// </summary>
        private LinkedListNode<DiffCooridnate> _currentPositionOfDifference;
        /// <summary>
        /// Set to true by RemoveFromCompare and to false by ExitFromCompareMode. While it is true,
        /// InitCompare leaves the views' navigation visible.
        /// </summary>
        private bool _wasChangeNewDoc;
        private Task _compareTask;
        public ICompareSettings Settings => _compareSettingsPanelModel;
        /// <summary>
        /// Set to true at the start of CompareAsync and to false at the end of EndCompareProcess.
        /// Both start paths skip a new run while it is true.
        /// </summary>
        public bool IsBusy { get; private set; }

        public CompareManager(IPageAnalyzer pageAnalyzer, IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _exceptionInvoker = new ExceptionInvoker();
            _compareWorker = new CompareWorker(pageAnalyzer);
            _compareSettingsPanelModel = new CompareSettingsPanelModel(this);
            // AutoReset is false, so one Start gives exactly one Elapsed, and restarting the timer
            // pushes the compare back by a full second.
            _startTimer = new Timer(1000) { AutoReset = false };
            _startTimer.Elapsed += StartCompare;
        }

        /// <summary>
        /// Only the sign of shift matters: a positive value moves one point forward, and zero or a
        /// negative value moves one point back, wrapping at both ends. For example, with three
        /// points and the cursor on the last one, a shift of 1 moves to the first point and returns
        /// 0. A comparison with differences must have set the cursor first.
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

            foreach (var docElement in _documentsInComparing.Values)
            {
                docElement.GoToDifference(_currentPositionOfDifference.Value);
            }

            // Scans from the head for the first item equal to the current value. If two points are
            // equal, the index of the earlier one is returned.
            return _currentPositionOfDifference.List.Select((item, index) => new { item, index }).First(x => x.item == _currentPositionOfDifference.Value).index;
        }

        public void RemoveCompareRects()
        {
            foreach (var xpsComparable in _documentsInComparing.Values)
            {
                xpsComparable.RemoveCompareRects();
            }
        }

        public void RestartCompare()
        {
            StartCompare(true);
        }

        public void SynchronizeCompareByPages()
        {
            // The first view is the source, and the worker is given every view, this one included,
            // to bring into line with it.
            var leftDocViewer = _documentsInComparing.Values.FirstOrDefault();
            if (leftDocViewer != null)
            {
                _compareWorker.SynchronizeCompareByPages(leftDocViewer, _documentsInComparing.Values.ToList());
            }
        }

        public void RemoveCompareByPages()
        {
            foreach (var docElement in _documentsInComparing.Values)
            {
                ((ICompareByPagesHandler)docElement).HideAllTollBars();
            }
        }

        /// <summary>
        /// Raised by a view when its page filter changes. The first view gets the left range and
        /// every other view gets the right range. Each view gets both range texts for its toolbar,
        /// and then the comparison restarts.
        /// </summary>
        public void SynchronizeCompareByPages(object sender, CompareByPagesEventArgs eventArgs)
        {
            foreach (var compareViewer in _documentsInComparing.Values)
            {
                if (compareViewer == _documentsInComparing.Values.First())
                {
                    compareViewer.ProcessFilterPagesChanged(eventArgs.LeftRange);
                }
                else
                {
                    compareViewer.ProcessFilterPagesChanged(eventArgs.RightRange);
                }
                ((ICompareByPagesHandler) compareViewer).SetTextForEmptyToolBar(eventArgs.LeftRangeText, eventArgs.RightRangeText);
            }
            RestartCompare();
        }

        /// <summary>
        /// number is a zero-based index into the difference list; for example, 2 selects the third
        /// point. Find returns the first node with an equal value, so when two points are equal it
        /// lands on the earlier one.
        /// </summary>
        public void GoToDifference(int number)
        {
            var differencePosition = _currentPositionOfDifference.List.ElementAt(number);

            var choosedDocPoint = _currentPositionOfDifference.List.Find(differencePosition);
            if (choosedDocPoint != null)
            {
                _currentPositionOfDifference = choosedDocPoint;

                foreach (var docElement in _documentsInComparing.Values)
                {
                    docElement.GoToDifference(_currentPositionOfDifference.Value);
                }
            }
        }

        /// <summary>
        /// Marks the comparison as back at its start and removes the difference overlays from each
        /// view.
        /// </summary>
        public void StartAreaCreate()
        {
            Settings.SetInfo(CompareResult.Start);
            foreach (var docElement in _documentsInComparing.Values)
            {
                docElement.RemoveDiffAdorner();
            }
        }

        private void StartCompareRect(object sender, ElapsedEventArgs e)
        {
            StartCompareRect(false);
        }

        private void StartCompareRect(bool moveToDiff)
        {
            _startTimer.Stop();
            if (_documentsInComparing.Count < 2)
            {
                return;
            }

            _dispatcher.Invoke(() =>
            {
                foreach (var element in _documentsInComparing.Values)
                {
                    element.RemoveDiffAdorner();
                    element.EnableComparisionMode();
                }
            });

            try
            {
                if (Settings.IsTextAndGeometry || Settings.IsText || Settings.IsOverlay)
                {
                    if (!IsBusy)
                    {
                        foreach (var element in _documentsInComparing.Values)
                        {
                            element.StartComparison();
                        }

                        _cancellationTokenSource = new CancellationTokenSource();
                        _compareTask = CompareAsync(_cancellationTokenSource.Token, moveToDiff);
                    }
                }

                if (Settings.IsManual)
                {
                    _dispatcher.BeginInvoke(() =>
                    {
                        var leftElement = _documentsInComparing.Values.FirstOrDefault();
                        leftElement?.ShowCompareSettingsPanel(Settings, _compareResult);
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// leftElement is read before the insert, so it is the view that was already there, or null
        /// when the slots were empty. The first call only fills slot 0. The second call fills slot
        /// 1, copies any compare rectangle from the left view to the new one, and starts
        /// InitCompare.
        /// </summary>
        public void AddToCompare(IComparableRender xpsComparable)
        {
            var leftElement = _documentsInComparing.Values.FirstOrDefault();
            // If slot 0 was freed by RemoveFromCompare, the new view goes back into it. When both
            // slots are full, slot 1 is overwritten.
            var id = _documentsInComparing.ContainsKey(0) ? 1 : 0;
            _documentsInComparing[id] = xpsComparable;
            if (leftElement != null && _documentsInComparing.Count == 2)
            {
                if (leftElement.CompareRect != Rect.Empty)
                {
                    _compareWorker.SynchronizeCompareRect(leftElement, _documentsInComparing.Values.ToList(), new RectEventArgs(leftElement.CompareRect));
                }
                InitCompare();
            }
        }

        public void SavePreferences()
        {
            Settings.Save();
        }

        /// <summary>
        /// True when one of two views has been removed and the manager is waiting for a
        /// replacement.
        /// </summary>
        public bool WaitingForDocument()
        {
            return _documentsInComparing.Count == 1;
        }

        ~CompareManager()
        {
            Dispose();
        }

        public void Dispose()
        {
            _startTimer.Elapsed -= StartCompareRect;
        }

        /// <summary>
        /// Sets both slots directly, replacing any views that were there, and skips the rectangle
        /// copy that AddToCompare does.
        /// </summary>
        public void StartCompareProcess(IComparableRender xps1, IComparableRender xps2)
        {
            _documentsInComparing[0] = xps1;
            _documentsInComparing[1] = xps2;
            InitCompare();
        }

        public bool IsInCompare(IComparableRender xpsComparable)
        {
            return _documentsInComparing.ContainsValue(xpsComparable);
        }

        /// <summary>
        /// Cancels any running compare, resets the settings panel, and unhooks every view on the UI
        /// thread before the slots are cleared.
        /// </summary>
        public void ExitFromCompareMode()
        {
            _wasChangeNewDoc = false;
            _cancellationTokenSource?.Cancel();
            if (_compareTask != null && _compareTask.Status == TaskStatus.Created && _compareTask.Status == TaskStatus.Running)
            {
                _compareTask.Wait(_cancellationTokenSource.Token);
            }
            else
            {
                // With clear set to true, the settings are reset and each view ends its
                // comparison; no result panel is shown.
                _dispatcher.Invoke(() => EndCompareProcess(true, false));
            }

            _compareSettingsPanelModel.Reset();
            _compareSettingsPanelModel.IsEnabled = false;

            // Invoke blocks until the loop has run, so the views are still in the dictionary when
            // it enumerates them, and Clear runs only afterwards.
            _dispatcher.Invoke(() =>  {
                foreach (var element in _documentsInComparing.Values)
                {
                    ((ICompareByPagesHandler)element).HideAllTollBars();
                    element.DisableComparisionMode();
                    element.RemoveDiffAdorner();
                    element.RemoveCompareRects();
                    element.ScrollViewer.ScrollChanged -= SynchronizeScroll;
                    element.ZoomChangedSync -= SynchronizeZoom;
                    element.OnCompareRectChanged -= SynchronizeCompareRect;
                    element.OnCompareRectResizeCompleted -= StartCompareRect;
                    element.OnComparablePagesChanged -= SynchronizeCompareByPages;
                }
            });

            _documentsInComparing.Clear();
        }

        /// <summary>
        /// Does nothing for a view that is not being compared. The view left behind keeps its slot
        /// key and its handlers, so a later AddToCompare fills the freed key.
        /// </summary>
        public void RemoveFromCompare(IComparableRender xpsComparable)
        {
            if (!_documentsInComparing.ContainsValue(xpsComparable))
            {
                return;
            }

            _wasChangeNewDoc = true;
            _cancellationTokenSource?.Cancel();

            foreach (var docElement in _documentsInComparing.Values)
            {
                docElement.RemoveDiffAdorner();
            }

            // The key is found by matching the value, because callers pass the view and not its
            // slot.
            _documentsInComparing.Remove(_documentsInComparing.First(d => d.Value == xpsComparable).Key);
            xpsComparable.DisableComparisionMode();
            xpsComparable.ScrollViewer.ScrollChanged -= SynchronizeScroll;
            xpsComparable.ZoomChangedSync -= SynchronizeZoom;
            xpsComparable.OnCompareRectChanged -= SynchronizeCompareRect;
            xpsComparable.OnCompareRectResizeCompleted -= StartCompareRect;
            xpsComparable.OnComparablePagesChanged -= SynchronizeCompareByPages;
        }

        private void InitCompare()
        {
            foreach (var element in _documentsInComparing.Values)
            {
                // Handlers are removed before they are added, so a view that stays in the
                // comparison across a document swap gets them once.
                element.EnableComparisionMode();
                element.ZoomChangedSync -= SynchronizeZoom;
                element.OnCompareRectChanged -= SynchronizeCompareRect;
                element.OnCompareRectResizeCompleted -= StartCompareRect;
                element.ScrollViewer.ScrollChanged -= SynchronizeScroll;
                element.OnComparablePagesChanged -= SynchronizeCompareByPages;
                element.ZoomChangedSync += SynchronizeZoom;
                element.OnCompareRectChanged += SynchronizeCompareRect;
                element.OnCompareRectResizeCompleted += StartCompareRect;
                element.ScrollViewer.ScrollChanged += SynchronizeScroll;
                element.OnComparablePagesChanged += SynchronizeCompareByPages;

                if (!_wasChangeNewDoc)
                {
                    element.HideNavigation();
                }
            }

            // The worker's state is reset before each new pairing, so synchronization does not
            // carry over from the previous documents.
            _compareWorker.Reset();
            // In by-pages mode, or when no automatic mode is selected, no comparison starts; the
            // settings panel is shown on the first view instead.
            if (!Settings.IsByPages)
            {
                if (Settings.IsTextAndGeometry || Settings.IsText || Settings.IsOverlay)
                {
                    StartCompare(true);
                    return;
                }
            }

            var firstElement = _documentsInComparing.Values.FirstOrDefault();
            firstElement?.ShowCompareSettingsPanel(_compareSettingsPanelModel, _compareResult);
        }

        private void StartCompare(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the compare is queued
            // onto the dispatcher.
            _dispatcher.BeginInvoke(() => StartCompare(false));
        }

        private void StartCompare(bool moveToDiff)
        {
            // Stopping the timer here keeps a pending delayed start from firing a second run after
            // a direct start.
            _startTimer.Stop();
            if (_documentsInComparing.Count < 2)
            {
                return;
            }

            try
            {
                if ((Settings.IsTextAndGeometry || Settings.IsText || Settings.IsOverlay) && !IsBusy)
                {
                    foreach (var element in _documentsInComparing.Values)
                    {
                        element.StartComparison();
                    }

                    _cancellationTokenSource = new CancellationTokenSource();
                    // CompareAsync sets IsBusy before its first await, so IsBusy is already true
                    // when this call returns.
                    _compareTask = CompareAsync(_cancellationTokenSource.Token, moveToDiff);
                }

                if (Settings.IsManual)
                {
                    _dispatcher.BeginInvoke(() =>
                    {
                        foreach (var element in _documentsInComparing.Values)
                        {
                            element.RemoveDiffAdorner();
                        }
                        // Manual mode runs no engine. An empty result sorted by document is
                        // stored, and the run is closed at once.
                        _compareResult = new ComparedDocs(new List<DiffResult>(), new List<DiffResult>(), DocPointsSortMode.SortByDocument);
                        EndCompareProcess(false, false);
                    });
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Fires repeatedly while the rectangle is being dragged. Each call mirrors it to the other
        /// view and stops the timer, so no compare starts mid-change.
        /// </summary>
        private void SynchronizeCompareRect(object sender, RectEventArgs e)
        {
            _compareWorker.SynchronizeCompareRect(sender as IComparableRender, _documentsInComparing.Values.ToList(), e);
            _startTimer.Stop();
        }

        /// <summary>
        /// For example, a resize that completes at 0 s, a change at 0.5 s and a completion at 0.8 s
        /// lead to one compare at about 1.8 s.
        /// </summary>
        protected void StartCompareRect(object sender, RectEventArgs e)
        {
            _compareWorker.SynchronizeCompareRect(sender as IComparableRender, _documentsInComparing.Values.ToList(), e);
            _startTimer.Start();
        }

        /// <summary>
        /// With clear set to true, the settings are reset. Otherwise the result category is shown,
        /// the settings panel opens on the left view, and each view either jumps to the current
        /// difference or drops its overlays, depending on that category.
        /// </summary>
        private void EndCompareProcess(bool clear, bool moveToDifference)
        {
            if (clear)
            {
                Settings.Reset();
            }
            else
            {
                Settings.SetInfo(GetResultInfo(_compareResult));
            }

            foreach (var element in _documentsInComparing.Values.ToArray())
            {
                element.EndComparison();
            }

            if (_compareResult != null && !clear)
            {
                var leftElement = _documentsInComparing.Values.FirstOrDefault();
                leftElement?.ShowCompareSettingsPanel(Settings, _compareResult);

                var resultInfo = GetResultInfo(_compareResult);
                if (resultInfo == CompareResult.Different)
                {
                    // Moves to a difference only when the caller asked for it and a cursor exists
                    // in a non-empty list.
                    if (moveToDifference && _currentPositionOfDifference != null && _currentPositionOfDifference.List.Any())
                    {
                        foreach (var element in _documentsInComparing.Values)
                        {
                            element.GoToDifference(_currentPositionOfDifference.Value);
                        }
                    }
                }

                if (resultInfo == CompareResult.Start)
                {
                    foreach (var element in _documentsInComparing.Values)
                    {
                        element.RemoveDiffAdorner();
                    }
                }
            }

            IsBusy = false;
        }

        private void SynchronizeScroll(object sender, ScrollChangedEventArgs e)
        {
            // The sender is cast to ScrollViewer because this handler is attached to each view's
            // ScrollViewer and not to the view itself.
            _compareWorker.SynchronizeScroll(sender as ScrollViewer, _documentsInComparing.Values.ToList());
        }

        private void SynchronizeZoom(object sender, ZoomChangedDirectionWatcherEventArgs e)
        {
            _compareWorker.SynchronizeZoom(sender as IComparableRender, _documentsInComparing.Values.ToList(), e);
        }

        /// <summary>
        /// If the token is already cancelled, the worker is skipped, and the run ends with whatever
        /// result the previous run left.
        /// </summary>
        private async Task CompareAsync(CancellationToken cancellationToken, bool moveToDiff)
        {
            IsBusy = true;
            if (!cancellationToken.IsCancellationRequested)
            {
                // Later checks override earlier ones, so Overlay wins over TextAndGeometry, and
                // TextAndGeometry wins over Text. For example, with both IsText and IsOverlay set,
                // the mode is Overlay.
                var engineMode = CompareEngineMode.None;
                if (Settings.IsText)
                {
                    engineMode = CompareEngineMode.Text;
                }
                if (Settings.IsTextAndGeometry)
                {
                    engineMode = CompareEngineMode.TextAndGeometry;
                }
                if (Settings.IsOverlay)
                {
                    engineMode = CompareEngineMode.Overlay;
                }

                _compareResult = await _compareWorker.CompareAsync(_documentsInComparing.Values.ToList(), cancellationToken, _exceptionInvoker, engineMode);
                if (_compareResult != null && _compareResult.DocPoints.Count > 0)
                {
                    _currentPositionOfDifference = _compareResult.DocPoints.First;
                }
            }

            // Command availability is updated from the result category before the views are told
            // that the comparison has ended.
            _compareSettingsPanelModel.RaiseCommandsCanExecute(GetResultInfo(_compareResult));
            EndCompareProcess(false, moveToDiff);
        }

        /// <summary>
        /// Checks run in order: a null result gives None, an identical result gives Identically,
        /// any point in either document gives Different, and anything else counts as Start.
        /// </summary>
        private CompareResult GetResultInfo(ComparedDocs result)
        {
            if (result == null)
            {
                return CompareResult.None;
            }

            if (result.IsIdentical)
            {
                return CompareResult.Identically;
            }
            if (result.Doc1Points.Any() || result.Doc2Points.Any())
            {
                return CompareResult.Different;
            }

            return CompareResult.Start;
        }
    }
}
