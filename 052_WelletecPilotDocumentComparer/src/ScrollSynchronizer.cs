/*
 * Keeps the scroll positions of compared documents in step by mapping the point at a fixed
 * fraction of the window height between documents whose pages differ. Synchronize takes a scroll
 * notification and drops echoes of offsets it set itself, as well as notifications with no
 * movement. It defers to a zoom leader while one is active, limits back-and-forth between sources,
 * and then calls Apply for every other document. Apply converts offsets through DocumentLayout and
 * MapDocument, which uses either the area shift or a projection cached from the AlignmentMap.
 * SetAlignment supplies the pair and the map; Reset clears all shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.DocumentComparer.DataStructures;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// Держит два документа в сравнении на одном уровне прокрутки.
    /// </summary>
    /// <remarks>
    /// Выравнивание идёт по линии чтения — доле высоты окна от его верхнего края.
    /// </remarks>
    internal sealed class ScrollSynchronizer
    {
        /// <summary>
        /// Доля высоты окна от его верхнего края, которая считается линией чтения.
        /// </summary>
        private const double READING_LINE = 0.35;

        /// <summary>
        /// Смещения, различающиеся не больше этой величины, считаются совпадающими.
        /// </summary>
        private const double OFFSET_EPSILON = 0.5;

        /// <summary>
        /// Сколько раз подряд прокрутку может начать другой документ,
        /// прежде чем выравнивание прекращается.
        /// </summary>
        private const int MAX_ALTERNATIONS = 8;

        /// <summary>
        /// Re-entry guard, set while Align or Synchronize moves other documents, so a nested call
        /// made during those moves returns at once.
        /// </summary>
        private bool _isSynchronizing;

        /// <summary>
        /// Прокрутка, от которой последний раз шло выравнивание.
        /// </summary>
        private ScrollViewer _lastSource;
        /// <summary>
        /// Number of source changes in a row, counted by IsWithinChainBudget. It is cleared once a
        /// round ends with no echo pending.
        /// </summary>
        private int _alternations;

        /// <summary>
        /// Прокрутки, выставленные программно, — не ответы на действия человека.
        /// </summary>
        private readonly HashSet<ScrollViewer> _awaitingEcho = new HashSet<ScrollViewer>();

        /// <summary>
        /// Последнее принятое смещение каждой прокрутки. Прокрутка может
        /// уведомить о себе, не сменив положения, — тогда она не является
        /// действием и выравнивания не нужно.
        /// </summary>
        private readonly Dictionary<ScrollViewer, Point> _lastOffsets = new Dictionary<ScrollViewer, Point>();

        /// <summary>
        /// The two documents the map relates. Mapping from _first to _second uses Forward, and the
        /// other direction uses Backward.
        /// </summary>
        private IComparableRender _first;
        private IComparableRender _second;
        /// <summary>
        /// Never null, because SetAlignment and Reset substitute AlignmentMap.Empty.
        /// </summary>
        private AlignmentMap _map = AlignmentMap.Empty;

        /// <summary>
        /// Проекция соответствия, строится при первом обращении.
        /// </summary>
        private AlignmentProjection _projection;

        /// <summary>
        /// When set, Apply and MapDocument ignore the projection. They align this page index
        /// between the pair, offset by _areaShift in document units.
        /// </summary>
        private int? _areaPage;
        private Vector _areaShift;
        /// <summary>
        /// The lead ends at _zoomLeadUntil, a tick count set by LeadZoom. IsZoomFollower clears it
        /// lazily on the first check after it expires.
        /// </summary>
        private IComparableRender _zoomLeader;
        private int _zoomLeadUntil;
        private const int ZOOM_LEAD_MS = 700;

        /// <summary>
        /// Replaces the pair and the map and drops the cached projection, so the next GetProjection
        /// builds one from the new map. Guides are drawn immediately when both documents are
        /// present.
        /// </summary>
        public void SetAlignment(IComparableRender first, IComparableRender second, AlignmentMap map)
        {
            _first = first;
            _second = second;
            _map = map ?? AlignmentMap.Empty;
            _projection = null;

            if (first != null && second != null)
                UpdateGuides(first, second);
        }

        public void Reset()
        {
            // Hiding comes first because HideGuides reaches the documents through _first and
            // _second, which are cleared below.
            HideGuides();

            _awaitingEcho.Clear();
            _lastOffsets.Clear();
            _lastSource = null;
            _alternations = 0;
            _first = null;
            _second = null;
            _map = AlignmentMap.Empty;
            _projection = null;
            _areaPage = null;
            _areaShift = default;
            _zoomLeader = null;
        }

        /// <summary>
        /// Фиксирует, зум какого документа считается ведущим на короткое время:
        /// пока оно не истекло, остальные документы выравниваются по нему.
        /// </summary>
        public void LeadZoom(IComparableRender leader)
        {
            _zoomLeader = leader;
            // Sets a deadline ZOOM_LEAD_MS (700 ms) ahead: a call at tick 10000 leads until tick
            // 10700.
            _zoomLeadUntil = Environment.TickCount + ZOOM_LEAD_MS;
        }

        private bool IsZoomFollower(IComparableRender document)
        {
            if (_zoomLeader == null)
                return false;

            // Subtracting before comparing keeps the test correct when Environment.TickCount wraps
            // to negative values. At tick 10701 the difference is 1, so the lead ends.
            if (Environment.TickCount - _zoomLeadUntil > 0)
            {
                _zoomLeader = null;
                return false;
            }

            return !ReferenceEquals(document, _zoomLeader);
        }

        /// <summary>
        /// Задаёт страницу и сдвиг второго документа относительно первого.
        /// </summary>
        public void SetAreaShift(int? page, Vector shift)
        {
            _areaPage = page;
            _areaShift = shift;
        }

        /// <summary>
        /// Pushes the source's current position to every other document. It skips the echo,
        /// movement, zoom and chain checks of Synchronize, and does not update guides. The source
        /// offset is remembered first, so its own later notification at the same offset counts as
        /// no movement.
        /// </summary>
        public void Align(IComparableRender source, List<IComparableRender> documentsInComparing)
        {
            if (source?.ScrollViewer == null || documentsInComparing == null || _isSynchronizing)
                return;

            _isSynchronizing = true;

            try
            {
                Remember(source.ScrollViewer);

                foreach (var document in documentsInComparing)
                {
                    if (document != null && !ReferenceEquals(document, source) && document.ScrollViewer != null)
                        Apply(source, document);
                }
            }
            finally
            {
                _isSynchronizing = false;
            }
        }

        public void Synchronize(ScrollViewer sender, List<IComparableRender> documentsInComparing)
        {
            if (sender == null || documentsInComparing == null || _isSynchronizing)
                return;

            // Своё же эхо и прокрутка без перемещения — не сигнал к выравниванию.
            if (IsOwnEcho(sender) || !HasScrolled(sender))
                return;

            // The source is the compared document that owns the notifying scroll viewer. A viewer
            // outside the list is ignored.
            var source = documentsInComparing.FirstOrDefault(d => ReferenceEquals(sender, d?.ScrollViewer));
            if (source == null)
                return;

            // Пока зумом ведёт другой документ, этот выравнивается по ведущему.
            if (IsZoomFollower(source))
            {
                // The follower is pulled to the leader instead of moving the others. The
                // notification ends here even if the leader is no longer in the list.
                var leader = _zoomLeader;
                if (leader?.ScrollViewer != null && documentsInComparing.Contains(leader))
                {
                    _isSynchronizing = true;
                    try
                    {
                        Apply(leader, source);
                    }
                    finally
                    {
                        _isSynchronizing = false;
                    }
                }

                return;
            }

            // Drops the notification once the source has switched more than MAX_ALTERNATIONS times
            // in a row.
            if (!IsWithinChainBudget(sender))
                return;

            _isSynchronizing = true;

            try
            {
                // Прокрутка одного документа двигает все остальные.
                foreach (var document in documentsInComparing)
                {
                    if (document != null && !ReferenceEquals(document, source) && document.ScrollViewer != null)
                    {
                        Apply(source, document);
                        // Guides are refreshed for each pair. UpdateGuides hides them when the
                        // source is not one of the aligned pair.
                        UpdateGuides(source, document);
                    }
                }
            }
            finally
            {
                _isSynchronizing = false;
            }

            // Ответов от других прокруток не ждём — серия закончена.
            if (_awaitingEcho.Count == 0)
                _alternations = 0;
        }

        /// <summary>
        /// Ограничивает число смен источника подряд, чтобы документы
        /// не перекачивали прокрутку друг другу бесконечно.
        /// </summary>
        private bool IsWithinChainBudget(ScrollViewer sender)
        {
            // With notifications alternating A, B, A and so on, each switch raises the counter by
            // one, and the ninth switch returns false. The next notification from that same viewer
            // resets the count to 0 and passes.
            if (ReferenceEquals(sender, _lastSource))
            {
                // Источник не сменился — счётчик начинается заново.
                _alternations = 0;
                return true;
            }

            _lastSource = sender;
            return ++_alternations <= MAX_ALTERNATIONS;
        }

        private bool IsOwnEcho(ScrollViewer scrollViewer)
        {
            // Each programmatic move leaves a single marker per viewer. The first notification
            // from that viewer consumes it and records the offset actually reached, so later real
            // scrolls are measured from there.
            if (!_awaitingEcho.Remove(scrollViewer))
                return false;

            Remember(scrollViewer);
            return true;
        }

        private bool HasScrolled(ScrollViewer scrollViewer)
        {
            // A viewer seen for the first time counts as moved.
            if (!_lastOffsets.TryGetValue(scrollViewer, out var last))
            {
                Remember(scrollViewer);
                return true;
            }

            // Both axes must stay within OFFSET_EPSILON (0.5) of the last recorded point to count
            // as no movement.
            if (Math.Abs(scrollViewer.VerticalOffset - last.Y) <= OFFSET_EPSILON &&
                Math.Abs(scrollViewer.HorizontalOffset - last.X) <= OFFSET_EPSILON)
                return false;

            Remember(scrollViewer);
            return true;
        }

        private void Remember(ScrollViewer scrollViewer)
        {
            _lastOffsets[scrollViewer] = new Point(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset);
        }

        /// <summary>
        /// Computes the target's horizontal and vertical offsets from the source and clamps them to
        /// the target's scrollable range. Only an axis that differs by more than OFFSET_EPSILON is
        /// scrolled.
        /// </summary>
        private void Apply(IComparableRender source, IComparableRender target)
        {
            var sourceScroller = source.ScrollViewer;
            var targetScroller = target.ScrollViewer;

            var horizontal = sourceScroller.HorizontalOffset;
            if (TryGetAreaDirection(source, target, out var direction) &&
                DocumentLayout.TryBuild(source, out var sourceLayout))
            {
                // In area mode, the shift in document units is scaled to pixels with the source
                // layout's scale. It is added going from first to second and subtracted going
                // back.
                horizontal += direction * _areaShift.X * sourceLayout.Scale;
            }

            // Clamped to 0..ScrollableWidth, so a target that cannot scroll sideways ends at 0.
            horizontal = Math.Min(Math.Max(horizontal, 0), targetScroller.ScrollableWidth);

            // A target that cannot scroll vertically keeps its current vertical offset.
            var vertical = targetScroller.VerticalOffset;
            if (targetScroller.ScrollableHeight > 0)
            {
                if (!TryMapReadingLine(source, target, out var aligned))
                    aligned = sourceScroller.VerticalOffset;

                vertical = Math.Min(Math.Max(aligned, 0), targetScroller.ScrollableHeight);
            }

            // Сдвигаем только при отклонении больше допуска, иначе мелкие
            // расхождения раскачивали бы документы друг относительно друга.
            var moved = false;
            if (Math.Abs(targetScroller.HorizontalOffset - horizontal) > OFFSET_EPSILON)
            {
                targetScroller.ScrollToHorizontalOffset(horizontal);
                moved = true;
            }

            if (Math.Abs(targetScroller.VerticalOffset - vertical) > OFFSET_EPSILON)
            {
                targetScroller.ScrollToVerticalOffset(vertical);
                moved = true;
            }

            if (moved)
            {
                _awaitingEcho.Add(targetScroller);
                // Records the requested offsets instead of reading them back, so later comparisons
                // use what was asked for.
                _lastOffsets[targetScroller] = new Point(horizontal, vertical);
            }
        }

        /// <summary>
        /// Переносит линию чтения источника в другой документ и возвращает
        /// смещение прокрутки, при котором она окажется на той же высоте окна.
        /// </summary>
        private bool TryMapReadingLine(IComparableRender source, IComparableRender target, out double offset)
        {
            // With READING_LINE 0.35, a source offset of 1000 and a viewport of 600 put the
            // reading line at pixel 1210. That is converted to document units, mapped, and
            // converted back with the target's scale. Then 0.35 of the target's viewport height is
            // subtracted, so the same point sits at the same fraction of that window.
            offset = 0;

            if (!DocumentLayout.TryBuild(source, out var sourceLayout) ||
                !DocumentLayout.TryBuild(target, out var targetLayout))
                return false;

            var sourceScroller = source.ScrollViewer;
            var targetScroller = target.ScrollViewer;

            var documentY = sourceLayout.ToDocument(sourceScroller.VerticalOffset
                                                    + sourceScroller.ViewportHeight * READING_LINE);
            offset = targetLayout.ToOffset(MapDocument(source, target, sourceLayout, targetLayout, documentY))
                     - targetScroller.ViewportHeight * READING_LINE;

            return true;
        }

        private bool TryGetAreaDirection(IComparableRender source, IComparableRender target, out double sign)
        {
            // The result is +1 for first to second and -1 for second to first, but only while an
            // area page is set. Any other pair returns false.
            sign = 0;
            if (!_areaPage.HasValue)
                return false;

            if (ReferenceEquals(source, _first) && ReferenceEquals(target, _second))
                sign = 1;
            else if (ReferenceEquals(source, _second) && ReferenceEquals(target, _first))
                sign = -1;

            return sign != 0;
        }

        private double MapDocument(IComparableRender source, IComparableRender target, DocumentLayout sourceLayout, DocumentLayout targetLayout, double documentY)
        {
            // In area mode, the distance from the area page's top is carried to the same page
            // index in the target, with each index clamped to the last page. Example: area page 2,
            // source tops [0, 1000, 2000], target tops [0, 1100, 2200], documentY 2050, going
            // first to second, gives 2250 plus shift.Y. Otherwise the projection maps between the
            // pair, and any other pair gets documentY unchanged.
            if (TryGetAreaDirection(source, target, out var direction))
            {
                var page = Math.Min(_areaPage.Value, sourceLayout.PageTops.Length - 1);
                var targetPage = Math.Min(_areaPage.Value, targetLayout.PageTops.Length - 1);

                return targetLayout.PageTops[targetPage] + (documentY - sourceLayout.PageTops[page]) + direction * _areaShift.Y;
            }

            var projection = GetProjection();
            if (projection.IsEmpty)
                return documentY;

            if (ReferenceEquals(source, _first) && ReferenceEquals(target, _second))
                return projection.Forward(documentY);

            if (ReferenceEquals(source, _second) && ReferenceEquals(target, _first))
                return projection.Backward(documentY);

            return documentY;
        }

        /// <summary>
        /// Draws a guide at the reading-line height of each viewport. Both guides carry the
        /// IsWithinMatch result for the source's reading line. An empty map, a source outside the
        /// pair or a missing layout hides the guides instead.
        /// </summary>
        private void UpdateGuides(IComparableRender source, IComparableRender target)
        {
            if (_first == null || _second == null)
                return;

            if (_map.IsEmpty)
            {
                HideGuides();
                return;
            }

            var documentFirst = ReferenceEquals(source, _first);
            if (!documentFirst && !ReferenceEquals(source, _second))
            {
                HideGuides();
                return;
            }

            if (source.ScrollViewer == null || target.ScrollViewer == null ||
                !DocumentLayout.TryBuild(source, out var sourceLayout) ||
                !DocumentLayout.TryBuild(target, out var targetLayout))
            {
                HideGuides();
                return;
            }

            var sourceHeight = source.ScrollViewer.ViewportHeight;
            var targetHeight = target.ScrollViewer.ViewportHeight;
            var readingLine = sourceLayout.ToDocument(source.ScrollViewer.VerticalOffset + sourceHeight * READING_LINE);
            // documentFirst tells the projection which document readingLine is measured in.
            var matched = GetProjection().IsWithinMatch(readingLine, documentFirst);

            AssignSides(source, target, out var sourceSide, out var targetSide);

            source.ShowAlignmentGuide(new AlignmentGuide(sourceHeight * READING_LINE, sourceSide, matched));
            target.ShowAlignmentGuide(new AlignmentGuide(targetHeight * READING_LINE, targetSide, matched));
        }

        /// <summary>
        /// Если документы стоят рядом, направляющая каждого ставится со стороны
        /// соседа; иначе — с обеих сторон.
        /// </summary>
        private static void AssignSides(IComparableRender source, IComparableRender target,
                                        out GuideSide sourceSide, out GuideSide targetSide)
        {
            sourceSide = GuideSide.Both;
            targetSide = GuideSide.Both;

            if (!TryGetScreenBounds(source.ScrollViewer, out var sourceBounds) ||
                !TryGetScreenBounds(target.ScrollViewer, out var targetBounds))
                return;

            // The 1-pixel tolerance lets windows that touch, or overlap by up to one pixel, count
            // as side by side. Stacked or further overlapping windows keep Both.
            if (sourceBounds.Right <= targetBounds.Left + 1)
            {
                sourceSide = GuideSide.Right;
                targetSide = GuideSide.Left;
            }
            else if (targetBounds.Right <= sourceBounds.Left + 1)
            {
                sourceSide = GuideSide.Left;
                targetSide = GuideSide.Right;
            }
        }

        /// <summary>
        /// Bounds are in screen coordinates, taken from the viewer's top-left corner and its actual
        /// size. A hidden viewer yields false.
        /// </summary>
        private static bool TryGetScreenBounds(ScrollViewer scrollViewer, out Rect bounds)
        {
            bounds = Rect.Empty;

            if (scrollViewer == null || !scrollViewer.IsVisible)
                return false;

            try
            {
                bounds = new Rect(scrollViewer.PointToScreen(new Point(0, 0)),
                                  new Size(scrollViewer.ActualWidth, scrollViewer.ActualHeight));
                return true;
            }
            catch (InvalidOperationException)
            {
                // Элемент не подключён к окну — положение на экране не определить.
                return false;
            }
        }

        /// <summary>
        /// Переводит позицию на странице одного документа в позицию в другом.
        /// </summary>
        public bool TryMapPosition(IComparableRender source, IComparableRender target,
                                   int page, double y, out int targetPage, out double targetY)
        {
            // On failure the outputs keep the input page and y. Here page is a 0-based index into
            // the layout's pages and y is measured from that page's top. The mapped position is
            // split back into a page index and an offset with PageAt.
            targetPage = page;
            targetY = y;

            if (!DocumentLayout.TryBuild(source, out var sourceLayout) ||
                !DocumentLayout.TryBuild(target, out var targetLayout))
                return false;

            if (page < 0 || page >= sourceLayout.PageTops.Length)
                return false;

            var mapped = MapDocument(source, target, sourceLayout, targetLayout, sourceLayout.PageTops[page] + y);
            targetPage = targetLayout.PageAt(mapped);
            targetY = mapped - targetLayout.PageTops[targetPage];
            return true;
        }

        private void HideGuides()
        {
            // Passing null removes a document's guide.
            _first?.ShowAlignmentGuide(null);
            _second?.ShowAlignmentGuide(null);
        }

        /// <summary>
        /// Проекция строится из фактических высот страниц.
        /// </summary>
        private AlignmentProjection GetProjection()
        {
            // The projection stays cached until SetAlignment or Reset clears it. An empty map or a
            // missing document caches Empty. A layout that cannot be built returns Empty without
            // caching, so a later call tries again.
            if (_projection != null)
                return _projection;

            if (_map.IsEmpty || _first == null || _second == null)
                return _projection = AlignmentProjection.Empty;

            if (!DocumentLayout.TryBuild(_first, out var firstLayout) ||
                !DocumentLayout.TryBuild(_second, out var secondLayout))
                return AlignmentProjection.Empty;

            return _projection = _map.Project(firstLayout.PageTops, secondLayout.PageTops);
        }

        /// <summary>
        /// Раскладка документа: верхние края страниц в координатах документа
        /// и масштаб перевода этих координат в смещение прокрутки.
        /// </summary>
        private sealed class DocumentLayout
        {
            private readonly double _spacing;
            private readonly double _scale;

            private DocumentLayout(double[] pageTops, double spacing, double scale)
            {
                PageTops = pageTops;
                _spacing = spacing;
                _scale = scale;
            }

            public double[] PageTops { get; }

            /// <summary>
            /// Pixels of scroll extent per document unit.
            /// </summary>
            public double Scale => _scale;

            /// <summary>
            /// With scale 0.5 and spacing 20, offset 510 gives 510 / 0.5 - 10 = 1010.
            /// ToOffset(1010) gives (1010 + 10) * 0.5 = 510 again.
            /// </summary>
            public double ToDocument(double verticalOffset)
            {
                return verticalOffset / _scale - _spacing / 2;
            }

            public double ToOffset(double documentY)
            {
                return (documentY + _spacing / 2) * _scale;
            }

            public int PageAt(double documentY)
            {
                // PageTops is ascending, so BinarySearch applies. On a miss, ~index is the first
                // top above documentY and one less is the page containing it; positions above the
                // first top fall to page 0. Example: tops [0, 1000, 2000] and y 1500 give ~index
                // 2, so page 1.
                var index = Array.BinarySearch(PageTops, documentY);
                if (index >= 0)
                    return index;

                index = ~index - 1;
                return index < 0 ? 0 : index;
            }

            /// <summary>
            /// Each top is the sum of the earlier page heights plus one spacing per earlier page.
            /// Heights [800, 900] with spacing 20 give tops [0, 820] and a total of 1740; an extent
            /// of 3480 then gives scale 2. Fails without a viewer, with a non-positive extent, with
            /// no pages or with a non-positive total.
            /// </summary>
            public static bool TryBuild(IComparableRender document, out DocumentLayout layout)
            {
                layout = null;

                var scrollViewer = document?.ScrollViewer;
                if (scrollViewer == null || scrollViewer.ExtentHeight <= 0)
                    return false;

                var heights = SelectPages(document.GetPagesHeight(), document.FilteredPages);
                if (heights.Count == 0)
                    return false;

                var spacing = document.GetVerticalPageSpacing();
                var pageTops = new double[heights.Count];
                double total = 0;

                for (var i = 0; i < heights.Count; i++)
                {
                    pageTops[i] = total;
                    total += heights[i] + spacing;
                }

                if (total <= 0)
                    return false;

                layout = new DocumentLayout(pageTops, spacing, scrollViewer.ExtentHeight / total);
                return true;
            }

            /// <summary>
            /// filteredPages holds 1-based numbers in the order they should appear. Numbers outside
            /// 1..Count are skipped, and with no filter every page is kept.
            /// </summary>
            private static IReadOnlyList<double> SelectPages(IReadOnlyList<double> heights, int[] filteredPages)
            {
                if (heights == null)
                    return NoPages;

                if (filteredPages == null || filteredPages.Length == 0)
                    return heights;

                var selected = new List<double>(filteredPages.Length);
                foreach (var page in filteredPages)
                {
                    if (page >= 1 && page <= heights.Count)
                        selected.Add(heights[page - 1]);
                }

                return selected;
            }

            /// <summary>
            /// Shared empty result for a document that reports no heights.
            /// </summary>
            private static readonly double[] NoPages = new double[0];
        }
    }
}
